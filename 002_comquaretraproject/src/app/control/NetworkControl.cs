using System;
using UnityEngine;
using com.quaretra.project.client;
using com.quaretra.project.client.model.type;

namespace com.quaretra.project.app.control
{
	/// <summary>
	/// 서버와의 연결. Open 하면 Client 의 예외 핸들러를 등록하고, 서버 시각을 받아(TimeControl) 서버에 닿는지 본다.
	/// 실패한 요청은 Client 가 예외 핸들러로 보내는데, 여기서 그 요청의 콜백에 돌려주어 부른 쪽이 실패 코드에 따라 다루게 한다.
	/// </summary>
	public static class NetworkControl
	{
		public enum SERVER_STATE
		{
			None,
			Normal,
			Maintenance,
			Failed,
			TimeOut,
			Error,
			Updated,
			Unknwon,
		}

		const string KEY_TERMS_AND_POLICY = "network_terms_and_policy";

		public static bool IsOpened { get; private set; }

		/// <summary>
		/// Open 이 보낸 확인 요청에 답이 왔는지.
		/// </summary>
		public static bool IsDone { get; private set; }

		public static SERVER_STATE ServerState { get; private set; }

		/// <summary>
		/// 확인 요청이 실패했을 때의 응답 코드와 HTTP 오류.
		/// </summary>
		public static int ServerStateErrCode { get; private set; }
		public static string ServerStateErrHttpStatus { get; private set; }

		public static bool IsValid { get { return IsDone && SERVER_STATE.Normal == ServerState; } }

		/// <summary>
		/// 이 기기에서 이용 약관과 개인정보 처리방침에 동의했는지.
		/// </summary>
		public static bool IsTermsAndPolicy
		{
			get { return 1 == PlayerPrefs.GetInt(KEY_TERMS_AND_POLICY, 0); }
			set { PlayerPrefs.SetInt(KEY_TERMS_AND_POLICY, value ? 1 : 0); PlayerPrefs.Save(); }
		}

		public static void Open()
		{
			Close();
			IsOpened = true;

			Client.registExceptionHandler(OnException);

			IsDone = false;
			ServerState = SERVER_STATE.None;
			TimeControl.Open((handle) => {
				ServerState = ToServerState(handle);
				ServerStateErrCode = handle.code;
				ServerStateErrHttpStatus = handle.httpErrorStatus;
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
		/// 서버 시각에 맞춘 시계가 기기 시계와 TIMER_TIME_SYNC 초보다 더 어긋났으면(기기가 잠들었거나 시계가 바뀌었으면),
		/// 또는 (Open 의 요청에 답이 온 뒤에도) 맞추지 못했으면 서버 시각을 다시 받고 true.
		/// Open 의 요청이 아직 가는 중이면 그 답을 기다린다(다시 보내면 그 답은 버려진다).
		/// </summary>
		public static bool CheckTimeSync()
		{
			if (!IsOpened || !IsDone)
				return false;

			if (TimeControl.IsSynced &&
				Math.Abs((TimeControl.RealTimeBySystem - TimeControl.RealTime).TotalSeconds) <= ConfigControl.GetSafe(60, GameConfig.TIMER_TIME_SYNC))
				return false;

			TimeControl.Refresh(null);
			return true;
		}

		static SERVER_STATE ToServerState(Client.NetworkHandler handle)
		{
			switch (handle.status)
			{
			case Client.NetworkHandler.STATUS.Succeed:					return VersionControl.IsLessClientVersion ? SERVER_STATE.Updated : SERVER_STATE.Normal;
			case Client.NetworkHandler.STATUS.FailedAPI:				return SERVER_STATE.Error;
			case Client.NetworkHandler.STATUS.FailedTimeout:
			case Client.NetworkHandler.STATUS.FailedTimeoutAndDispose:	return SERVER_STATE.TimeOut;
			case Client.NetworkHandler.STATUS.FailedHttp:
				return (null != handle.response && Client.Error_Maintenance == handle.response.code) ? SERVER_STATE.Maintenance : SERVER_STATE.Failed;
			default:													return SERVER_STATE.Unknwon;
			}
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
