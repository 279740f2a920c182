using System;
using System.Collections.Generic;

namespace Ext.Event
{
	/// <summary>
	/// 키로 나뉜 방송. 키에 등록한 리스너는 그 키의 Notify 마다 등록 순서대로 불린다.
	/// 인자 형식(TArg)마다 따로인 표이므로, 같은 키라도 형식이 다르면 다른 방송이다.
	/// </summary>
	public static class BroadcastTunnel<TKey, TArg>
	{
		static readonly Dictionary<TKey, List<Action<TArg>>> Listeners = new Dictionary<TKey, List<Action<TArg>>>();

		public static void Add(TKey key, Action<TArg> listener)
		{
			List<Action<TArg>> list;
			if (!Listeners.TryGetValue(key, out list))
				Listeners.Add(key, list = new List<Action<TArg>>());
			list.Add(listener);
		}

		public static void Remove(TKey key, Action<TArg> listener)
		{
			List<Action<TArg>> list;
			if (Listeners.TryGetValue(key, out list))
				list.Remove(listener);
		}

		/// <summary>
		/// 리스너가 Notify 안에서 등록하거나 지워도 되도록, 부르기 전의 목록을 복사해 부른다.
		/// </summary>
		public static void Notify(TKey key, TArg arg)
		{
			List<Action<TArg>> list;
			if (Listeners.TryGetValue(key, out list))
				foreach (var listener in list.ToArray())
					listener(arg);
		}
	}
}
