// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, key-value settings kept in memory for the life of the process.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public static int GetInt(string key, int defaultValue = 0)
		{
			lock (values) { return values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
		}

		public static void SetInt(string key, int value)
		{
			lock (values) { values[key] = value; }
		}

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

		public static void DeleteAll()
		{
			lock (values) { values.Clear(); }
		}

		/// <summary>Nothing to write: the settings live only in memory.</summary>
		public static void Save() { }
	}
}
