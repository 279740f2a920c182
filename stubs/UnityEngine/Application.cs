// Stand-in for the Unity engine (UnityEngine): the running player's settings and folders.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		/// <summary>The stand-in always runs the player, never the editor.</summary>
		public static bool isPlaying { get { return true; } }

		/// <summary>The bundle identifier of the player settings.</summary>
		public static string bundleIdentifier { get { return "com.quaretra.project"; } }

		public static string persistentDataPath { get { return Folder("PersistentData"); } }

		public static string temporaryCachePath { get { return Folder("TemporaryCache"); } }

		/// <summary>The player's folders sit beside the program, made on first use as the engine does.</summary>
		static string Folder(string name)
		{
			string path = Path.Combine(AppContext.BaseDirectory, name);
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
