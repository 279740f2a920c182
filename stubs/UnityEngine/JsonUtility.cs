// Stand-in for the Unity engine (UnityEngine): JsonUtility, which reads and writes the public fields
// of serializable classes.
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerOptions fields = new JsonSerializerOptions { IncludeFields = true };

		public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, fields); }

		public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), fields); }
	}
}
