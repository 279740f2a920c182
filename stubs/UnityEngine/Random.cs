// Stand-in for the Unity engine (UnityEngine): the random number generator.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random random = new System.Random();

		/// <summary>Setting the seed starts the sequence again from it (the engine's old seed property).</summary>
		public static int seed
		{
			set { random = new System.Random(value); }
		}

		/// <summary>A number from 0 to 1, both included.</summary>
		public static float value { get { return (float)random.Next(0, (1 << 24) + 1) / (1 << 24); } }

		/// <summary>An integer from min (included) to max (excluded); min when max is not above it.</summary>
		public static int Range(int min, int max) { return max > min ? random.Next(min, max) : min; }

		/// <summary>A number from min to max, both included.</summary>
		public static float Range(float min, float max) { return min + (max - min) * value; }
	}
}
