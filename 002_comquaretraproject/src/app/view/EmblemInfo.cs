/*
 * Keeps the emblem list as a static OrderList, sorted by index and built from a four-column CSV
 * (id, code, index, image URL) that starts with three header lines. BuildEmblemsRuntime reads the
 * installed CSV, or the built-in copy when none is installed. It rewrites each URL for the current
 * server type, drops invalid rows, sorts, then steps LoadingIndicator.OnLoadEmblems, and sets
 * IsLoaded at the very end. UpdateNewEmblems writes a given list to the installed CSV and a
 * version file, reusing the header lines the build captured, then replaces OrderList the same way.
 * Both run as coroutines through CoroutineTaskManager and stop quietly when the signal is
 * canceled.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Ext;
using Ext.Unity3D;
using Ext.String;
using Ext.Unity3D.Cdn;
using Ext.Async;
using com.quaretra.project.app.control;
using ReadWriteCsv;
using CsvFileReader = ReadWriteCsv.CsvFileReader;
using CsvFileWriter = ReadWriteCsv.CsvFileWriter;
using CsvRow = ReadWriteCsv.CsvRow;
using LinkedList = System.Collections.Generic.LinkedList<com.quaretra.project.app.view.EmblemInfo>;
using StreamReader = System.IO.StreamReader;
using StreamWriter = System.IO.StreamWriter;
using FileInfo = System.IO.FileInfo;
using Path = System.IO.Path;
using File = System.IO.File;
using Directory = System.IO.Directory;
using Encoding = System.Text.Encoding;

namespace com.quaretra.project.app.view
{
	public class EmblemInfo
	{
		/// <summary>
		/// The image file name is appended to this directly with no separator added, so the value
		/// needs its own trailing separator.
		/// </summary>
		public static string PATH_INSTALL_FOLDER { get; set; }
		public static string PATH_INSTALL_CSV { get; set; }
		/// <summary>
		/// Filled only by the build coroutine from the CSV's first three lines, and written back
		/// unchanged by the update coroutine.
		/// </summary>
		private static string[] CsvHeader = new string[3];

		public static System.Collections.Generic.List<EmblemInfo> OrderList;
		
		private string id{ get; set; }
		
		public short code{ get; set; }

		public int index{ get; set; }

		public string emblemImageUrl { get; set; }

		public string imagePath { get; private set; }

		public string imageVersionPath { get; private set; }

		/// <summary>
		/// The build replaces this fragment in each URL with the base for the current server type.
		/// For example, under Qa "PonosData/a.png" becomes the Qa base followed by "a.png".
		/// </summary>
		private const string Url_Replace_Key_Word = "PonosData/";
		private const string Resource_Path_Dev = "http://dev.resource.example/resource/";
		private const string Resource_Path_Qa = "http://qa.resource.example/resource/";
		private const string Resource_Path_Deploy = "http://deploy.resource.example/resource/";

		public WWWFile.DownloadPath DownloadPath {
			get {
				// Built on first access from the URL and imagePath as they are at that moment,
				// then cached. Later changes to emblemImageUrl don't reach it.
				if( DownloadPath_ == null ) {
					DownloadPath_ = new WWWFile.DownloadPath( 
						emblemImageUrl, 
						imagePath,
						UriQuery.ExtractQueryText(emblemImageUrl), 
						true
					);
				}

				return DownloadPath_;
			}
		}
		private WWWFile.DownloadPath DownloadPath_ = null;

		/// <summary>
		/// A value of -1 in code or index marks an entry as invalid. The build keeps only entries
		/// that pass this check.
		/// </summary>
		public bool isValid{ get {
				return 
					!string.IsNullOrEmpty( id ) &&
					code != -1 &&
					index != -1 &&
					!string.IsNullOrEmpty( emblemImageUrl )
				;
			} 
		}


		public EmblemInfo(string id, short code, short index, string emblemImageUrl)
		{
			this.id = id;
			this.code = code;
			this.index = index;
			this.emblemImageUrl = emblemImageUrl;

			// Invalid entries keep imagePath and imageVersionPath null. For code 12, imagePath is
			// the install folder followed by "12.i.bytes".
			if( isValid == true ) {
				this.imagePath = new System.Text.StringBuilder().Append(PATH_INSTALL_FOLDER).Append(this.code).Append(".i.bytes").ToString();
				this.imageVersionPath = WWWFile.MakeVersionPath( this.imagePath );
			}
		}
		
		public static bool IsLoaded{ get; set; }
		
		/// <summary>
		/// 설치 파일 또는 빌트인 파일을 로드해서 사용할 수있게 한다
		/// </summary>
		public static void BuildEmblemsRuntime(CancellableSignal signal) {
			// Reset first so it reads false for the whole run. It stays false if the run is
			// canceled.
			IsLoaded = false;
			CoroutineTaskManager.AddTask( OnBuildEmblemsRuntime(signal) );
		}

		private static IEnumerator OnBuildEmblemsRuntime(CancellableSignal signal) {
			string csvPath = PATH_INSTALL_CSV;
			// 설치폴더 확인
			try {
				// A failure to create the folder is only logged, and the load still goes on.
				string dirName = Path.GetDirectoryName( csvPath );
				if( Directory.Exists( dirName ) == false ) {
					Directory.CreateDirectory( dirName );
				}
			} catch( Exception e ) {
				UnityEngine.Debug.LogWarning( e );							
			}

			byte[] csvBytes = null;

			// 설치파일 또는 빌트인 파일을 사용한다
			var callback = new WWWFile.OnResultCallback( (WWWFile.Result ret) => {
				if( ret.Value.IsSucceed == true ) {
					csvBytes = ret.Value.Bytes;
				} else {
					UnityEngine.Debug.LogWarning("BUILTIN_EMBLEM_LOAD_FAILED:" + ret.Value.Error + ", EXCEPT:" + ret.Value.Except );
				}
			});

			WWWFile.Result wait = null;

			// An installed CSV takes precedence. Otherwise the same path is converted with
			// ToBuiltInUrl and loaded from there.
			if( File.Exists( csvPath ) == true ) {
				wait = WWWFile.LoadFrom_File( 
					WWWFile.TYPE.CSV_ONLY_FILEDATA, 
					csvPath,
					null,
					0,
					WWWFile.ORDER.DISK_POINTER_LOAD,
					callback 
				);
			} else {
				wait = WWWFile.LoadFrom_Location( 
					WWWFile.TYPE.CSV_ONLY_FILEDATA, 
					WWWFile.Location.CreateBuiltIn( csvPath.ToBuiltInUrl() ),
					0,
					WWWFile.ORDER.DISK_POINTER_LOAD,
					callback 
				);
			}

			// 생성완료대기
			while( wait.Value.IsDone == false ) {
				// Waits one frame at a time for the load and checks for cancellation after each
				// frame. csvBytes is set only if the load succeeded.
				yield return 0;

				if( CancellableSignal.IsCanceled( signal ) == true ) {
					yield break;
				} // if
			} // while

			yield return 0;

			if( CancellableSignal.IsCanceled( signal ) == true ) {
				yield break;
			}

			var emblemInfos = new System.Collections.Generic.LinkedList<EmblemInfo>();
			using ( var reader = new CsvFileReader( csvBytes.ToStream() ) ) {
				// The three header lines are kept for UpdateNewEmblems and are never parsed as
				// rows.
				CsvHeader[ 0 ] = reader.ReadLine();
				CsvHeader[ 1 ] = reader.ReadLine();
				CsvHeader[ 2 ] = reader.ReadLine();

				var row = new CsvRow();

				while ( reader.ReadRow( row ) == true) {
					var col = 0;

					string id = row[col++];
					// short.Parse throws on text that isn't a whole number or lies outside -32768
					// to 32767, such as 40000.
					short code = short.Parse( row[col++] );
					short index = short.Parse( row[ col++ ] );
					string emblemImageUrl = row[ col++ ];
					// URL 중계서버에 맞게 수정
					switch( VersionControl.ServerType ) {
					// Unknown server types use the dev base, the same as Dev.
					default:
						emblemImageUrl = emblemImageUrl.Replace( Url_Replace_Key_Word, Resource_Path_Dev );
						break;
					case com.quaretra.project.app.control.VersionControl.SERVER_TYPE.Dev:
						emblemImageUrl = emblemImageUrl.Replace( Url_Replace_Key_Word, Resource_Path_Dev );
						break;
					case com.quaretra.project.app.control.VersionControl.SERVER_TYPE.Qa:
						emblemImageUrl = emblemImageUrl.Replace( Url_Replace_Key_Word, Resource_Path_Qa );
						break;
					case com.quaretra.project.app.control.VersionControl.SERVER_TYPE.Deploy:
						emblemImageUrl = emblemImageUrl.Replace( Url_Replace_Key_Word, Resource_Path_Deploy );
						break;
					}

					EmblemInfo ei = new EmblemInfo( id, code, index, emblemImageUrl );

					// Invalid rows are dropped without a log entry.
					if( ei.isValid == true ) {
						emblemInfos.AddLast( ei );
					}
				}
			}

			yield return 0;

			if (CancellableSignal.IsCanceled( signal ) == true) {
				yield break;
			}

			// The list object is created on the first build, then cleared and refilled on later
			// builds, so a held reference sees the new contents.
			if( OrderList == null ) {
				OrderList = new System.Collections.Generic.List<EmblemInfo>( emblemInfos.Count );
			}

			OrderList.Clear();

			// 리스트로 변환
			foreach( var ei in emblemInfos ) {
				OrderList.Add( ei );
			} // foreach

			// List.Sort is not stable, so entries with the same index may end up in any order.
			OrderList.Sort( (EmblemInfo l, EmblemInfo r ) => {
				// 인덱스 순서
				return l.index < r.index ? -1 : l.index > r.index ? 1 : 0;
			});

			yield return 0;

			if (CancellableSignal.IsCanceled( signal ) == true) {
				yield break;
			}

			// The emblem loader is stepped by hand and each yielded value is passed on, so
			// cancellation can be checked between its steps.
			var wait0 = LoadingIndicator.OnLoadEmblems( signal, OrderList ); 

			while ( wait0.MoveNext() == true ) {
				yield return wait0.Current;

				if (CancellableSignal.IsCanceled( signal ) == true) {
					yield break;
				}
			}

			if (CancellableSignal.IsCanceled( signal ) == true) {
				yield break;
			}

			IsLoaded = true;
		}

		/// <summary>
		/// 최신 데이터 설치
		/// </summary>
		public static void UpdateNewEmblems(CancellableSignal signal, string csvVer, List<EmblemInfo> newEmblems, Action callback ) {
			CoroutineTaskManager.AddTask( OnUpdateNewEmblems( signal, csvVer, newEmblems, callback ) );
		}

		private static IEnumerator OnUpdateNewEmblems(CancellableSignal signal, string csvVer, List<EmblemInfo> newEmblems, Action callback )
		{
			// Files are written only when WWWFile.FileExists reports no installed CSV for csvVer.
			// Otherwise the update goes straight to rebuilding OrderList.
			string csvPath = PATH_INSTALL_CSV;
			// 설치되어 있지 않다면
			if( WWWFile.FileExists( csvPath, csvVer ) == false ) {
				// 설치폴더 확인
				try {
					string dirName = Path.GetDirectoryName( csvPath );
					if( Directory.Exists( dirName ) == false ) {
						Directory.CreateDirectory( dirName );
					}
				} catch( Exception e ) {
					UnityEngine.Debug.LogWarning( e );							
					// Unlike in the build, a folder failure here ends the update, and callback is
					// not called.
					yield break;
				}

				try {
					// 설치폴더에 복사
					// 있다면 삭제했다가 다시 넣자~
					if( File.Exists( csvPath ) == true ) {
						// Any old CSV is deleted and the whole file rewritten: the saved header
						// lines, then one row per emblem in the order given.
						File.Delete( csvPath );
					}

					using ( var writer = new CsvFileWriter(csvPath) )
					{
						writer.WriteLine( CsvHeader[ 0 ] );
						writer.WriteLine( CsvHeader[ 1 ] );
						writer.WriteLine( CsvHeader[ 2 ] );

						for (int i = 0; i < newEmblems.Count; ++i ) {
							EmblemInfo ei = newEmblems[ i ];

							var row = new CsvRow();
							row.Add( ei.id );
							row.Add( ei.code.ToString() );
							row.Add( ei.index.ToString() );
							row.Add( ei.emblemImageUrl );

							writer.WriteRow(row);
						}

						writer.Flush();
					}
				} catch( Exception e ) {
					UnityEngine.Debug.LogWarning( e );							
					yield break;
				}

				yield return 0;

				if (CancellableSignal.IsCanceled( signal ) == true) {
					yield break;
				}

				// 버전데이터 설치
				try {
					// The version file is written after the CSV. A failure here is only logged,
					// and the update goes on.
					File.WriteAllText(WWWFile.MakeVersionPath(csvPath), csvVer);
				} catch( Exception e ) {
					UnityEngine.Debug.LogWarning( e );							
				}
			} // if

			yield return 0;

			if (CancellableSignal.IsCanceled( signal ) == true) {
				yield break;
			}

			// A copy of newEmblems, so sorting leaves the caller's list untouched. Entries are not
			// checked with isValid here.
			OrderList = new System.Collections.Generic.List<EmblemInfo>( newEmblems ); 

			OrderList.Sort( (EmblemInfo l, EmblemInfo r ) => {
				// 인덱스 순서
				return l.index < r.index ? -1 : l.index > r.index ? 1 : 0;
			});

			yield return 0;

			if (CancellableSignal.IsCanceled( signal ) == true) {
				yield break;
			}

			var wait0 = LoadingIndicator.OnLoadEmblems(signal, OrderList); 

			while ( wait0.MoveNext() == true ) {
				yield return wait0.Current;

				if (CancellableSignal.IsCanceled( signal ) == true) {
					yield break;
				}
			}

			if (CancellableSignal.IsCanceled( signal ) == true) {
				yield break;
			}

			// Reached only when no step ended the coroutine early. Every early exit above skips
			// callback.
			if( callback != null ) {
				callback();
			}
		}

	}
}
