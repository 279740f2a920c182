namespace Ext.Event
{
	/// <summary>
	/// 키로 나뉜 방송. 듣는 쪽(Add)은 화면이며 화면과 함께 들어온다. 그때까지는 Notify 를 듣는 이가 없다.
	/// </summary>
	public static class BroadcastTunnel<TKey, TArg>
	{
		public static void Notify(TKey key, TArg arg)
		{
		}
	}
}
