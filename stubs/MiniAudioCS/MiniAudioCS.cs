// Stand-in for the native audio library bridge (MiniAudioCS, over the mina_* plugin entry points). An instance is
// one opened sound; each Play of it starts a voice, known by a handle (a slot that a later voice may take again)
// and a unique key (never reused). There is no audio device and nothing is heard, but a voice keeps its state
// (101 playing, 102 paused, 100 none on the handle), its volume and a clock that runs while it plays; a voice that
// isn't looped ends when its clock reaches the sound's length. The length is what the sound file states: a sound
// stand-in file is JSON, {"secTimeLength": 95.5}; any other file (a blank placeholder) has length 0.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;

public class MiniAudioCS
{
	const int StateNone = 100;
	const int StatePlaying = 101;
	const int StatePaused = 102;

	public struct SoundInfo
	{
		public float secTimeLength;
	}

	sealed class Voice
	{
		public MiniAudioCS Sound;
		public int UniqueKey;
		public bool Loop;
		public bool Paused;
		public float Volume;
		public double Sec;
		public double ClockSec;

		/// <summary>Where the voice is in its sound: Sec, plus the time the clock ran since while it played.</summary>
		public double Position
		{
			get
			{
				double sec = Paused ? Sec : Sec + (clock.Elapsed.TotalSeconds - ClockSec);
				float length = Sound.Info.secTimeLength;
				return Loop && 0 < length ? sec % length : sec;
			}
		}

		public bool IsEnded
		{
			get { return !Loop && Position >= Sound.Info.secTimeLength; }
		}
	}

	static readonly Stopwatch clock = Stopwatch.StartNew();
	static readonly List<Voice> voices = new List<Voice>();
	static int lastUniqueKey;
	static Action<string> warn = message => { };

	public SoundInfo Info { get; private set; }

	/// <summary>The handle of the voice this sound last started, -1 before any.</summary>
	public int Handle { get; private set; } = -1;

	public int UniqueKey { get; private set; } = -1;

	bool closed;

	/// <summary>Starts the library; it reports through the three log functions (sounds it can't read are warned of).</summary>
	public static void StartUp(Action<string> log, Action<string> warning, Action<string> error)
	{
		warn = warning;
	}

	public static void CleanUp()
	{
		StopAll();
	}

	/// <summary>The per-frame step: voices that have ended let go of their handles.</summary>
	public static void Update(float deltaSec)
	{
		for (int handle = 0; handle < voices.Count; handle++)
		{
			if (voices[handle] != null && voices[handle].IsEnded)
			{
				voices[handle] = null;
			}
		}
	}

	public static void StopAll()
	{
		voices.Clear();
	}

	/// <summary>Puts the device's settings back after a scene changed them; the stand-in keeps none.</summary>
	public static void Reset()
	{
	}

	/// <summary>Gives the device back after the app was suspended; there is no device here.</summary>
	public static void mina_restore()
	{
	}

	/// <summary>Opens a sound file by path or file:// URL. A file that is missing or can't be read opens as a
	/// sound of length 0, with a warning.</summary>
	public static MiniAudioCS OpenOneshot(string url, bool isStreaming)
	{
		var sound = new MiniAudioCS();
		string path = url.StartsWith("file://", StringComparison.Ordinal) ? new Uri(url).LocalPath : url;
		try
		{
			using (var document = JsonDocument.Parse(File.ReadAllBytes(path)))
			{
				sound.Info = new SoundInfo { secTimeLength = document.RootElement.GetProperty("secTimeLength").GetSingle() };
			}
		}
		catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException
			|| exception is JsonException || exception is InvalidOperationException || exception is FormatException
			|| exception is KeyNotFoundException)
		{
			if (!File.Exists(path))
			{
				warn("MiniAudioCS: no sound at " + url);
			}
		}
		return sound;
	}

	/// <summary>Starts a voice of the sound secOffset seconds in; its handle, or -1 when the sound is closed.</summary>
	public int Play(float volume = 1f, float pan = 0.5f, float secOffset = 0f, bool loop = false)
	{
		if (closed)
		{
			return -1;
		}
		var voice = new Voice
		{
			Sound = this,
			UniqueKey = ++lastUniqueKey,
			Loop = loop,
			Volume = volume,
			Sec = secOffset,
			ClockSec = clock.Elapsed.TotalSeconds,
		};
		int handle = voices.FindIndex(v => v == null || v.IsEnded);
		if (handle < 0)
		{
			handle = voices.Count;
			voices.Add(voice);
		}
		else
		{
			voices[handle] = voice;
		}
		Handle = handle;
		UniqueKey = voice.UniqueKey;
		return handle;
	}

	/// <summary>Closes the sound; its voices stop.</summary>
	public void Close()
	{
		closed = true;
		for (int handle = 0; handle < voices.Count; handle++)
		{
			if (voices[handle] != null && voices[handle].Sound == this)
			{
				voices[handle] = null;
			}
		}
	}

	static Voice Find(int handle)
	{
		Voice voice = 0 <= handle && handle < voices.Count ? voices[handle] : null;
		return voice != null && !voice.IsEnded ? voice : null;
	}

	public static int GetState(int handle)
	{
		Voice voice = Find(handle);
		return voice == null ? StateNone : voice.Paused ? StatePaused : StatePlaying;
	}

	public static void Pause(int handle)
	{
		Voice voice = Find(handle);
		if (voice != null && !voice.Paused)
		{
			voice.Sec = voice.Position;
			voice.Paused = true;
		}
	}

	public static void Resume(int handle)
	{
		Voice voice = Find(handle);
		if (voice != null && voice.Paused)
		{
			voice.ClockSec = clock.Elapsed.TotalSeconds;
			voice.Paused = false;
		}
	}

	public static void Stop(int handle)
	{
		if (Find(handle) != null)
		{
			voices[handle] = null;
		}
	}

	public static float GetSecTime(int handle)
	{
		Voice voice = Find(handle);
		return voice == null ? 0f : (float)voice.Position;
	}

	public static void SetSecTime(int handle, float sec)
	{
		Voice voice = Find(handle);
		if (voice != null)
		{
			voice.Sec = sec;
			voice.ClockSec = clock.Elapsed.TotalSeconds;
		}
	}

	public static float GetVolume(int handle)
	{
		Voice voice = Find(handle);
		return voice == null ? 0f : voice.Volume;
	}

	public static void SetVolume(int handle, float volume)
	{
		Voice voice = Find(handle);
		if (voice != null)
		{
			voice.Volume = volume;
		}
	}

	/// <summary>The unique key of the voice on the handle, -1 when there is none.</summary>
	public static int GetUniqueKey(int handle)
	{
		Voice voice = Find(handle);
		return voice == null ? -1 : voice.UniqueKey;
	}

	/// <summary>0 when the handle still holds the voice of that unique key (playing or paused), -1 otherwise.</summary>
	public static int mina_is_valid(int handle, int uniqueKey)
	{
		Voice voice = Find(handle);
		return voice != null && voice.UniqueKey == uniqueKey ? 0 : -1;
	}
}
