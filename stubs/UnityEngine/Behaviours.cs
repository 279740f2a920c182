// Stand-in for the Unity engine (UnityEngine): the object side that behaviours use: finding loaded
// components, adding a component by type, enabled flags, the seconds wait and the editor attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		/// <summary>Every component that has been added to a game object; there are no scenes to unload.</summary>
		static readonly List<Object> loaded = new List<Object>();

		internal static void Load(Object target) { lock (loaded) { loaded.Add(target); } }

		public static Object[] FindObjectsOfType(Type type)
		{
			lock (loaded) { return loaded.Where(type.IsInstanceOfType).ToArray(); }
		}

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

		/// <summary>An object tests true while it exists.</summary>
		public static implicit operator bool(Object exists) { return null != exists; }
	}

	public partial class GameObject
	{
		internal IEnumerable<Component> Components { get { return components; } }

		/// <summary>Creates the component the way the engine does, through its constructor even when that is private.</summary>
		public Component AddComponent(Type componentType)
		{
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObject = this;
			components.Add(c);
			Load(c);
			return c;
		}
	}

	public partial class Component
	{
		/// <summary>The stand-in has no transform tree, so the children are the game object's own components.</summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.Components.OfType<T>().ToArray(); }
	}

	public partial class Behaviour
	{
		public bool enabled { get; set; } = true;
	}

	/// <summary>Resumes the coroutine once the game clock has moved on by the given seconds.</summary>
	public sealed class WaitForSeconds
	{
		readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }

		internal IEnumerator Wait()
		{
			float end = Time.time + seconds;
			while (Time.time < end) yield return null;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}
}
