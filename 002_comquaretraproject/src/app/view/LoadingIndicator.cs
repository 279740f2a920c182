using System.Collections;
using System.Collections.Generic;
using Ext.Async;
using Ext.Event;
using Ext.Unity3D.Cdn;

namespace com.quaretra.project.app.view
{
	/// <summary>
	/// 로딩 인디케이터. Active 와 Complete 는 짝으로 세어, 마지막 Complete 에서 꺼진다. 켜지고 꺼질 때 화면 잠금(7773)에 알린다.
	/// 켜질 때마다 읽어 둔 엠블럼 이미지를 차례로 하나씩 보인다.
	/// </summary>
	public static class LoadingIndicator
	{
		static int ActiveCount;

		/// <summary>
		/// 읽어 둔 엠블럼 이미지(인덱스 순서)와 지금 보이는 것의 자리.
		/// </summary>
		static readonly List<byte[]> Emblems = new List<byte[]>();
		static int EmblemIndex = -1;

		public static bool IsActive { get { return 0 < ActiveCount; } }

		public static void Active()
		{
			if (1 == ++ActiveCount)
			{
				if (0 < Emblems.Count)
				{
					EmblemIndex = (EmblemIndex + 1) % Emblems.Count;
				}
				BroadcastTunnel<int, bool>.Notify(7773, true);
			}
		}

		/// <summary>
		/// 잠깐 뒤에 서서히 나타나는 인디케이터. 그리는 것이 없으므로 켜는 것은 Active 와 같다.
		/// </summary>
		public static void ActiveWithSmooth()
		{
			Active();
		}

		/// <summary>
		/// 켜져 있지 않을 때는 아무것도 하지 않는다.
		/// </summary>
		public static void Complete()
		{
			if (IsActive && 0 == --ActiveCount)
				BroadcastTunnel<int, bool>.Notify(7773, false);
		}

		/// <summary>
		/// 설치된 엠블럼 이미지를 차례로 읽는다. 설치되지 않았거나 읽지 못한 것은 건너뛴다.
		/// </summary>
		public static IEnumerator OnLoadEmblems(CancellableSignal signal, List<EmblemInfo> emblems)
		{
			Emblems.Clear();
			EmblemIndex = -1;
			foreach (var emblem in emblems)
			{
				if (!WWWFile.DownloadPathExists(emblem.DownloadPath, null))
					continue;

				var wait = WWWFile.LoadFrom_File(WWWFile.TYPE.BINARY, emblem.imagePath, null, 0, WWWFile.ORDER.Auto, null);
				while (!wait.Value.IsDone)
				{
					yield return null;

					if (CancellableSignal.IsCanceled(signal))
						yield break;
				}

				if (wait.Value.IsSucceed)
					Emblems.Add(wait.Value.Bytes);
			}
		}
	}
}
