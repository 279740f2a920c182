// Stand-in for the Unity engine (UnityEngine): objects, game objects, components and behaviours. A game object
// has a transform (a RectTransform, as UI objects do), components, and its active flag; behaviours get the
// engine's messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) when the player sends
// them. Prefab templates (Resources.Load) are assets: they get no messages and are found by no search.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public partial class Object
	{
		string objectName;

		/// <summary>Set when the object has been destroyed; it then tests false and equals null, as in the engine.</summary>
		internal bool destroyed;

		public string name
		{
			get { return this is Component c ? c.gameObject.name : objectName; }
			set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return GameObject.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray<Object>();
		}

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

		/// <summary>An object tests true while it exists.</summary>
		public static implicit operator bool(Object exists) { return !ReferenceEquals(exists, null) && !exists.destroyed; }

		public static bool operator ==(Object x, Object y) { return ReferenceEquals(x, y) || (!x && !y); }

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public override bool Equals(object other) { return other is Object o ? this == o : base.Equals(other); }

		public override int GetHashCode() { return base.GetHashCode(); }

		public override string ToString() { return name; }

		/// <summary>A copy of the original: a game object's whole tree, or a component's game object and tree.</summary>
		public static T Instantiate<T>(T original) where T : Object { return (T)Prefabs.Clone(original, null, true); }

		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Prefabs.Clone(original, parent, false); }

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Prefabs.Clone(original, parent, worldPositionStays); }

		/// <summary>Destroys the object at the end of the frame, as the engine does; a prefab's template is no scene object and stays.</summary>
		public static void Destroy(Object obj)
		{
			if (((obj as GameObject) ?? (obj as Component)?.gameObject)?.isAsset == true) Debug.LogError("Destroying assets is not permitted to avoid data loss.");
			else if (obj) FrameLoop.DestroyLater(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			if (obj is GameObject go) go.DestroyTree();
			else if (obj is Component c && !(obj is Transform)) c.gameObject.RemoveComponent(c);
			else obj.destroyed = true;
		}

		/// <summary>Keeps the object's root when another scene loads.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go) go.transform.root.gameObject.keptOnLoad = true;
		}
	}

	public partial class GameObject : Object
	{
		/// <summary>Every game object that exists, prefab templates aside.</summary>
		static readonly List<GameObject> live = new List<GameObject>();

		internal readonly List<Component> components = new List<Component>();

		internal bool isAsset, keptOnLoad;

		bool active = true;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			transform = new RectTransform();
			transform.gameObject = this;
			components.Add(transform);
			if (!asset) lock (live) { live.Add(this); }
		}

		internal static GameObject[] Live() { lock (live) { return live.ToArray(); } }

		public Transform transform { get; private set; }

		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy { get { return active && !isAsset && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		/// <summary>Activating sends Awake/OnEnable to the behaviours that become active; deactivating sends OnDisable and stops their coroutines.</summary>
		public void SetActive(bool value)
		{
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy) Behaviour.ActiveChanged(this, !was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>
		/// Creates the component the way the engine does, through its constructor even when that is private, after the
		/// components it requires ([RequireComponent]) that the object lacks (a Graphic required is an Image).
		/// </summary>
		public Component AddComponent(Type componentType)
		{
			foreach (var r in RequireComponent.Of(componentType))
			{
				var need = r.IsAbstract && r.IsAssignableFrom(typeof(UI.Image)) ? typeof(UI.Image) : r;
				if (GetComponent(r) == null && !need.IsAbstract) AddComponent(need);
			}
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObject = this;
			components.Add(c);
			if (activeInHierarchy && c is Behaviour b) b.Activate();
			return c;
		}

		internal void RemoveComponent(Component c)
		{
			if (c is Behaviour b) b.Deactivate(true);
			components.Remove(c);
			c.destroyed = true;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }

		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

		/// <summary>The object's own components and those of its children, depth first.</summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			Collect(found, includeInactive);
			return found.ToArray();
		}

		void Collect<T>(List<T> found, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy && !isAsset) return;
			found.AddRange(components.OfType<T>());
			foreach (Transform child in transform) child.gameObject.Collect(found, includeInactive);
		}

		internal IEnumerable<GameObject> Tree()
		{
			yield return this;
			foreach (Transform child in transform.Children()) foreach (var g in child.gameObject.Tree()) yield return g;
		}

		internal void DestroyTree()
		{
			if (activeInHierarchy) Behaviour.ActiveChanged(this, false);
			foreach (var g in Tree().ToArray())
			{
				foreach (var b in g.components.OfType<Behaviour>()) b.Deactivate(true);
				foreach (var c in g.components) c.destroyed = true;
				g.destroyed = true;
				lock (live) { live.Remove(g); }
			}
			transform.DetachFromParent();
		}
	}

	public partial class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
	}

	/// <summary>A component with an enabled flag; a MonoBehaviour among them gets the engine's messages.</summary>
	public partial class Behaviour : Component
	{
		bool enabledFlag = true;
		internal bool awoken, started, onEnableSent;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value) return;
				enabledFlag = value;
				if (!awoken || !gameObject.activeInHierarchy) return;
				if (value) { onEnableSent = true; Send("OnEnable"); }
				else if (onEnableSent) { onEnableSent = false; Send("OnDisable"); }
			}
		}

		public bool isActiveAndEnabled { get { return enabledFlag && gameObject && gameObject.activeInHierarchy; } }

		/// <summary>The object has become active: Awake once, then OnEnable when enabled.</summary>
		internal void Activate()
		{
			if (destroyed) return;
			if (!awoken) { awoken = true; Send("Awake"); }
			if (enabledFlag && !onEnableSent && !destroyed && gameObject.activeInHierarchy) { onEnableSent = true; Send("OnEnable"); }
		}

		/// <summary>The object has become inactive, or the behaviour goes: OnDisable, and OnDestroy when it goes.</summary>
		internal void Deactivate(bool destroying)
		{
			if (onEnableSent) { onEnableSent = false; Send("OnDisable"); }
			if (this is MonoBehaviour mb) mb.StopAllCoroutines();
			if (destroying && awoken) Send("OnDestroy");
		}

		internal static void ActiveChanged(GameObject root, bool nowActive)
		{
			foreach (var g in root.Tree().ToArray())
			{
				if (nowActive && !g.activeInHierarchy) continue;
				foreach (var b in g.components.OfType<Behaviour>().ToArray())
				{
					if (nowActive) b.Activate();
					else b.Deactivate(false);
				}
			}
		}

		static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();

		/// <summary>Calls the message method the behaviour's class declares (public or private, or in a base class), if any.</summary>
		internal object Send(string message, params object[] args)
		{
			if (!(this is MonoBehaviour)) return null;
			var m = Message(GetType(), message, args.Length);
			if (m == null) return null;
			try
			{
				var r = m.Invoke(this, args);
				if (r is IEnumerator routine) return ((MonoBehaviour)this).StartCoroutine(routine);
				return r;
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		static MethodInfo Message(Type type, string message, int argc)
		{
			lock (messages)
			{
				if (messages.TryGetValue((type, message, argc), out var m)) return m;
				for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == message && x.GetParameters().Length == argc);
				}
				return messages[(type, message, argc)] = m;
			}
		}
	}

	public partial class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		/// <summary>Runs the routine on the frame loop while this behaviour's object is active, as the engine does.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var co = FrameLoop.Start(routine, this);
			if (!co.IsDone) coroutines.Add(co);
			return co;
		}

		public void StopCoroutine(Coroutine routine) { FrameLoop.Stop(routine); }

		internal void StopAllCoroutines()
		{
			foreach (var co in coroutines.ToArray()) FrameLoop.Stop(co);
			coroutines.Clear();
		}
	}
}
