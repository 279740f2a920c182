using System.Collections.Generic;

namespace com.quaretra.project.app.view
{
	/// <summary>
	/// 배경 동영상. 종류(슬롯)마다 재생할 동영상의 URI 를 가진다.
	/// </summary>
	public static class BackgroundVideo
	{
		static readonly Dictionary<int, string> Uris = new Dictionary<int, string>();

		/// <summary>
		/// 그 슬롯의 동영상을 바꾼다.
		/// </summary>
		public static void ReplaceUri(int type, string uri)
		{
			Uris[type] = uri;
		}
	}
}
