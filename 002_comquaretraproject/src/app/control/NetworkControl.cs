using System;
using UnityEngine;
using com.quaretra.project.client;

namespace com.quaretra.project.app.control
{
	/// <summary>
	/// 서버와의 연결. Open 하면 Client 의 예외 핸들러를 등록하고, 서버 시각을 받는다(TimeControl).
	/// 실패한 요청은 Client 가 예외 핸들러로 보내는데, 여기서 그 요청의 콜백에 돌려주어 부른 쪽이 실패 코드에 따라 다루게 한다.
	/// </summary>
	public static class NetworkControl
	{
		public static bool IsOpened { get; private set; }

		/// <summary>
		/// Open 이 보낸 시각 요청에 답이 왔는지.
		/// </summary>
		public static bool IsDone { get; private set; }

		public static void Open()
		{
			Close();
			IsOpened = true;

			Client.registExceptionHandler(OnException);

			IsDone = false;
			TimeControl.Open((handle) => {
				IsDone = true;
			});
		}

		public static void Close()
		{
			if (IsOpened)
			{
				IsOpened = false;
				Client.unregistExceptionHandler(OnException);
				TimeControl.Close();
			}
		}

		/// <summary>
		/// 끊어 둔 통신의 뒷정리. 한 프레임에 한 번.
		/// </summary>
		public static void Update()
		{
			Client.NetworkHandler.updateDispose();
		}

		/// <summary>
		/// 실패한 요청을 (SILENT 가 아니면 기록하고) 그 콜백에 돌려준다. 콜백이 던진 예외는 기록만 하여, 요청 큐는 계속 돈다.
		/// </summary>
		static void OnException(Client.NetworkHandler handle)
		{
			if (0 == (handle.externalOptionFlag & (int)Network.Option.SILENT))
				Debug.LogWarning(string.Format("{0}{1}: {2} {3}", handle.request.clazz, handle.request.method, handle.status, handle.code));

			if (null != handle.request.callback)
			{
				try
				{
					handle.request.callback(handle);
				}
				catch (Exception e)
				{
					Debug.LogWarning(e);
				}
			}
		}
	}
}
