// Stand-in for the native sequencer library's C# bridge (SEQ): its monotonic platform clock.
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
	}
}
