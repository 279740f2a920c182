// Stand-in for EnhancedScroller's SmallList<T> (EnhancedUI, asset store): the growable list that its views keep
// their data in.
using System.Collections.Generic;

namespace EnhancedUI
{
	public class SmallList<T>
	{
		readonly List<T> data = new List<T>();

		public int Count { get { return data.Count; } }

		public T this[int i] { get { return data[i]; } }

		public void Add(T item) { data.Add(item); }
	}
}
