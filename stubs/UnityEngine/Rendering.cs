// Stand-in for the Unity engine (UnityEngine): the assets and components that draw (sprites, textures, materials,
// canvases, text meshes, colliders) keeping what is set on them, and the legacy Animation player, whose clip ends
// after its length (at once when it has none). Nothing is drawn.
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
		public Vector2 size { get; set; }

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

	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class AnimationClip : Object
	{
		/// <summary>A blank clip lasts no time.</summary>
		public float length { get; set; }

		public WrapMode wrapMode { get; set; }
	}

	[System.Serializable]
	public class AnimationState
	{
		internal float startTime;

		public AnimationClip clip { get; internal set; }

		public string name { get; internal set; }

		public bool enabled { get; set; }

		public float length { get { return clip ? clip.length : 0f; } }

		public WrapMode wrapMode { get; set; }

		/// <summary>Where the clip is: game time since it was played, within its length.</summary>
		public float time
		{
			get { return Mathf.Min(Time.time - startTime, length); }
			set { startTime = Time.time - value; }
		}

		public float normalizedTime
		{
			get { return length > 0 ? time / length : 1f; }
			set { time = value * length; }
		}

		internal bool Playing { get { return enabled && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || Time.time - startTime < length); } }
	}

	/// <summary>The legacy animation player: plays one clip at a time; a clip plays until its length has passed (a looping one until stopped).</summary>
	public class Animation : Behaviour, System.Collections.IEnumerable
	{
		List<AnimationState> states = new List<AnimationState>();

		public AnimationClip clip { get; set; }

		public WrapMode wrapMode { get; set; }

		public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }

		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.name == newName);
			states.Add(new AnimationState { clip = clip, name = newName });
		}

		public AnimationClip GetClip(string name) { return this[name]?.clip; }

		public int GetClipCount() { return states.Count; }

		AnimationState Default
		{
			get
			{
				if (!clip) return null;
				var s = states.Find(x => x.clip == clip);
				if (s == null) { AddClip(clip, clip.name); s = states[states.Count - 1]; }
				return s;
			}
		}

		public bool Play() { return Play(Default?.name); }

		public bool Play(string animation)
		{
			var s = animation == null ? null : this[animation];
			if (s == null) return false;
			foreach (var other in states) other.enabled = false;
			s.enabled = true;
			s.wrapMode = s.clip && s.clip.wrapMode != WrapMode.Default ? s.clip.wrapMode : wrapMode;
			s.time = 0f;
			return true;
		}

		public void Stop() { foreach (var s in states) s.enabled = false; }

		public void Rewind() { foreach (var s in states) s.time = 0f; }

		/// <summary>Poses the object at the clip's current time; nothing is drawn.</summary>
		public void Sample() { }

		public bool isPlaying { get { return states.Exists(s => s.Playing); } }

		public bool IsPlaying(string name) { var s = this[name]; return s != null && s.Playing; }

		public System.Collections.IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
	}

	public static class GUILayout
	{
		/// <summary>No one clicks an editor's GUI here.</summary>
		public static bool Button(string text) { return false; }
	}
}
