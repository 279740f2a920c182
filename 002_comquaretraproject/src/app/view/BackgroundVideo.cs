using System;
using System.Collections.Generic;
using System.IO;

namespace com.quaretra.project.app.view
{
	/// <summary>
	/// 배경 동영상. 종류(슬롯)마다 재생할 동영상의 URI 를 가지며, 그 파일이 아직 설치되지 않았으면 기본(빌트인) 동영상을 튼다.
	/// 디코딩은 Vdt.VideoTexture 가 하고, 여기서는 무엇을 틀고 있는지와 보이는지를 가진다.
	/// </summary>
	public static class BackgroundVideo
	{
		static readonly Dictionary<int, string> Uris = new Dictionary<int, string>();
		static string DefaultUri;

		static string PlayingUri;
		static bool IsShown;

		public static void AddUri(int type, string uri)
		{
			Uris[type] = uri;
		}

		/// <summary>
		/// 그 슬롯의 동영상을 바꾼다.
		/// </summary>
		public static void ReplaceUri(int type, string uri)
		{
			Uris[type] = uri;
		}

		public static void SetDefaultUri(string uri)
		{
			DefaultUri = uri;
		}

		public static void ClearUris()
		{
			Uris.Clear();
			DefaultUri = null;
		}

		/// <summary>
		/// 디코딩하지 않으므로 반복(loop) 여부는 두지 않는다.
		/// </summary>
		public static void Open(int type, bool loop = true)
		{
			string uri;
			if (!Uris.TryGetValue(type, out uri) || !Exists(uri))
			{
				uri = DefaultUri;
			}
			PlayingUri = uri;
		}

		public static void Show()
		{
			IsShown = true;
		}

		public static void Hide()
		{
			IsShown = false;
		}

		public static void Close()
		{
			PlayingUri = null;
			IsShown = false;
		}

		static bool Exists(string uri)
		{
			if (string.IsNullOrEmpty(uri))
				return false;
			Uri parsed;
			if (Uri.TryCreate(uri, UriKind.Absolute, out parsed) && parsed.IsFile)
				return File.Exists(parsed.LocalPath);
			return File.Exists(uri);
		}
	}
}
