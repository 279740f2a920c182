/*
 * Keeps listener callbacks and calls them with a value. ClientObserver groups the callbacks under
 * a key in a Hashtable of linked lists, so notify reaches the listeners of one key and notifyAll
 * reaches every key. ClientObserverSimple holds a single list. Listeners run synchronously, in
 * registration order within a list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace com.quaretra.project.client {
	public class ClientObserver<K, V> {
		/// <summary>
		/// Maps each key to a LinkedList of its listeners; a key stays in the table only while its
		/// list has at least one listener.
		/// </summary>
		private Hashtable table = new Hashtable();

		public ClientObserver() {
		}
		
		public void regist(K key, Action<V> listener) {
			if (!table.ContainsKey(key))
				table.Add(key, new LinkedList<Action<V>>());
			
			LinkedList<Action<V>> list = (LinkedList<Action<V>>)table[key];
			list.AddLast(listener);
		}
		
		public bool unregist(K key, Action<V> listener) {
			if (!table.ContainsKey(key)) {
				return false;
			}
			LinkedList<Action<V>> list = (LinkedList<Action<V>>)table[key];
			// Only the first matching node is removed, so a listener registered twice under a key
			// stays registered once.
			for (LinkedListNode<Action<V>> node = list.First; node != null; node = node.Next) {
				if (node.Value == listener) {
					list.Remove(node);
					
					if (list.Count == 0) {
						table.Remove(key);
					}
					return true;
				}
			}
			
			return false;
		}
		
		public bool unregistAllByKey(K key) {
			if (!table.ContainsKey(key)) {
				return false;
			}
			table.Remove(key);
			return true;
		}
		
		public void unregistAll() {
			table.Clear();
		}
		
		public void notify(K key, V value) {
			if (table.ContainsKey(key)) {
				LinkedList<Action<V>> list = (LinkedList<Action<V>>)table[key];
				// A listener that registers or unregisters under this key while it is being
				// notified changes the list during enumeration, and the LinkedList enumerator then
				// throws.
				foreach (Action<V> li in list) {
					li(value);
				}
			}
		}
		
		public void notifyAll(V value) {
			ICollection valueColl = table.Values;
			// Keys are visited in Hashtable enumeration order, not in the order they were
			// registered.
			foreach(object obj in valueColl) {
				LinkedList<Action<V>> list = (LinkedList<Action<V>>)obj;
				foreach (Action<V> li in list) {
					li(value);
				}
			}
		}
	}
	
	public class ClientObserverSimple<V> {
		private LinkedList<Action<V>> list = new LinkedList<Action<V>>();

		public ClientObserverSimple() {
		}
		
		public void regist(Action<V> listener) {
			list.AddLast(listener);
		}
		
		public bool unregist(Action<V> listener) {
			return list.Remove(listener);
		}

		public void unregistAll() {
			list.Clear();
		}
		
		public void notifyAll(V value) {
			foreach (Action<V> li in list) {
				li(value);
			}
		}
	}
}
