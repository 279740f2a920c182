// Stand-in for the Unity engine (UnityEngine): the assets and components that draw (sprites, textures, materials,
// canvases, text meshes, colliders) keeping what is set on them, and the legacy Animation player, whose clip ends
// after its length (at once when it has none, as a blank clip). Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		Texture2D() { }

		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		/// <summary>Takes a PNG or JPEG image's size from its header (nothing is decoded); false for other data.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24) return false;
			if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = Int(data, 16, 4);
				height = Int(data, 20, 4);
				return true;
			}
			for (int i = 2; data[0] == 0xFF && data[1] == 0xD8 && i + 9 < data.Length; i += 2 + Int(data, i + 2, 2))
			{
				if (data[i] != 0xFF) return false;
				if (data[i + 1] >= 0xC0 && data[i + 1] <= 0xC3)
				{
					height = Int(data, i + 5, 2);
					width = Int(data, i + 7, 2);
					return true;
				}
			}
			return false;
		}

		static int Int(byte[] b, int at, int n)
		{
			int v = 0;
			for (int i = 0; i < n; i++) v = v << 8 | b[at + i];
			return v;
		}
	}

	public class Sprite : Object { }

	public class Material : Object { }

	public class Canvas : Behaviour { }

	public class Camera : Behaviour
	{
		public bool allowMultiTouch { get; set; }
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider { }

	public class Collider2D : Behaviour { }

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = new Vector2(1f, 1f);

		public Vector2 offset { get; set; }
	}

	public class TextMesh : Component
	{
		public string text { get; set; }
	}

	/// <summary>The lines a text makes: one per line break, as nothing wraps here.</summary>
	public class TextGenerator
	{
		internal string text = "";

		public int lineCount { get { return text.Split('\n').Length; } }
	}

	public enum WrapMode { Default = 0, Once = 1 }

	public class AnimationClip : Object
	{
		/// <summary>A blank clip lasts no time.</summary>
		public float length { get; internal set; }
	}

	/// <summary>The legacy animation player: Play plays the default clip, until its length has passed.</summary>
	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
		AnimationClip playing;
		float startTime;

		public AnimationClip clip { get; set; }

		public WrapMode wrapMode { get; set; }

		public void AddClip(AnimationClip clip, string newName) { clips[newName] = clip; }

		public AnimationClip GetClip(string name) { return clips.TryGetValue(name, out var c) ? c : null; }

		public bool Play()
		{
			playing = clip;
			startTime = Time.time;
			return clip;
		}

		public void Stop() { playing = null; }

		public void Rewind() { startTime = Time.time; }

		/// <summary>Poses the object at the clip's current time; nothing is drawn.</summary>
		public void Sample() { }

		public bool isPlaying { get { return playing && Time.time - startTime < playing.length; } }
	}

	public static class GUILayout
	{
		/// <summary>No one clicks an editor's GUI here.</summary>
		public static bool Button(string text) { return false; }
	}
}
