using System;

namespace Ext.Collection.AntiGC
{
	/// <summary>
	/// 크기가 정해진 객체 풀. 쓰는 것(0..Count-1, 인덱스로 읽는다)과 쉬는 것으로 나뉘고,
	/// Alloc 은 쉬는 것을 꺼내 쓰는 쪽 끝에 붙이며, RemoveAt 은 쓰던 것을 쉬는 쪽으로 돌려놓는다.
	/// 쉬는 것이 없으면 capacity 까지만 factory 로 새로 만든다.
	/// </summary>
	public class FixedPool<T> where T : class
	{
		readonly T[] items;
		readonly Func<FixedPool<T>, T> factory;
		int made;

		/// <summary>
		/// capacity 개까지 담고, 그중 prepare 개는 지금 factory 로 만들어 둔다.
		/// </summary>
		public FixedPool(int capacity, int prepare, Func<FixedPool<T>, T> factory)
		{
			this.items = new T[capacity];
			this.factory = factory;
			for (made = 0; made < prepare && made < capacity; made++)
			{
				items[made] = factory(this);
			}
		}

		/// <summary>
		/// 쓰고 있는 개수.
		/// </summary>
		public int Count { get; private set; }

		/// <summary>
		/// 더 꺼낼 수 있는 개수.
		/// </summary>
		public int FreeCount
		{
			get { return items.Length - Count; }
		}

		public T this[int index]
		{
			get { if (index >= Count) throw new ArgumentOutOfRangeException("index"); return items[index]; }
		}

		/// <summary>
		/// 쉬는 것 하나를 꺼낸다. 다 쓰고 있으면 null.
		/// </summary>
		public T Alloc()
		{
			if (0 == FreeCount)
			{
				return null;
			}
			if (Count == made)
			{
				items[made++] = factory(this);
			}
			return items[Count++];
		}

		/// <summary>
		/// index 의 것을 쉬게 한다. 뒤의 것들은 한 칸씩 당겨지며 순서를 지킨다.
		/// </summary>
		public void RemoveAt(int index)
		{
			if (index >= Count) throw new ArgumentOutOfRangeException("index");
			T item = items[index];
			Array.Copy(items, index + 1, items, index, Count - index - 1);
			items[--Count] = item;
		}
	}
}
