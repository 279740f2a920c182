using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Ext.Unity3D.Cdn
{
	/// <summary>
	/// CDN 파일 로더. 내려받은 파일은 설치 경로에 저장하고, 그 버전(URL 의 쿼리)은 옆의 버전 파일(MakeVersionPath)에 적는다.
	/// 같은 버전이 설치되어 있으면 다시 내려받지 않는다. 로드는 코루틴 태스크로 돌고, 끝나면 콜백을 부른다.
	/// </summary>
	public static class WWWFile
	{
		/// <summary>
		/// 읽은 결과의 형식. 지금은 모두 파일 데이터(Bytes) 그대로다.
		/// </summary>
		public enum TYPE { BINARY, CSV_ONLY_FILEDATA }

		/// <summary>
		/// 로드 순서. 모든 로드는 바로 시작되므로 순서는 구분하지 않는다.
		/// </summary>
		public enum ORDER { Auto, DISK_POINTER_LOAD }

		public delegate void OnResultCallback(Result result);

		public sealed class Result
		{
			public readonly Data Value = new Data();

			public sealed class Data
			{
				public bool IsDone { get; internal set; }
				public bool IsSucceed { get { return null != Bytes; } }
				public byte[] Bytes { get; internal set; }
				/// <summary>내려받기가 실패했을 때의 오류 (예: "404 Not Found").</summary>
				public string Error { get; internal set; }
				/// <summary>파일을 읽거나 쓰다 난 예외.</summary>
				public Exception Except { get; internal set; }
			}
		}

		/// <summary>
		/// CDN 의 URL 과, 그 파일을 설치할 경로와 버전의 짝. 설치 경로가 없으면 URL 만 가진다.
		/// </summary>
		public class DownloadPath
		{
			readonly string url;
			readonly string filePath;
			readonly string version;

			public DownloadPath(string url) : this(url, null, null, false) { }

			public DownloadPath(string url, string filePath, string version, bool isVersioned)
			{
				this.url = url;
				this.filePath = filePath;
				this.version = isVersioned ? version : null;
			}

			public string Url() { return url; }
			public string FilePath() { return filePath; }
			public string Version() { return version; }

			public static string GetFileInstalledUri(DownloadPath path)
			{
				return null == path ? null : new Uri(Path.GetFullPath(path.filePath)).AbsoluteUri;
			}
		}

		/// <summary>
		/// 읽을 곳: 네트워크의 URL, 또는 앱에 들어 있는(빌트인) 파일.
		/// </summary>
		public class Location
		{
			public string Url { get; private set; }
			public bool IsBuiltIn { get; private set; }

			public static Location CreateBuiltIn(string url) { return new Location { Url = url, IsBuiltIn = true }; }
			public static Location CreateNet(string url) { return new Location { Url = url }; }
		}

		public static string MakeVersionPath(string path)
		{
			return path + ".ver";
		}

		/// <summary>
		/// 버전 파일의 내용. 없으면 null.
		/// </summary>
		public static string ReadVersion(string versionPath)
		{
			return File.Exists(versionPath) ? File.ReadAllText(versionPath) : null;
		}

		/// <summary>
		/// 파일이 그 버전으로 설치되어 있는가.
		/// </summary>
		public static bool FileExists(string path, string version)
		{
			return File.Exists(path) && version == ReadVersion(MakeVersionPath(path));
		}

		/// <summary>
		/// version 이 null 이면 DownloadPath 의 버전으로 본다.
		/// </summary>
		public static bool DownloadPathExists(DownloadPath path, string version)
		{
			return null != path && FileExists(path.FilePath(), version ?? path.Version());
		}

		/// <summary>
		/// 설치 경로의 파일 이름으로 앱에 들어 있는 파일(StreamingAssets)의 경로를 만든다.
		/// </summary>
		public static string ToBuiltInUrl(this string path)
		{
			return Path.Combine(Application.streamingAssetsPath, Path.GetFileName(path));
		}

		public static Result LoadFrom_File(TYPE type, string path, string query, uint saveFlag, ORDER order, OnResultCallback callback)
		{
			return Load(path, null, null, callback);
		}

		public static Result LoadFrom_Location(TYPE type, Location location, uint saveFlag, ORDER order, OnResultCallback callback)
		{
			return Load(null, null, location, callback);
		}

		/// <summary>
		/// path 에 query 버전이 설치되어 있으면 그 파일을 읽고, 아니면 location 에서 읽어 path 에 query 버전으로 설치한다.
		/// </summary>
		public static Result LoadFrom_File_or_Location(TYPE type, string path, string query, Location location, uint saveFlag, ORDER order, OnResultCallback callback)
		{
			return Load(path, query, location, callback);
		}

		static Result Load(string path, string version, Location location, OnResultCallback callback)
		{
			var result = new Result();
			CoroutineTaskManager.AddTask(OnLoad(result.Value, path, version, location, () => { if (null != callback) callback(result); }));
			return result;
		}

		static IEnumerator OnLoad(Result.Data value, string path, string version, Location location, Action done)
		{
			bool isFile = null != path && (null == location || FileExists(path, version));
			bool isNet = !isFile && !location.IsBuiltIn;
			if (isNet)
			{
				using (var www = new WWW(location.Url))
				{
					while (!www.isDone)
						yield return null;

					if (string.IsNullOrEmpty(www.error))
						value.Bytes = www.bytes;
					else
						value.Error = www.error;
				}
			}

			try
			{
				if (!isNet)
					value.Bytes = File.ReadAllBytes(isFile ? path : location.Url);
				else if (null != value.Bytes && null != path)
					Install(path, version, value.Bytes);
			}
			catch (Exception e)
			{
				value.Bytes = null;
				value.Except = e;
			}

			value.IsDone = true;
			done();
		}

		/// <summary>
		/// 파일을 쓰고 나서 버전을 쓴다. 중간에 실패하면 버전이 맞지 않아 다음에 다시 내려받는다.
		/// </summary>
		static void Install(string path, string version, byte[] bytes)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.Delete(MakeVersionPath(path));
			File.WriteAllBytes(path, bytes);
			if (null != version)
				File.WriteAllText(MakeVersionPath(path), version);
		}
	}

	public static class WWWFile_DownloadPathExternalInterface
	{
		/// <summary>
		/// 앱에 들어 있는(StreamingAssets 의) 파일을 가리키는가.
		/// </summary>
		public static bool IsBuiltIn(WWWFile.DownloadPath path)
		{
			return null != path && null != path.Url() && path.Url().StartsWith(Application.streamingAssetsPath, StringComparison.Ordinal);
		}
	}
}
