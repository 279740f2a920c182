using System;
using System.Collections;
using UnityEngine;
using Ext.Event;

namespace com.quaretra.project.app.view
{
	/// <summary>
	/// 시간 기다리기. Active 는 시간이 다 되면 한 번, ActiveWithProgress 는 기다리는 동안 매 프레임과 끝에 한 번 콜백을 부른다.
	/// isShowProgress 인 기다림이 하나라도 있는 동안에는 진행 표시가 떠 있고 화면이 잠긴다(7774).
	/// </summary>
	public static class Wait
	{
		private const int SCREEN_LOCK = 7774;

		public class Data
		{
			internal float endTime;
			internal bool isShowProgress;
			internal bool withProgress;
			internal bool isStopped;
			internal Action<Data> callback;
		}

		private static int progressCount;

		public static Data Active(float sec, bool isShowProgress, Action<Data> callback)
		{
			return Start(sec, isShowProgress, false, callback);
		}

		public static Data ActiveWithProgress(float sec, bool isShowProgress, Action<Data> callback)
		{
			return Start(sec, isShowProgress, true, callback);
		}

		/// <summary>
		/// 멈춘 기다림의 콜백은 더 불리지 않는다. 이미 끝났거나 멈춘 것은 그대로 둔다.
		/// </summary>
		public static void Stop(Data data)
		{
			if (null == data || data.isStopped)
			{
				return;
			}
			data.isStopped = true;
			if (data.isShowProgress)
			{
				if (0 == --progressCount)
				{
					BroadcastTunnel<int, bool>.Notify(SCREEN_LOCK, false);
				}
			}
		}

		private static Data Start(float sec, bool isShowProgress, bool withProgress, Action<Data> callback)
		{
			Data data = new Data();
			data.endTime = Time.time + sec;
			data.isShowProgress = isShowProgress;
			data.withProgress = withProgress;
			data.callback = callback;
			if (isShowProgress)
			{
				if (1 == ++progressCount)
				{
					BroadcastTunnel<int, bool>.Notify(SCREEN_LOCK, true);
				}
			}
			CoroutineTaskManager.AddTask(Run(data));
			return data;
		}

		private static IEnumerator Run(Data data)
		{
			while (true)
			{
				yield return null;

				if (data.isStopped)
				{
					yield break;
				}
				if (data.endTime <= Time.time)
				{
					break;
				}
				if (data.withProgress && null != data.callback)
				{
					data.callback(data);
				}
			}
			// 콜백 안에서 새로 기다리거나 Stop 을 불러도 되도록, 끝낸 다음에 부른다.
			Stop(data);
			if (null != data.callback)
			{
				data.callback(data);
			}
		}
	}
}
