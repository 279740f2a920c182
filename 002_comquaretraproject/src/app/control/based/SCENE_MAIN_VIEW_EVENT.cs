namespace com.quaretra.project.app.control.based
{
	/// <summary>
	/// 씬의 MainView 에 거는 이벤트 키(NView.AddEvent 의 int 키). 값은 SYSTEM_EVENT 와 같다.
	/// </summary>
	public static class SCENE_MAIN_VIEW_EVENT
	{
		public const int Back = (int)SYSTEM_EVENT.Back;
		public const int AppSuspend = (int)SYSTEM_EVENT.AppSuspend;
		public const int AppResume = (int)SYSTEM_EVENT.AppResume;
	}
}
