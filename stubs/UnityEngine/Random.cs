// Stand-in for the Unity engine (UnityEngine): the random number generator.
namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random random = new System.Random();

		/// <summary>A number from 0 to 1, both included.</summary>
		public static float value { get { return (float)random.Next(0, (1 << 24) + 1) / (1 << 24); } }

		/// <summary>An integer from min (included) to max (excluded); min when max is not above it.</summary>
		public static int Range(int min, int max) { return max > min ? random.Next(min, max) : min; }
	}
}
