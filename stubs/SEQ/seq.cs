// Stand-in for the native sequencer library's C# bridge (SEQ): the library's start and end, and its monotonic
// platform clock, which TimeControl and the sequencers run on.
using System.Diagnostics;

namespace SEQ
{
	public static class seq
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();

		/// <summary>Milliseconds on a clock that only moves forward, whatever the device's clock does.</summary>
		public static double seq_platform_time_ms()
		{
			return clock.Elapsed.TotalMilliseconds;
		}

		/// <summary>Starts the library. The native one sizes its pools from the three counts; this one keeps no pools,
		/// so contexts and sequencers can be made at any time, and it always succeeds (0).</summary>
		public static int seq_open(int contextCount, int sequencerCount, int threadCount)
		{
			return 0;
		}

		public static void seq_close()
		{
		}
	}
}
