// Stand-in for the Unity engine (UnityEngine): logging, the clock and the attributes of serialized fields and classes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
	}

	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();

		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

		static float frameTime, lastFrameTime;

		/// <summary>When the current frame began; the frame loop moves it on.</summary>
		public static float time { get { return frameTime; } }

		public static float deltaTime { get { return frameTime - lastFrameTime; } }

		/// <summary>The game runs at time scale 1, so the unscaled clock is the same.</summary>
		public static float unscaledTime { get { return frameTime; } }

		public static float unscaledDeltaTime { get { return deltaTime; } }

		internal static void NextFrame() { lastFrameTime = frameTime; frameTime = realtimeSinceStartup; }
	}

	public class ScriptableObject : Object { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	/// <summary>The components a script needs on its object: adding the script adds them first (see GameObject.AddComponent).</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		readonly Type required;

		public RequireComponent(Type requiredComponent) { required = requiredComponent; }

		internal static IEnumerable<Type> Of(Type script)
		{
			return script.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>().Select(r => r.required);
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}
}
