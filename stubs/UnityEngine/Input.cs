// Stand-in for the Unity engine (UnityEngine): Input (touches and keys, which the host gives: the player stand-in or
// a test, through SetTouches and PressKey) and Screen (its size and orientation; nothing is shown).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public static class Input
	{
		static Touch[] touches = new Touch[0], nextTouches;
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), nextKeys = new HashSet<KeyCode>();

		public static bool multiTouchEnabled { get; set; } = true;

		public static int touchCount { get { return touches.Length; } }

		public static Touch GetTouch(int index) { return touches[index]; }

		/// <summary>True in the frame in which the key went down.</summary>
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

		/// <summary>
		/// Host side: the fingers on the screen from the next frame on. A touch that began is stationary in the frames
		/// after; one that ended or was cancelled is gone after its frame. Without multi-touch only the first counts.
		/// </summary>
		public static void SetTouches(params Touch[] fingers) { lock (nextKeys) { nextTouches = fingers; } }

		/// <summary>Host side: the key goes down in the next frame (the back key of Android players is Escape).</summary>
		public static void PressKey(KeyCode key) { lock (nextKeys) { nextKeys.Add(key); } }

		internal static void Reset()
		{
			lock (nextKeys)
			{
				keysDown.Clear();
				nextKeys.Clear();
				touches = new Touch[0];
				nextTouches = null;
			}
		}

		internal static void NextFrame()
		{
			lock (nextKeys)
			{
				keysDown.Clear();
				keysDown.UnionWith(nextKeys);
				nextKeys.Clear();
				var now = nextTouches ?? touches.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
					.Select(t => { t.phase = TouchPhase.Stationary; return t; }).ToArray();
				nextTouches = null;
				touches = multiTouchEnabled ? now : now.Take(1).ToArray();
			}
		}
	}

	public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static int width { get; private set; } = 1136;

		public static int height { get; private set; } = 640;

		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }

		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
	}
}
