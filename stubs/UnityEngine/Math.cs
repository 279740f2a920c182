// Stand-in for the Unity engine (UnityEngine): the vectors, colours and math helpers the game uses.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	/// <summary>Only the screens, which are not built, read a colour's bytes; nothing is drawn.</summary>
	public struct Color32
	{
		public Color32(byte r, byte g, byte b, byte a) { }
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
	}

	public static class Mathf
	{
		public static float Abs(float f) { return Math.Abs(f); }

		public static float Clamp(float value, float min, float max) { return Math.Clamp(value, min, max); }

		public static float Clamp01(float value) { return Math.Clamp(value, 0f, 1f); }

		public static int Clamp(int value, int min, int max) { return Math.Clamp(value, min, max); }

		public static int Min(int a, int b) { return Math.Min(a, b); }
	}
}
