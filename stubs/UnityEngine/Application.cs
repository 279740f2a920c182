// Stand-in for the Unity engine (UnityEngine): the running player's settings, the folders it keeps its files in,
// its network state, URLs it opens and its quitting.
using System;
using System.IO;

namespace UnityEngine
{
	public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }

	public static partial class Application
	{
		/// <summary>The stand-in always runs the player, never the editor.</summary>
		public static bool isPlaying { get { return true; } }

		/// <summary>The bundle identifier of the player settings.</summary>
		public static string bundleIdentifier { get { return "com.quaretra.project"; } }

		static string persistentDataPath_;

		/// <summary>
		/// The app's own data folder: "Game" in the user's local application data folder, unless the host (or a test)
		/// sets another before the game first reads it.
		/// </summary>
		public static string persistentDataPath
		{
			get { return persistentDataPath_ ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game"); }
			set { persistentDataPath_ = value; }
		}

		public static string temporaryCachePath { get { return Path.Combine(Path.GetTempPath(), "Game"); } }

		/// <summary>The files shipped with the app: the StreamingAssets folder beside the program.</summary>
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		public static int targetFrameRate { get; set; } = -1;

		/// <summary>On Wi-Fi unless the host (or a test) says otherwise.</summary>
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>The last URL the game opened in the browser; nothing is opened.</summary>
		public static string openedURL { get; private set; }

		public static void OpenURL(string url) { openedURL = url; }

		/// <summary>Raised when the player quits; the host ends its loop then.</summary>
		public static event Action quitting;

		/// <summary>Sends OnApplicationQuit to the active behaviours, then tells the host through quitting.</summary>
		public static void Quit()
		{
			FrameLoop.ApplicationQuit();
			quitting?.Invoke();
		}
	}
}
