namespace Ext.Collection.AntiGC
{
	/// <summary>
	/// 몇 개 안 되는 것을 담는 FastArray. 작게 시작해 모자라면 늘린다.
	/// </summary>
	public class SmallList<T> : FastArray<T>
	{
		public SmallList() : base(4) { }
	}
}
