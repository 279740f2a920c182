// Stand-in for the Unity engine (UnityEngine): the player loop (FrameLoop) that runs a frame: the scene load asked
// for, Start and Update, the coroutines, LateUpdate, the end of the frame and the objects destroyed in it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class YieldInstruction { }

	/// <summary>Resumes the coroutine once the game clock has moved on by the given seconds.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>Resumes the coroutine at the end of the frame, after LateUpdate.</summary>
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal readonly MonoBehaviour owner;
		internal bool stopped, endOfFrame;
		internal int frame;
		internal Func<bool> waitUntil;

		internal Coroutine(IEnumerator routine, MonoBehaviour owner) { stack.Push(routine); this.owner = owner; }

		internal bool IsDone { get { return stopped || stack.Count == 0; } }
	}

	/// <summary>
	/// The engine's player loop: each Step is one frame. Whatever hosts the game (the player stand-in, or a test)
	/// calls Step, and sends the application's pause with ApplicationPause; Input takes the touches and keys it gives.
	/// </summary>
	public static class FrameLoop
	{
		static readonly List<Coroutine> running = new List<Coroutine>();
		static readonly List<Object> doomed = new List<Object>();
		static int frame;

		/// <summary>Runs the routine at once up to its first yield, as the engine does, then once a frame.</summary>
		internal static Coroutine Start(IEnumerator routine, MonoBehaviour owner)
		{
			var co = new Coroutine(routine, owner);
			Resume(co);
			if (!co.IsDone) lock (running) { running.Add(co); }
			return co;
		}

		internal static void Stop(Coroutine co)
		{
			if (co != null) co.stopped = true;
		}

		internal static void DestroyLater(Object obj) { lock (doomed) { doomed.Add(obj); } }

		public static void Step()
		{
			frame++;
			Time.NextFrame();
			Input.NextFrame();
			SceneManagement.SceneManager.LoadPending();
			var all = Behaviours().ToList();
			foreach (var b in all)
			{
				if (b.started || !Running(b)) continue;
				b.started = true;
				b.Send("Start");
			}
			foreach (var b in all) if (b.started && Running(b)) b.Send("Update");
			RunCoroutines(false);
			foreach (var b in all) if (b.started && Running(b)) b.Send("LateUpdate");
			RunCoroutines(true);
			Object[] now;
			lock (doomed) { now = doomed.ToArray(); doomed.Clear(); }
			foreach (var obj in now) Object.DestroyNow(obj);
		}

		/// <summary>Sends OnApplicationPause(paused) to every active behaviour, as the player does when the app goes to the background and back.</summary>
		public static void ApplicationPause(bool paused)
		{
			foreach (var b in Behaviours().Where(Running).ToArray()) b.Send("OnApplicationPause", paused);
		}

		/// <summary>
		/// Host side: the player's end, after Application.Quit. Every object goes (OnDisable, OnDestroy), inactive and
		/// kept ones too; the coroutines, the objects to destroy, a scene load asked for and the input given are dropped,
		/// so that another game can start in the same process.
		/// </summary>
		public static void Shutdown()
		{
			foreach (var go in GameObject.Live()) if (go.transform.parent == null) Object.DestroyNow(go);
			lock (running) { foreach (var co in running) co.stopped = true; running.Clear(); }
			lock (doomed) { doomed.Clear(); }
			SceneManagement.SceneManager.Reset();
			Input.Reset();
		}

		internal static void ApplicationQuit()
		{
			foreach (var b in Behaviours().Where(Running).ToArray()) b.Send("OnApplicationQuit");
		}

		/// <summary>The behaviours of the active objects.</summary>
		static IEnumerable<MonoBehaviour> Behaviours()
		{
			return GameObject.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray());
		}

		/// <summary>Still there, enabled and active when its turn comes.</summary>
		static bool Running(MonoBehaviour b) { return !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy; }

		static void RunCoroutines(bool endOfFrame)
		{
			Coroutine[] now;
			lock (running) { now = running.ToArray(); }
			foreach (var co in now)
			{
				if (co.owner != null && !co.owner) co.stopped = true;
				// what yielded in this frame (but for its end) goes on in the next
				if (!co.IsDone && co.endOfFrame == endOfFrame && (endOfFrame || co.frame < frame) && (co.waitUntil == null || co.waitUntil()))
				{
					co.waitUntil = null;
					co.endOfFrame = false;
					Resume(co);
				}
				if (co.IsDone)
				{
					lock (running) { running.Remove(co); }
					co.owner?.coroutines.Remove(co);
				}
			}
		}

		static void Resume(Coroutine co)
		{
			try
			{
				while (!co.stopped && co.stack.Count > 0)
				{
					var top = co.stack.Peek();
					if (!top.MoveNext()) { co.stack.Pop(); continue; }
					var y = top.Current;
					if (y is IEnumerator inner) { co.stack.Push(inner); continue; }
					if (y is Coroutine other && !other.IsDone) co.waitUntil = () => other.IsDone;
					if (y is WaitForSeconds wait)
					{
						float end = Time.time + wait.seconds;
						co.waitUntil = () => Time.time >= end;
					}
					if (y is WaitForEndOfFrame) co.endOfFrame = true;
					if (y is WWW www) co.waitUntil = () => www.isDone;
					co.frame = frame;
					return;
				}
			}
			catch (Exception e)
			{
				co.stopped = true;
				Debug.LogException(e);
			}
		}
	}
}
