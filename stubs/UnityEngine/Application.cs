// Stand-in for the Unity engine (UnityEngine): the running player's settings and the folders it keeps its files in.
using System;
using System.IO;

namespace UnityEngine
{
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
	}
}
