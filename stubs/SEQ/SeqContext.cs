// Stand-in for the native sequencer library's chart context (SEQ.SeqContext): a chart read into unmanaged memory.
// A chart here is plain JSON (the native library has a binary format of its own):
//   {"bpm": 120, "tickPerBeat": 480, "beatPerMeasure": 4,
//    "events": [{"channel": 0, "tick": 1920, "duration": 0, "objectId": 2, "property": 0}, ...]}
// One tempo for the whole chart. Events are sorted by tick (file order among equal ticks) and numbered from 0 in
// that order; an event ends at tick + duration. The game reads channels 0-12 as its 13 lanes, property 0 as a tap,
// 11 and 21 as long-note starts, 12-19 and 22-29 as their following points, and the event of object id 1 as the
// start of the music.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace SEQ
{
	[StructLayout(LayoutKind.Sequential)]
	public struct SEQEvent
	{
		public int eventId;
		public int channelId;
		public int indexInChannel;
		public float sec;
		public float secEnd;
		public int tick;
		public int tickEnd;
		public int duration;
		public int objectId;
		public int property;
	}

	public struct SEQInfo
	{
		public int eventCount;
	}

	public struct SEQTempo
	{
		public float tickPerSec;
		public double secPerBeat;
	}

	public sealed unsafe class SeqContext
	{
		sealed class Chart
		{
			public double bpm { get; set; }
			public int tickPerBeat { get; set; }
			public int beatPerMeasure { get; set; } = 4;
			public ChartEvent[] events { get; set; }
		}

		sealed class ChartEvent
		{
			public int channel { get; set; }
			public int tick { get; set; }
			public int duration { get; set; }
			public int objectId { get; set; }
			public int property { get; set; }
		}

		SEQEvent* events;

		public SEQInfo Info { get; private set; }

		public SEQTempo Tempo { get; private set; }

		internal int TickPerBeat { get; private set; }

		internal int BeatPerMeasure { get; private set; }

		/// <summary>The tick the chart ends at: the latest end of its events.</summary>
		internal int TickEnd { get; private set; }

		/// <summary>The JNI bridge the native library reads Android assets through; there is no Java VM here.</summary>
		public static void OpenJni(string className)
		{
		}

		public static void CloseJni()
		{
		}

		/// <summary>Opens a chart file, by path or file:// URL; null when it can't be read or isn't a chart.</summary>
		public static SeqContext Open(string uri)
		{
			string path = uri.StartsWith("file://", StringComparison.Ordinal) ? new Uri(uri).LocalPath : uri;
			return File.Exists(path) ? Open(File.ReadAllBytes(path)) : null;
		}

		/// <summary>Opens a chart held in memory; null when it isn't a chart.</summary>
		public static SeqContext Open(byte[] data)
		{
			Chart chart;
			try
			{
				chart = JsonSerializer.Deserialize<Chart>(data);
			}
			catch (JsonException)
			{
				return null;
			}
			if (chart == null || chart.events == null || chart.bpm <= 0 || chart.tickPerBeat <= 0 || chart.beatPerMeasure <= 0)
			{
				return null;
			}
			return new SeqContext(chart);
		}

		SeqContext(Chart chart)
		{
			TickPerBeat = chart.tickPerBeat;
			BeatPerMeasure = chart.beatPerMeasure;
			Tempo = new SEQTempo { tickPerSec = (float)(chart.bpm / 60d * chart.tickPerBeat), secPerBeat = 60d / chart.bpm };
			Info = new SEQInfo { eventCount = chart.events.Length };

			var order = new int[chart.events.Length];
			for (int i = 0; i < order.Length; i++)
			{
				order[i] = i;
			}
			// Sorted by tick, file order among equal ticks.
			Array.Sort(order, (l, r) =>
			{
				int byTick = chart.events[l].tick.CompareTo(chart.events[r].tick);
				return byTick != 0 ? byTick : l.CompareTo(r);
			});

			events = (SEQEvent*)NativeMemory.AllocZeroed((nuint)Math.Max(1, order.Length), (nuint)sizeof(SEQEvent));
			var inChannel = new Dictionary<int, int>();
			for (int id = 0; id < order.Length; id++)
			{
				ChartEvent e = chart.events[order[id]];
				inChannel.TryGetValue(e.channel, out int index);
				inChannel[e.channel] = index + 1;
				events[id] = new SEQEvent
				{
					eventId = id,
					channelId = e.channel,
					indexInChannel = index,
					tick = e.tick,
					tickEnd = e.tick + e.duration,
					sec = TickToSec(e.tick),
					secEnd = TickToSec(e.tick + e.duration),
					duration = e.duration,
					objectId = e.objectId,
					property = e.property,
				};
				TickEnd = Math.Max(TickEnd, e.tick + e.duration);
			}
		}

		~SeqContext()
		{
			Close();
		}

		/// <summary>The event of that id (0 .. Info.eventCount - 1), in memory that lives until Close.</summary>
		public SEQEvent* GetEvent(int eventId)
		{
			if (events == null || eventId < 0 || eventId >= Info.eventCount)
			{
				throw new ArgumentOutOfRangeException("eventId");
			}
			return events + eventId;
		}

		public int SecToTick(float sec)
		{
			return (int)Math.Floor(sec * (double)Tempo.tickPerSec);
		}

		float TickToSec(double tick)
		{
			return (float)(tick / Tempo.tickPerSec);
		}

		public void Close()
		{
			if (events != null)
			{
				NativeMemory.Free(events);
				events = null;
			}
		}
	}
}
