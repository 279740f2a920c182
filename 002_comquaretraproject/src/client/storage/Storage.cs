using System;
using System.Collections.Generic;

namespace com.quaretra.project.client.storage
{
	/// <summary>
	/// One static table per value type, keyed by K, in the order the items were given.
	/// Open registers the table in DisposeMap under its tag, so disposing that tag empties it.
	/// </summary>
	public static class Storage<K, V>
	{
		private static LinkedList<KeyValuePair<K, V>> List = new LinkedList<KeyValuePair<K, V>>();
		private static Dictionary<K, LinkedListNode<KeyValuePair<K, V>>> Map = new Dictionary<K, LinkedListNode<KeyValuePair<K, V>>>();
		private static Handle Opened;

		private sealed class Handle : IDisposable
		{
			public void Dispose()
			{
				if(Opened == this)
				{
					Clear();
					Opened = null;
				}
			}
		}

		public static bool IsOpened { get { return null != Opened; } }

		public static int Count { get { return List.Count; } }

		public static LinkedListNode<KeyValuePair<K, V>> First { get { return List.First; } }

		public static IEnumerable<KeyValuePair<K, V>> KeyValues { get { return List; } }

		public static IEnumerable<V> Values
		{
			get
			{
				foreach(var pair in List)
					yield return pair.Value;
			}
		}

		/// <summary>
		/// Replaces the table with the given items (none when items is null). An item whose key is already in the table replaces the earlier one.
		/// </summary>
		public static void Open(V[] items, Func<V, K> keySelector, string disposeTag)
		{
			Clear();

			foreach(var item in items ?? new V[0])
				Add(keySelector(item), item);

			if(null == Opened)
			{
				Opened = new Handle();
				DisposeMap.AddObject(disposeTag, Opened);
			}
		}

		public static void Add(K key, V value)
		{
			LinkedListNode<KeyValuePair<K, V>> node;
			if(Map.TryGetValue(key, out node))
				node.Value = new KeyValuePair<K, V>(key, value);
			else
				Map.Add(key, List.AddLast(new KeyValuePair<K, V>(key, value)));
		}

		public static void Remove(K key)
		{
			LinkedListNode<KeyValuePair<K, V>> node;
			if(Map.TryGetValue(key, out node))
			{
				List.Remove(node);
				Map.Remove(key);
			}
		}

		public static V Find(K key)
		{
			LinkedListNode<KeyValuePair<K, V>> node;
			return Map.TryGetValue(key, out node) ? node.Value.Value : default(V);
		}

		public static bool Contains(K key)
		{
			return Map.ContainsKey(key);
		}

		public static void Clear()
		{
			List.Clear();
			Map.Clear();
		}
	}
}
