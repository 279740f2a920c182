// Stand-in for the native audio library bridge (MiniAudioCS, over the mina_* plugin entry points): an
// instance is one opened sound, known by its handle. There is no audio device and nothing is heard, so
// pausing and resuming a sound change nothing.
public class MiniAudioCS
{
	public int Handle { get; }

	public static void Pause(int handle) { }

	public static void Resume(int handle) { }
}
