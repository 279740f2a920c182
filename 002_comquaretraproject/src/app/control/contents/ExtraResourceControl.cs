/*
 * Loads extra resource rows from the storage file into Data objects that pick a local file or
 * folder target from their code. As a side effect of construction, Data pushes video URIs into
 * BackgroundVideo or registers icon downloads with AssetControl. Codes 1 to 4 and 1004 get fixed
 * targets, and codes 201 to 999 are handled as icons. Any other code leaves File null, so IsValid
 * is false and DownloadPath returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Ext.Unity3D;
using Ext.Unity3D.Cdn;
using com.quaretra.project.app.view;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;
using ExtraResourceDataFile = com.quaretra.project.client.storage.Storage<short, com.quaretra.project.client.model.asset.ExtraResourceData>;

namespace com.quaretra.project.app.control.contents {

	/// <summary>
	/// 추가 리소스 관련 제어자.
	/// </summary>
	public static class ExtraResourceControl {
		const string CLASSNAME = "ExtraResourceControl";

		public static bool IsOpened { get; private set; }
		public static Dictionary<Int16, Data> Map { get; private set; }

		public static void Open() {
			Close();

			// 데이터 구조를 불러온다.
			IsOpened = true;
			Map = new Dictionary<Int16, Data>(ExtraResourceDataFile.Count);

			var node = ExtraResourceDataFile.First;
			while (node != null) {
				var kv = node.Value;
				node = node.Next;

				var data = new Data(kv.Value);
				Map.Add(kv.Key, data);
			}
		}

		public static void Close() {
			if (IsOpened) {
				IsOpened = false;
				Map = null;
			}
		}

		public static Data Find(Int16 code) {
			Data data;
			return IsOpened && Map.TryGetValue(code, out data) ? data : null;
		}

		public class Data {
			ExtraResourceData model;

			string File;
			WWWFile.DownloadPath downloadPath;

			/// <summary>
			/// Codes 1 to 4 are the background videos, and each also replaces the matching
			/// BackgroundVideo slot 1 to 4. Code 1004 is the auto-sync folder, and 201 to 999 are
			/// icons.
			/// </summary>
			public Data(ExtraResourceData model) {
				// The model must be assigned before the switch, because Code reads from it.
				this.model = model;

				switch (Code) {
					case 1:
						File = AssetPathControl.VIDEO_MAIN;
						// The DownloadPath getter first runs here, after File has been set. It
						// builds and caches a path from Url, File and the query text extracted
						// from Url.
						BackgroundVideo.ReplaceUri(1, WWWFile.DownloadPath.GetFileInstalledUri(DownloadPath));
						break;

					case 2:
						File = AssetPathControl.VIDEO_EASY;
						BackgroundVideo.ReplaceUri(2, WWWFile.DownloadPath.GetFileInstalledUri(DownloadPath));
						break;

					case 3:
						File = AssetPathControl.VIDEO_NORMAL;
						BackgroundVideo.ReplaceUri(3, WWWFile.DownloadPath.GetFileInstalledUri(DownloadPath));
						break;

					case 4:
						File = AssetPathControl.VIDEO_HARD;
						BackgroundVideo.ReplaceUri(4, WWWFile.DownloadPath.GetFileInstalledUri(DownloadPath));
						break;

					// The auto-sync folder only sets File. It does not touch BackgroundVideo and
					// does not register a download.
					case 1004: File = AssetPathControl.PATH_FOLDER_AUTO_SYNC; break;

					default:
						if (IsIcon) {
							File = AssetPathControl.PATH_FOLDER_IMAGE_ICON.ToString();
							// For icons the setter stores the image path directly, so the getter's
							// File-based path is never built for them.
							DownloadPath = AssetPathControl.ToImagePath(this.model.url, AssetPathControl.PATH_FOLDER_IMAGE_ICON, Code.ToString());
							AssetControl.AddDownloadPath(DownloadPath);
						}
						break;
				}
			}

			public Int16 Code { get { return model.code; } }

			public string Url { get { return model.url; } }

			public WWWFile.DownloadPath DownloadPath {
				// The path is built once and cached while File is set. When File is null the
				// getter returns null and caches nothing.
				get { return IsValid ? downloadPath ?? (downloadPath = new WWWFile.DownloadPath(Url, File, Ext.String.UriQuery.ExtractQueryText(Url), true)) : null; }
				set { downloadPath = value; }
			}

			public bool IsValid { get { return File != null; } }

			/// <summary>
			/// For example, codes 201 and 999 are icons, while 1000 and 1004 are not.
			/// </summary>
			public bool IsIcon { get { return 201 <= Code && Code < 1000; } }
		}
	}
}
