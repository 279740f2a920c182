// Stand-in for the Unity engine (UnityEngine): game objects, behaviours and the frame loop that steps coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class WaitForEndOfFrame { }

	public sealed class Coroutine
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool stopped;

		internal Coroutine(IEnumerator routine) { stack.Push(routine); }

		internal bool IsDone { get { return stopped || stack.Count == 0; } }
	}

	/// <summary>
	/// The engine's player loop: each Step is one frame, in which every running coroutine is
	/// resumed once. Whatever hosts the game (the start, or a test) calls Step.
	/// </summary>
	public static class FrameLoop
	{
		static readonly List<Coroutine> running = new List<Coroutine>();

		internal static Coroutine Start(IEnumerator routine)
		{
			var co = new Coroutine(routine);
			lock (running) { running.Add(co); }
			return co;
		}

		internal static void Stop(Coroutine co)
		{
			if (co != null) co.stopped = true;
		}

		public static void Step()
		{
			Coroutine[] now;
			Time.NextFrame();
			lock (running) { now = running.ToArray(); }
			foreach (var co in now)
			{
				if (!co.IsDone) Resume(co);
				if (co.IsDone) lock (running) { running.Remove(co); }
			}
		}

		static void Resume(Coroutine co)
		{
			while (!co.stopped && co.stack.Count > 0)
			{
				var top = co.stack.Peek();
				if (!top.MoveNext()) { co.stack.Pop(); continue; }
				var y = top.Current;
				if (y is IEnumerator inner) { co.stack.Push(inner); continue; }
				if (y is Coroutine other && !other.IsDone) co.stack.Push(WaitFor(other));
				if (y is WaitForSeconds wait) co.stack.Push(wait.Wait());
				return;
			}
		}

		static IEnumerator WaitFor(Coroutine other)
		{
			while (!other.IsDone) yield return null;
		}
	}

	public partial class Component : Object
	{
		public GameObject gameObject { get; internal set; }
	}

	public partial class Behaviour : Component { }

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return FrameLoop.Start(routine); }

		public void StopCoroutine(Coroutine routine) { FrameLoop.Stop(routine); }

		public static void DontDestroyOnLoad(Object target) { }
	}

	public partial class GameObject : Object
	{
		readonly List<Component> components = new List<Component>();

		public string name;

		public GameObject() { }

		public GameObject(string name) { this.name = name; }

		public T AddComponent<T>() where T : Component, new()
		{
			return (T)AddComponent(typeof(T));
		}
	}
}
