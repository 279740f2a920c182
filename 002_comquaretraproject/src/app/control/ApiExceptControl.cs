using com.quaretra.project.app.control.based;
using com.quaretra.project.app.view.popup;

namespace com.quaretra.project.app.control
{
	/// <summary>
	/// API 가 예상하지 못한 결과를 돌려주었을 때의 공통 처리. 코드를 보여 주는 예외 팝업을 열고, 닫히면 callback 을,
	/// callback 이 없으면 시스템을 다시 시작한다(SystemControl.Reset).
	/// </summary>
	public static class ApiExceptControl
	{
		public static Popup Except(API_RESULT result, Popup.OnResultCallback callback)
		{
			return Except((int)result, callback);
		}

		public static Popup Except(int code, Popup.OnResultCallback callback)
		{
			return ViewControl.OpenNetworkIrreducibleFailedPopup(code, delegate(Popup pop, Popup.Result btn)
			{
				if (null != callback)
				{
					callback(pop, btn);
				}
				else
				{
					SystemControl.Reset();
				}
			});
		}
	}
}
