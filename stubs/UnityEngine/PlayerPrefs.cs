// Stand-in for the Unity engine (UnityEngine): the string and float settings of PlayerPrefs, in memory.
namespace UnityEngine
{
	public static partial class PlayerPrefs
	{
		public static string GetString(string key, string defaultValue = "")
		{
			lock (values) { return values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
		}

		public static void SetString(string key, string value)
		{
			lock (values) { values[key] = value; }
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			lock (values) { return values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
		}

		public static void SetFloat(string key, float value)
		{
			lock (values) { values[key] = value; }
		}

		public static bool HasKey(string key)
		{
			lock (values) { return values.ContainsKey(key); }
		}

		public static void DeleteKey(string key)
		{
			lock (values) { values.Remove(key); }
		}

		/// <summary>Nothing to write: the settings live only in memory.</summary>
		public static void Save() { }
	}
}
