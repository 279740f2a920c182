/*
 * Builds group Data from the storage file, with each group collecting its artists from
 * ArtistControl.Map, so that map must be loaded before Open. Open then fills DisplayList with the
 * groups sorted by Index and filtered by their display term at the current time. It also starts an
 * asynchronous emblem update whose completion callback sets IsDone. The cancel check given to that
 * update reports canceled once Close clears IsOpened. Open and Close both reset IsDone to false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Ext;
using Ext.Async;
using Ext.Collection.AntiGC;
using Ext.Unity3D;
using Ext.Unity3D.Cdn;
using com.quaretra.project.app.util;
using com.quaretra.project.app.view;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;
using GroupDataFile = com.quaretra.project.client.storage.Storage<short, com.quaretra.project.client.model.asset.GroupData>;

namespace com.quaretra.project.app.control.contents {

	public static class GroupControl {
		const string CLASSNAME = "GroupControl";

		public static bool IsOpened { get; private set; }
		public static bool IsDone { get; private set; }
		public static Dictionary<Int16, Data> Map { get; private set; }
		public static FastArray<Data> DisplayList { get; private set; }

		/// <summary>
		/// Returns true once Close has cleared IsOpened. It is wrapped into the signal passed to
		/// the emblem update.
		/// </summary>
		static CancellableSignal.BooleanFunction IsCanceled = () => !IsOpened;

		static System.Action OnComplete = () => {
			IsDone = true;
		};

		/// <summary>
		/// Sorts ascending by Index. Equal indices compare as equal, and List.Sort is not stable,
		/// so groups sharing an Index may come out in any order.
		/// </summary>
		static Comparison<Data> DisplayComparison = (Data l, Data r) => {
			return l.Index < r.Index ? -1 : l.Index > r.Index ? 1 : 0;
		};
		public static bool IsExistCard = false;

		public static void Open() {
			Close();

			IsOpened = true;
			IsDone = false;
			Map = new Dictionary<Int16, Data>(GroupDataFile.Count);
			var emblemList = new List<EmblemInfo>(Map.Count);

			var node = GroupDataFile.First;
			while (node != null) {
				var kv = node.Value;
				node = node.Next;

				var data = new Data(kv.Value);
				Map.Add(kv.Key, data);

				// Only groups that have an emblem index and a resolvable image path take part in
				// the emblem update.
				if (data.EmblemIndex.HasValue) {
					var downloadPath = data.EmblemImagePath;
					if (downloadPath != null) emblemList.Add(new EmblemInfo(data.EmblemBuiltInResId, data.Code, data.EmblemIndex.Value, downloadPath.Url()));
				}
			}

			UpdateDisplayList();

			// IsDone is cleared again right before the update starts, so it only becomes true
			// through OnComplete.
			IsDone = false;

			EmblemInfo.UpdateNewEmblems(
				new CancellableSignal(IsCanceled),
				WWWFile.ReadVersion(WWWFile.MakeVersionPath(AssetPathControl.PATH_FILE_ASSET_GROUP)),
				emblemList,
				OnComplete
			);
		}

		public static void Close() {
			if (IsOpened) {
				IsOpened = false;
				IsDone = false;

				Map = null;
				DisplayList = null;
			}
		}

		public static Data Find(Int16 code) {
			Data data;
			return IsOpened && Map.TryGetValue(code, out data) ? data : null;
		}

		/// <summary>
		/// Rebuilds DisplayList from all of Map against the current time, so calling it again later
		/// refreshes which groups are inside their display term. It does nothing while the control
		/// is closed.
		/// </summary>
		public static void UpdateDisplayList() {
			if (IsOpened) {
				var displayList = new List<Data>();

				var e = Map.GetEnumerator();
				while (e.MoveNext()) {
					try {
						var data = e.Current.Value;
						displayList.Add(data);
					} catch (Exception ex) {
						Debug.LogWarning(ex);
					}
				}

				displayList.Sort(DisplayComparison);

				var now = TimeControl.CurrentTime;
				DisplayList = new FastArray<Data>(displayList.Count);
				// A group whose term check throws is logged along with its position in the sorted
				// list, and then left out of DisplayList.
				for (var i = 0; i < displayList.Count; ++i) {
					try {
						var data = displayList[i];
						if (data.IsDisplayed(now)) DisplayList.Add(data);
					} catch (Exception ex) {
						Debug.LogWarning(ex);
						Debug.LogWarning("IDX:" + i);
					}
				}
			}
		}

		public class Data {
			GroupData model;

			public Data(GroupData model) {
				this.model = model;

				// Each artist whose GroupCode equals this group's code is placed in the slot
				// chosen by its own Index. Artist indices are therefore expected to lie between 0
				// and MemberCount - 1.
				ArtistList = new FastArray<ArtistControl.Data>(MemberCount, MemberCount);
				Summary = new FastValueArray<PositionType>(MemberCount);
				var artistE = ArtistControl.Map.Values.GetEnumerator();
				while (artistE.MoveNext()) {
					var artistData = artistE.Current;
					if (Code == artistData.GroupCode) {
						ArtistList[artistData.Index] = ArtistControl.Find(artistData.Code);
						if (artistData.Position.HasValue) {
							// Summary keeps each position only once, in the order it is first seen
							// among the matching artists.
							if (!Summary.Contains(artistData.Position.Value)) Summary.Add(artistData.Position.Value);
						}
					}
				}

				// Reading EmblemImagePath here builds and caches the path before it is registered.
				AssetControl.AddDownloadPath(EmblemImagePath);
			}

			public Int16 Code { get { return model.code; } }
			public Term DisplayTerm { get { return TypeUtility.ToTerm(model, (Int32)AlbumTermType.Display, -5); } }
			public Int32 Index { get { return model.index; } }
			public string Name { get { return LocaleControl.GetString(model.localeName); } }
			public string CardBookName { get { return LocaleControl.GetString(model.cardLocaleName); } }

			public Int16 MemberCount { get { return model.memberCount; } }

			public FastArray<ArtistControl.Data> ArtistList { get; private set; }

			public FastValueArray<PositionType> Summary { get; private set; }

			public int SummaryCount { get { return Summary.Count; } }

			public string AnalyticsData { get { return model.analyticsData; } }

			public WWWFile.DownloadPath EmblemImagePath { get { return emblemImagePath ?? (emblemImagePath = AssetPathControl.ToImagePath(model.emblemImage, AssetPathControl.PATH_FOLDER_IMAGE_EMBLEM, Code.ToString())); } }
			WWWFile.DownloadPath emblemImagePath;
			public Int16? EmblemIndex { get { return model.emblemIndex; } }
			public string EmblemBuiltInResId { get { return model.emblemBuiltInResId; } }

			public bool IsDisplayed(DateTime now) { return DisplayTerm.Contains(now); }

			/// <summary>
			/// Looks the code up across all artists, not only this group's. It returns that
			/// artist's Index, or -1 when the code is unknown.
			/// </summary>
			public int GetArtistIndex(Int16 code) {
				var artist = ArtistControl.Find(code);
				return artist != null ? artist.Index : -1;
			}
		}
	}
}
