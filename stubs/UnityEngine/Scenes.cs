// Stand-in for the Unity engine (UnityEngine.SceneManagement): loading a scene from its placeholder in the Scenes
// folder beside the program (Scenes/<name>.unity, see Prefabs.cs) in the next frame, as the engine does; the
// objects of the scene before are destroyed but those kept by DontDestroyOnLoad.
using System;
using System.IO;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		static string pending;
		static Scene active;

		public static void LoadScene(string sceneName) { pending = sceneName; }

		public static Scene GetActiveScene() { return active; }

		internal static void LoadPending()
		{
			if (pending == null) return;
			var name = pending;
			pending = null;
			var file = Path.Combine(AppContext.BaseDirectory, "Scenes", name + ".unity");
			if (!File.Exists(file))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded: no " + file);
				return;
			}
			foreach (var go in GameObject.Live())
			{
				if (go.transform.parent == null && !go.keptOnLoad) Object.DestroyNow(go);
			}
			active = new Scene { name = name };
			Prefabs.LoadScene(file);
		}
	}
}
