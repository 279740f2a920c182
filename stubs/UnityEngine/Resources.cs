// Stand-in for the Unity engine (UnityEngine): Resources, the assets built into the app, read from the Resources
// folder beside the program: a text asset "Data/build" is the file Resources/Data/build.json; a prefab
// "Custom/Popup" is the placeholder Resources/Custom/Popup.prefab (see Prefabs.cs), loaded once as a template.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		/// <summary>The asset at path, or null when the app has none: a text asset, or a prefab (or the component of that type on it).</summary>
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			var json = Path.Combine(Folder, path + ".json");
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && File.Exists(json)) return new TextAsset { text = File.ReadAllText(json), name = Path.GetFileName(path) };
			GameObject prefab;
			lock (prefabs)
			{
				if (!prefabs.TryGetValue(path, out prefab))
				{
					var file = Path.Combine(Folder, path + ".prefab");
					prefab = prefabs[path] = File.Exists(file) ? Prefabs.LoadPrefab(file) : null;
				}
			}
			if (prefab == null) return null;
			return systemTypeInstance.IsAssignableFrom(typeof(GameObject)) ? prefab : prefab.GetComponent(systemTypeInstance);
		}

		/// <summary>Nothing is held that nothing uses.</summary>
		public static void UnloadUnusedAssets() { }
	}
}
