using UnityEngine;

namespace com.quaretra.project.app.control
{
	/// <summary>
	/// 개발용 정보. 배포용이 아닌 빌드면 열 때 버전과 접속 서버를 로그에 남긴다.
	/// </summary>
	public static class DebugControl
	{
		public static void Open()
		{
			if (!VersionControl.IsDeployAccess)
			{
				Debug.Log(string.Format("{0} {1}", VersionControl.VersionStringDevelopment, VersionControl.ServerCode));
			}
		}

		public static void Close()
		{
		}
	}
}
