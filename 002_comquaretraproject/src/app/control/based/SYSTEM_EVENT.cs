namespace com.quaretra.project.app.control.based
{
	/// <para>1001</para>
	/// <para>레이아웃 변경 완료...</para>
	////////////////////////////////////////////////////////////////////
	public enum SYSTEM_EVENT
	{
		/// <summary>
		/// 레이아웃 변경 완료...
		///</summary>
        Layout = 1001,
		/// <summary>
		/// 안드로이드 BACK
		///</summary>
        Back = 1011,
		/// <summary>
		/// 앱 비활성화
		///</summary>
        AppSuspend = 1021,
		/// <summary>
		/// 앱 활성화
		///</summary>
        AppResume,
	}
}
