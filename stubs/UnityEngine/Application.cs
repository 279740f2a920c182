// Stand-in for the Unity engine (UnityEngine): Application, the folders the app keeps its files in.
using System;
using System.IO;

namespace UnityEngine
{
	public static partial class Application
	{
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
