using System.Collections;
using System.Collections.Generic;
using Ext.Async;
using Ext.Event;

namespace com.quaretra.project.app.view
{
	/// <summary>
	/// 로딩 인디케이터. Active 와 Complete 는 짝으로 세어, 마지막 Complete 에서 꺼진다. 켜지고 꺼질 때 화면 잠금(7773)에 알린다.
	/// </summary>
	public static class LoadingIndicator
	{
		static int ActiveCount;

		public static void Active()
		{
			if (1 == ++ActiveCount)
				BroadcastTunnel<int, bool>.Notify(7773, true);
		}

		/// <summary>
		/// 켜져 있지 않을 때는 아무것도 하지 않는다.
		/// </summary>
		public static void Complete()
		{
			if (0 < ActiveCount && 0 == --ActiveCount)
				BroadcastTunnel<int, bool>.Notify(7773, false);
		}

		/// <summary>
		/// 로딩 중에 돌려 보여 줄 엠블럼 이미지를 읽는다. 이미지를 보여 주는 인디케이터 화면은 화면과 함께 들어오므로,
		/// 그때까지는 읽을 것이 없다.
		/// </summary>
		public static IEnumerator OnLoadEmblems(CancellableSignal signal, List<EmblemInfo> emblems)
		{
			yield break;
		}
	}
}
