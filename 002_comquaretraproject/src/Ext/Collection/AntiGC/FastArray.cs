using System;
using System.Collections.Generic;

namespace Ext.Collection.AntiGC
{
	/// <summary>
	/// 가비지를 만들지 않는 배열 리스트. 용량만큼 한 번 잡아 두고 그 안에서 채운다. 모자라면 두 배로 늘린다.
	/// </summary>
	public class FastArray<T>
	{
		protected T[] items;

		public FastArray(int capacity) : this(capacity, 0) { }

		/// <summary>
		/// count 개의 칸을 기본값으로 미리 채워 둔다. 인덱스로 바로 넣을 수 있다.
		/// </summary>
		public FastArray(int capacity, int count)
		{
			items = new T[Math.Max(capacity, count)];
			Count = count;
		}

		public int Count { get; private set; }

		public int Capacity { get { return items.Length; } }

		public T this[int index]
		{
			get { if (index >= Count) throw new ArgumentOutOfRangeException("index"); return items[index]; }
			set { if (index >= Count) throw new ArgumentOutOfRangeException("index"); items[index] = value; }
		}

		public void Add(T item)
		{
			if (Count == items.Length)
				Array.Resize(ref items, Math.Max(4, items.Length * 2));
			items[Count++] = item;
		}

		/// <summary>
		/// 개수를 count 로 맞춘다. 늘어난 칸은 기본값이다.
		/// </summary>
		public void Resize(int count)
		{
			if (count > items.Length)
				Array.Resize(ref items, count);
			else if (count < Count)
				Array.Clear(items, count, Count - count);
			Count = count;
		}

		/// <summary>
		/// 비운다. 용량은 그대로 두고, 담았던 참조는 놓아 준다.
		/// </summary>
		public void Clear()
		{
			Array.Clear(items, 0, Count);
			Count = 0;
		}

		public void Sort(Comparison<T> comparison)
		{
			Array.Sort(items, 0, Count, Comparer<T>.Create(comparison));
		}

		public T[] ToArray()
		{
			var array = new T[Count];
			Array.Copy(items, array, Count);
			return array;
		}
	}

	/// <summary>
	/// 값 형식을 담는 FastArray.
	/// </summary>
	public class FastValueArray<T> : FastArray<T> where T : struct
	{
		public FastValueArray(int capacity) : base(capacity) { }

		public bool Contains(T item)
		{
			return 0 <= Array.IndexOf(items, item, 0, Count);
		}
	}
}
