using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Ext.Unity3D.Cdn
{
	/// <summary>
	/// CDN 파일 로더. 내려받은 파일은 설치 경로에 저장하고, 그 버전(URL 의 쿼리)은 옆의 버전 파일(MakeVersionPath)에 적는다.
	/// 같은 버전이 설치되어 있으면 다시 내려받지 않는다. 로드는 코루틴 태스크로 돌고, 끝나면 콜백을 부른다.
	/// 동시에 도는 로드는 Capacity 개까지이고, 넘는 로드는 줄을 서 있다가 Update 에서 자리가 나는 대로 시작한다.
	/// </summary>
	public static class WWWFile
	{
		/// <summary>
		/// 읽은 결과의 형식. 모두 파일 데이터(Bytes)를 주고, IMAGE 와 TEXTURE 는 그것으로 만든 Texture 도 준다 (이미지가 아니면 실패).
		/// </summary>
		public enum TYPE { BINARY, CSV_ONLY_FILEDATA, IMAGE, TEXTURE }

		/// <summary>
		/// 로드 순서. 로드는 들어온 순서대로 시작되므로 구분하지 않는다.
		/// </summary>
		public enum ORDER { Auto, DISK_POINTER_LOAD, LAST }

		/// <summary>
		/// 로드 결과를 어디에 쓸지 부르는 쪽이 붙이는 표시. 로더는 구분하지 않는다.
		/// </summary>
		public enum SAVE_FLAG : uint { FullPopImage = 1 }

		/// <summary>
		/// 동시에 도는 로드의 수.
		/// </summary>
		public static int Capacity = int.MaxValue;

		/// <summary>
		/// 파일에서 읽거나 설치한 데이터를 메모리에 둘 바이트 수. 넘치면 오래 쓰이지 않은 것부터 버린다. 0 이면 두지 않는다.
		/// </summary>
		public static int MemoryCapacity;

		static readonly Queue<IEnumerator> Waiting = new Queue<IEnumerator>();
		static readonly LinkedList<KeyValuePair<string, byte[]>> Memory = new LinkedList<KeyValuePair<string, byte[]>>();
		static int running;
		static int memorySize;
		static int generation;

		public delegate void OnResultCallback(Result result);

		public sealed class Result
		{
			public readonly Data Value = new Data();

			public sealed class Data
			{
				public bool IsDone { get; internal set; }
				public bool IsSucceed { get { return null != Bytes; } }
				public byte[] Bytes { get; internal set; }
				public Texture2D Texture { get; internal set; }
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

			/// <summary>
			/// 읽을 곳: 앱에 들어 있는 파일이면 그것, 아니면 네트워크.
			/// </summary>
			public Location Locations()
			{
				return WWWFile_DownloadPathExternalInterface.IsBuiltIn(this) ? Location.CreateBuiltIn(url) : Location.CreateNet(url);
			}

			public override string ToString()
			{
				return url;
			}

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
			/// <summary>
			/// 앱에 들어 있는 파일들의 버전.
			/// </summary>
			public static int BuiltInVersion;

			public string Url { get; private set; }
			public bool IsBuiltIn { get; private set; }

			public static Location CreateBuiltIn(string url) { return new Location { Url = url, IsBuiltIn = true }; }

			/// <summary>
			/// isBuiltInVersion 이면 버전 쿼리가 없는 URL 에 앱의 버전(BuiltInVersion)을 쿼리로 붙여, 앱의 버전마다 새로 받는다.
			/// </summary>
			public static Location CreateNet(string url, bool isBuiltInVersion = false)
			{
				return new Location { Url = isBuiltInVersion ? string.Format("{0}?{1}", url, BuiltInVersion) : url };
			}

			/// <summary>
			/// URL 에 버전이 없고 앱에 path 의 파일이 들어 있으면 그것을, 아니면 네트워크의 url 을 읽는다.
			/// </summary>
			public static Location CreateAuto(string path, string url, string version)
			{
				string builtIn = path.ToBuiltInUrl();
				return null == version && File.Exists(builtIn) ? CreateBuiltIn(builtIn) : CreateNet(url);
			}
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
			return Load(type, path, null, null, callback);
		}

		public static Result LoadFrom_Location(TYPE type, Location location, uint saveFlag, ORDER order, OnResultCallback callback)
		{
			return Load(type, null, null, location, callback);
		}

		/// <summary>
		/// path 에 query 버전이 설치되어 있으면 그 파일을 읽고, 아니면 location 에서 읽어 path 에 query 버전으로 설치한다.
		/// </summary>
		public static Result LoadFrom_File_or_Location(TYPE type, string path, string query, Location location, uint saveFlag, ORDER order, OnResultCallback callback)
		{
			return Load(type, path, query, location, callback);
		}

		static Result Load(TYPE type, string path, string version, Location location, OnResultCallback callback)
		{
			var result = new Result();
			var task = OnLoad(type, result.Value, path, version, location, generation, () => { if (null != callback) callback(result); });
			if (running < Capacity)
				Start(task);
			else
				Waiting.Enqueue(task);
			return result;
		}

		static void Start(IEnumerator task)
		{
			++running;
			CoroutineTaskManager.AddTask(Run(task));
		}

		static IEnumerator Run(IEnumerator task)
		{
			try
			{
				while (task.MoveNext())
					yield return task.Current;
			}
			finally
			{
				--running;
			}
		}

		/// <summary>
		/// 줄을 선 로드를 자리가 나는 대로 시작한다. 게임이 매 프레임 부른다.
		/// </summary>
		public static void Update()
		{
			while (0 < Waiting.Count && running < Capacity)
				Start(Waiting.Dequeue());
		}

		/// <summary>
		/// 도는 로드와 줄을 선 로드를 모두 실패("stopped")로 끝낸다.
		/// </summary>
		public static void StopTasks()
		{
			++generation;
			while (0 < Waiting.Count)
			{
				var task = Waiting.Dequeue();
				while (task.MoveNext()) { }
			}
		}

		public static void Terminate()
		{
			StopTasks();
			Memory.Clear();
			memorySize = 0;
		}

		static IEnumerator OnLoad(TYPE type, Result.Data value, string path, string version, Location location, int started, Action done)
		{
			bool isFile = null != path && (null == location || FileExists(path, version));
			bool isNet = !isFile && !location.IsBuiltIn;
			if (started != generation)
			{
				value.Error = "stopped";
			}
			else if (isNet)
			{
				using (var www = new WWW(location.Url))
				{
					while (!www.isDone && started == generation)
						yield return null;

					if (started != generation)
						value.Error = "stopped";
					else if (string.IsNullOrEmpty(www.error))
						value.Bytes = www.bytes;
					else
						value.Error = www.error;
				}
			}

			try
			{
				if (!isNet && null == value.Error)
					value.Bytes = ReadFile(isFile ? path : location.Url);
				else if (null != value.Bytes && null != path)
					Install(path, version, value.Bytes);

				if (null != value.Bytes && (TYPE.IMAGE == type || TYPE.TEXTURE == type))
				{
					var texture = new Texture2D(2, 2);
					if (texture.LoadImage(value.Bytes))
					{
						value.Texture = texture;
					}
					else
					{
						value.Bytes = null;
						value.Error = "not an image";
					}
				}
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
		/// 메모리에 있으면 그것을, 없으면 파일을 읽어 메모리에 둔다.
		/// </summary>
		static byte[] ReadFile(string path)
		{
			for (var node = Memory.First; null != node; node = node.Next)
			{
				if (node.Value.Key == path)
				{
					Memory.Remove(node);
					Memory.AddFirst(node);
					return node.Value.Value;
				}
			}
			var bytes = File.ReadAllBytes(path);
			Remember(path, bytes);
			return bytes;
		}

		static void Remember(string path, byte[] bytes)
		{
			for (var node = Memory.First; null != node; node = node.Next)
			{
				if (node.Value.Key == path)
				{
					memorySize -= node.Value.Value.Length;
					Memory.Remove(node);
					break;
				}
			}
			if (MemoryCapacity < bytes.Length)
				return;

			Memory.AddFirst(new KeyValuePair<string, byte[]>(path, bytes));
			memorySize += bytes.Length;
			while (MemoryCapacity < memorySize)
			{
				memorySize -= Memory.Last.Value.Value.Length;
				Memory.RemoveLast();
			}
		}

		/// <summary>
		/// 파일을 쓰고 나서 버전을 쓴다. 중간에 실패하면 버전이 맞지 않아 다음에 다시 내려받는다.
		/// </summary>
		static void Install(string path, string version, byte[] bytes)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.Delete(MakeVersionPath(path));
			File.WriteAllBytes(path, bytes);
			Remember(path, bytes);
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
