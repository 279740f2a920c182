// Stand-in for the Unity engine (UnityEngine): logging, the clock and serialization.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
	}

	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();

		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

		static float frameTime, lastFrameTime;

		/// <summary>When the current frame began; the frame loop moves it on.</summary>
		public static float time { get { return frameTime; } }

		public static float deltaTime { get { return frameTime - lastFrameTime; } }

		internal static void NextFrame() { lastFrameTime = frameTime; frameTime = realtimeSinceStartup; }
	}

	public class ScriptableObject : Object { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
}
