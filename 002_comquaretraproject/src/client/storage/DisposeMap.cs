/*
 * Global registry that groups IDisposable objects under string tags, so one group or all of them
 * can be disposed at once. Objects under each tag are kept in the order they were added.
 */
using System;
using System.Collections.Generic;

namespace com.quaretra.project.client.storage
{
	public static class DisposeMap
	{
		private static Dictionary<string, LinkedList<IDisposable>> Map = new Dictionary<string, LinkedList<IDisposable>>();

		public static void AddObject(string tag, IDisposable itf)
		{
			LinkedList<IDisposable> list;

			if(!Map.TryGetValue(tag, out list))
			{
				list = new LinkedList<IDisposable>();
				Map.Add(tag, list);
			}

			// The same object can be added twice, and RemoveObject then removes only the first
			// match.
			list.AddLast(itf);
		}

		public static bool RemoveObject(string tag, IDisposable itf)
		{
			LinkedList<IDisposable> list;

			if(Map.TryGetValue(tag, out list))
			{
				var item = list.Find(itf);
				if(item != null)
				{
					list.Remove(item);
					return true;
				}
			}

			return false;
		}

		public static void DisposeAll()
		{
			// The map is replaced before any object is disposed, so objects added during a Dispose
			// call go into the new map and are not disposed here.
			var oldMap = Map;
			Reset();

			foreach(var i in oldMap)
			{
				foreach(var j in i.Value)
				{
					j.Dispose();
				}
			}

			oldMap.Clear();
		}

		public static bool DisposeAllByTag(string tag)
		{
			LinkedList<IDisposable> list;
			if(Map.TryGetValue(tag, out list))
			{
				Map.Remove(tag);

				foreach(var j in list)
				{
					j.Dispose();
				}

				return true;
			}

			return false;
		}

		public static void Reset()
		{
			Map = new Dictionary<string, LinkedList<IDisposable>>();
		}
	}
}
