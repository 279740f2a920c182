namespace com.quaretra.project.app.view
{
	/// <summary>
	/// 배경 동영상. 디코딩도 표시도 하지 않으므로(Vdt.VideoTexture 는 프레임을 풀지 않는다) 종류별 URI 도 재생 상태도 두지 않는다.
	/// </summary>
	public static class BackgroundVideo
	{
		public static void AddUri(int type, string uri)
		{
		}

		public static void ReplaceUri(int type, string uri)
		{
		}

		public static void SetDefaultUri(string uri)
		{
		}

		public static void ClearUris()
		{
		}

		public static void Open(int type, bool loop = true)
		{
		}

		public static void Show()
		{
		}

		public static void Hide()
		{
		}

		public static void Close()
		{
		}
	}
}
