namespace Ext.Collection.AntiGC
{
	/// <summary>
	/// 노드를 재활용하는 연결 리스트. 뺀 노드는 버리지 않고 모아 두었다가 다음 AddLast 에 다시 쓴다.
	/// 뺀 노드를 손에 쥐고 있다가 다시 쓰면 다른 값을 가리키게 되므로, Remove 뒤에는 Next 를 먼저 읽어 둔다.
	/// </summary>
	public class CachedList<T>
	{
		public sealed class Node
		{
			public T Value;
			public Node Next;
			internal Node Prev;
		}

		Node last;
		Node free;

		/// <summary>
		/// capacity 개의 노드를 미리 만들어 둔다.
		/// </summary>
		public CachedList(int capacity)
		{
			for (int i = 0; i < capacity; i++)
			{
				free = new Node { Next = free };
			}
		}

		public int Count { get; private set; }

		public Node First { get; private set; }

		public Node AddLast(T value)
		{
			Node node = free;
			if (null != node)
			{
				free = node.Next;
			}
			else
			{
				node = new Node();
			}

			node.Value = value;
			node.Next = null;
			node.Prev = last;
			if (null != last)
			{
				last.Next = node;
			}
			else
			{
				First = node;
			}
			last = node;
			Count++;
			return node;
		}

		public void Remove(Node node)
		{
			if (null != node.Prev)
			{
				node.Prev.Next = node.Next;
			}
			else
			{
				First = node.Next;
			}
			if (null != node.Next)
			{
				node.Next.Prev = node.Prev;
			}
			else
			{
				last = node.Prev;
			}
			Count--;
			Release(node);
		}

		public void Clear()
		{
			while (null != First)
			{
				Node next = First.Next;
				Release(First);
				First = next;
			}
			last = null;
			Count = 0;
		}

		void Release(Node node)
		{
			node.Value = default(T);
			node.Prev = null;
			node.Next = free;
			free = node;
		}
	}
}
