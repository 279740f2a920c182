// Stand-in for the native sequencer library's player (SEQ.SeqSequencer): plays a chart context on a clock. Sec is
// the position in the chart; while playing, Update moves it on by the time the clock has run since Play. The tick,
// beat and measure follow from Sec by the chart's tempo.
using System;
using System.Collections.Generic;

namespace SEQ
{
	public sealed class SeqSequencer
	{
		SeqContext context;
		readonly Func<double> clockMs;
		readonly List<int> viewEvents = new List<int>();
		bool playing;
		double playSec, playClockMs;
		double sec;

		/// <summary>A sequencer over the context, stopped at its start. It runs on the library's platform clock
		/// unless it is given another clock (milliseconds that only move forward).</summary>
		public SeqSequencer(SeqContext context, Func<double> clockMs = null)
		{
			this.context = context;
			this.clockMs = clockMs ?? seq.seq_platform_time_ms;
		}

		/// <summary>The position in the chart. Setting it seeks; a playing sequencer plays on from there.</summary>
		public float Sec
		{
			get { return (float)sec; }
			set { Seek(value); }
		}

		/// <summary>Allows for the rounding of ticks turned into seconds and back.</summary>
		const double TickEpsilon = 1e-6;

		void Seek(double value)
		{
			sec = value;
			playSec = value;
			playClockMs = clockMs();
		}

		public double TickReal
		{
			get { return sec * context.Tempo.tickPerSec; }
		}

		/// <summary>The whole tick at the position. Setting it seeks to that tick.</summary>
		public int Tick
		{
			get { return (int)Math.Floor(TickReal + TickEpsilon); }
			set { Seek(value / (double)context.Tempo.tickPerSec); }
		}

		/// <summary>How far into its beat the position is, 0 to 1.</summary>
		public float Beat01
		{
			get
			{
				double beat = TickReal / context.TickPerBeat;
				return (float)(beat - Math.Floor(beat));
			}
		}

		/// <summary>The measure the position is in, from 0.</summary>
		public int Measure
		{
			get { return (int)Math.Floor(TickReal / (context.TickPerBeat * context.BeatPerMeasure)); }
		}

		/// <summary>How far into its measure the position is, 0 to 1.</summary>
		public float Measure01
		{
			get
			{
				double measure = TickReal / (context.TickPerBeat * context.BeatPerMeasure);
				return (float)(measure - Math.Floor(measure));
			}
		}

		/// <summary>The ids of the events the last ViewEvent found, in id order.</summary>
		public IReadOnlyList<int> ViewEventList
		{
			get { return viewEvents; }
		}

		/// <summary>Plays on from the position.</summary>
		public void Play()
		{
			if (!playing)
			{
				playing = true;
				Seek(sec);
			}
		}

		/// <summary>Stops where it is; Play goes on from there.</summary>
		public void Pause()
		{
			Update();
			playing = false;
		}

		/// <summary>Stops where it is. The position stays, so IsEnd still tells whether the chart was played to its
		/// end; setting Tick or Sec moves it.</summary>
		public void Stop()
		{
			Pause();
		}

		public bool IsPlaying()
		{
			return playing;
		}

		/// <summary>Whether the position has reached the end of the chart's last event.</summary>
		public bool IsEnd()
		{
			return TickReal + TickEpsilon >= context.TickEnd;
		}

		/// <summary>Moves the position on by the clock while playing. At the chart's end it stops there and gives 0;
		/// otherwise 1.</summary>
		public int Update()
		{
			if (playing)
			{
				sec = playSec + (clockMs() - playClockMs) / 1000d;
				if (IsEnd())
				{
					playing = false;
					sec = context.TickEnd / (double)context.Tempo.tickPerSec;
				}
			}
			return IsEnd() ? 0 : 1;
		}

		/// <summary>Collects into ViewEventList, from event startEventId on, the events that meet ticks tickFrom to
		/// tickTo: those whose span (tick to tickEnd) overlaps it, or with isStartOnly those that start in it. True
		/// when it found any.</summary>
		public unsafe bool ViewEvent(int tickFrom, int tickTo, bool isStartOnly, int startEventId)
		{
			viewEvents.Clear();
			for (int id = Math.Max(0, startEventId), count = context.Info.eventCount; id < count; id++)
			{
				SEQEvent* e = context.GetEvent(id);
				if (e->tick > tickTo)
				{
					break;
				}
				if ((isStartOnly ? e->tick : e->tickEnd) >= tickFrom)
				{
					viewEvents.Add(id);
				}
			}
			return 0 < viewEvents.Count;
		}

		public void Close()
		{
			playing = false;
			context = null;
		}
	}
}
