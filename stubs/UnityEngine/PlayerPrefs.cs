// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, key-value settings kept, as on a device, across starts:
// in the file PlayerPrefs.json of the data folder (Application.persistentDataPath), written at each change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly object sync = new object();
		static Dictionary<string, object> values;
		static string file;

		/// <summary>The settings of the data folder in use, read from its file when the folder is another.</summary>
		static Dictionary<string, object> Values
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (path == file) return values;
				file = path;
				values = new Dictionary<string, object>();
				if (File.Exists(path))
				{
					// each value typed by its first letter: i an int, f a float, s a string
					foreach (var e in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)))
					{
						string v = e.Value.Substring(1);
						values[e.Key] = e.Value[0] == 'i' ? int.Parse(v) : e.Value[0] == 'f' ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
					}
				}
				return values;
			}
		}

		static void Set(string key, object value)
		{
			lock (sync)
			{
				if (value == null) Values.Remove(key); else Values[key] = value;
				var typed = new Dictionary<string, string>();
				foreach (var e in values) typed[e.Key] = (e.Value is int ? "i" : e.Value is float ? "f" : "s") + System.Convert.ToString(e.Value, CultureInfo.InvariantCulture);
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllText(file, JsonSerializer.Serialize(typed));
			}
		}

		static object Get(string key)
		{
			lock (sync) { return Values.TryGetValue(key, out var v) ? v : null; }
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return Get(key) is int i ? i : defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, value); }

		public static string GetString(string key, string defaultValue = "")
		{
			return Get(key) is string s ? s : defaultValue;
		}

		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			return Get(key) is float f ? f : defaultValue;
		}

		public static void SetFloat(string key, float value) { Set(key, value); }

		public static bool HasKey(string key) { return Get(key) != null; }

		public static void DeleteKey(string key) { Set(key, null); }

		public static void DeleteAll()
		{
			lock (sync)
			{
				Values.Clear();
				if (File.Exists(file)) File.Delete(file);
			}
		}

		/// <summary>Nothing more to write: each change is written at once.</summary>
		public static void Save() { }
	}
}
