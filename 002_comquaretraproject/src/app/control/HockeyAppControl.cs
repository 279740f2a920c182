using UnityEngine;

namespace com.quaretra.project.app.control
{
	/// <summary>
	/// 크래시 보고(HockeyApp). Open 하면 보고 컴포넌트를 씬을 넘어 남는 오브젝트에 붙이고, Close 하면 없앤다.
	/// </summary>
	public static class HockeyAppControl
	{
		static GameObject Root;

		public static void Open()
		{
			Close();
			Root = new GameObject("HockeyApp");
			Object.DontDestroyOnLoad(Root);
			var hockeyApp = Root.AddComponent<HockeyAppAndroid>();
			hockeyApp.exceptionLogging = true;
		}

		public static void Close()
		{
			if (null != Root)
			{
				Object.Destroy(Root);
				Root = null;
			}
		}
	}
}
