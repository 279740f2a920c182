// Stand-in for the Unity engine (UnityEngine): Resources, the assets built into the app, read from the Resources
// folder beside the program (the text asset "Data/build" is the file Resources/Data/build.json).
using System;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		/// <summary>The asset at path, or null when the app has none.</summary>
		public static T Load<T>(string path) where T : TextAsset, new()
		{
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			return File.Exists(file) ? new T { text = File.ReadAllText(file) } : null;
		}
	}
}
