namespace com.quaretra.project.app.control
{
	/// <summary>
	/// 씬 관리. 지금은 현재 씬의 종류만 가진다(씬을 여는 부분은 씬과 함께 들어온다).
	/// 씬을 열기 전에는 Entry(시작 씬)이다.
	/// </summary>
	public static class SceneControl
	{
		public enum SCENE_TYPE
		{
			Entry,
			Title,
			IngameLoading,
			Ingame,
			Result,
		}

		public static SCENE_TYPE SceneId { get; private set; }
	}
}
