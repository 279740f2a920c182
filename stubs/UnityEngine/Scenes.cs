// Stand-in for the Unity engine (UnityEngine.SceneManagement): loading a scene from its placeholder in the Scenes
// folder beside the program (Scenes/<name>.unity, see Prefabs.cs) in the next frame, as the engine does; the
// objects of the scene before are destroyed but those kept by DontDestroyOnLoad (unless it is loaded additively).
using System;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		static string pending;
		static LoadSceneMode pendingMode;
		static Scene active;

		static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Scenes"); } }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

		public static void LoadScene(string sceneName, LoadSceneMode mode) { pending = sceneName; pendingMode = mode; }

		/// <summary>The scene at that place in the build's list: Scenes/BuildSettings.txt, a scene name a line.</summary>
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
		{
			var list = File.ReadAllLines(Path.Combine(Folder, "BuildSettings.txt")).Where(l => l.Trim().Length > 0).ToArray();
			LoadScene(list[sceneBuildIndex].Trim(), mode);
		}

		public static Scene GetActiveScene() { return active; }

		internal static void Reset()
		{
			pending = null;
			active = default;
		}

		internal static void LoadPending()
		{
			if (pending == null) return;
			var name = pending;
			pending = null;
			var file = Path.Combine(Folder, name + ".unity");
			if (!File.Exists(file))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded: no " + file);
				return;
			}
			foreach (var go in GameObject.Live())
			{
				if (pendingMode == LoadSceneMode.Single && go.transform.parent == null && !go.keptOnLoad) Object.DestroyNow(go);
			}
			active = new Scene { name = name };
			Prefabs.LoadScene(file);
		}
	}
}
