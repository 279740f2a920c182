// Stand-in for the native video-texture plugin (Vdt), which decodes background movies into textures. There is
// no decoder here: Open starts the plugin with the number of decoders asked, Update steps it once a frame,
// Close stops it. No frame is decoded and nothing is drawn.
namespace Vdt
{
	public static class VideoTexture
	{
		static int decoders;

		/// <summary>Starts the plugin with the given number of decoders; false when it runs already or none is asked.</summary>
		public static bool Open(int decoderCount)
		{
			if (decoders > 0 || decoderCount <= 0) return false;
			decoders = decoderCount;
			return true;
		}

		/// <summary>Advances the movies by the frame's seconds; with no decoder there is nothing to advance.</summary>
		public static void Update(double deltaTime)
		{
		}

		public static void Close()
		{
			decoders = 0;
		}
	}
}
