// Stand-in for the Unity engine (UnityEngine.Events, UnityEngine.EventSystems): UnityEvent and its listeners, and the
// event system's pointer data and handler interfaces, through which a host taps a UI object.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>
	/// An event's listeners: those added in code, and before them the persistent calls that a prefab wires (a
	/// placeholder's "field.event=Method" line), which Instantiate copies and RemoveAllListeners leaves.
	/// </summary>
	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> listeners = new List<Delegate>();
		internal readonly List<PersistentCall> persistent = new List<PersistentCall>();

		public void RemoveAllListeners() { listeners.Clear(); }

		/// <summary>Calls the persistent methods: with the event's value where the method takes that, else with the wired object.</summary>
		protected void CallPersistent(object value)
		{
			foreach (var call in persistent.ToArray())
			{
				if (!call.target) continue;
				var ps = call.method.GetParameters();
				try
				{
					call.method.Invoke(call.target, ps.Length == 0 ? null : new[] { ps[0].ParameterType.IsInstanceOfType(value) ? value : call.argument });
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
		}
	}

	internal sealed class PersistentCall
	{
		public Object target, argument;
		public MethodInfo method;
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void Invoke() { CallPersistent(null); foreach (UnityAction l in listeners.ToArray()) l(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0) { CallPersistent(arg0); foreach (UnityAction<T0> l in listeners.ToArray()) l(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }

		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	/// <summary>The scene's event system; the stand-in has one, which hosts hand to the pointer events they send.</summary>
	public class EventSystem : UIBehaviour
	{
		static EventSystem instance;

		public static EventSystem current
		{
			get { return instance ? instance : (instance = new GameObject("EventSystem").AddComponent<EventSystem>()); }
			set { instance = value; }
		}
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public Vector2 position { get; set; }
		public Vector2 pressPosition { get; set; }
		public int clickCount { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
}
