/*
 * Builds and holds, as static state, the recommended store catalogue and splits it by display
 * term. Open wraps every RecommendStoreData row from Storage in a Data, which registers both its
 * large and small product images for download, and stores it in Map. UpdateDisplayList sorts the
 * entries by Index and places each one in DisplayList when its term contains the current time, or
 * in HideList otherwise. IsUpdateDisplayList lets a caller ask whether any hidden entry has since
 * entered its term. Version is a number that can only be read or written while the control is
 * open.
 */
using com.quaretra.project.app.util;
using com.quaretra.project.client.model;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;
using Ext.Collection.AntiGC;
using static Ext.Unity3D.Cdn.WWWFile;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.quaretra.project.app.control.contents {
    public class RecommendStoreControl {
        private const string CLASSNAME = "RecommendStoreControl";

        public static bool IsOpened { get; private set; }
        public static Dictionary<short, Data> Map { get; private set; }
        public static FastArray<Data> DisplayList { get; private set; }
        /// <summary>
        /// Sorted entries that were outside their display term at the last rebuild;
        /// IsUpdateDisplayList polls only these.
        /// </summary>
        public static FastArray<Data> HideList { get; private set; }
        /// <summary>
        /// Backing value of Version. Close does not reset it, so a reopened control reports the
        /// value that was last set.
        /// </summary>
        private static int version;

        public static void Open() {
            // Close runs first so a reopen starts from empty lists and a new Map.
            Close();
            IsOpened = true;

            Map = new Dictionary<short, Data>(Storage<short, RecommendStoreData>.Count);

            var node = Storage<short, RecommendStoreData>.First;
            while (node != null) {
                var kv = node.Value; node = node.Next;

                var data = new Data(kv.Value);
                // Dictionary.Add throws if storage yields a key twice.
                Map.Add(kv.Key, data);
            }
            UpdateDisplayList();
        }

        public static void Close() {
            if (IsOpened) {
                IsOpened = false;
                Map = null;
                DisplayList = null;
                // HideList is cleared too, so IsUpdateDisplayList returns false while the control
                // is closed.
                HideList = null;
            }
        }

        public static Data Find(short code) {
            Data data;
            // Short-circuits on IsOpened, so a closed control returns null without touching the
            // null Map.
            if (IsOpened && Map.TryGetValue(code, out data)) {
                return data;
            }
            return null;
        }

        public static void UpdateDisplayList() {
            if (IsOpened) {
                var list = new List<Data>();

                var enumerator = Map.GetEnumerator();
                while (enumerator.MoveNext()) {
                    try {
                        var data = enumerator.Current.Value;
                        list.Add(data);
                    } catch (Exception ex) {
                        Debug.LogWarning(ex);
                    }
                }

                // Sorts ascending by Index, e.g. 7, 2, 4 becomes 2, 4, 7. Entries with equal
                // indexes may come out in either order.
                list.Sort((Data l, Data r) => {
                    return l.Index < r.Index ? -1 : l.Index > r.Index ? 1 : 0;
                });

                var now = TimeControl.CurrentTime;
                DisplayList = new FastArray<Data>(list.Count);
                // Both lists are sized for every entry, since each entry that does not throw lands
                // in exactly one of them.
                HideList = new FastArray<Data>(list.Count);
                for (int i = 0; i < list.Count; i++) {
                    try {
                        var data = list[i];
                        if (data.IsDisplayed(now)) {
                            DisplayList.Add(data);
                        } else {
                            HideList.Add(data);
                        }
                    } catch (Exception ex) {
                        // An entry that throws goes into neither list; its position in the sorted
                        // list is logged.
                        Debug.LogWarning(ex);
                        Debug.LogWarning("IDX:" + i);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one entry in HideList is inside its term at the current time,
        /// e.g. an entry whose term began after the last rebuild. Entries already in DisplayList
        /// whose term has ended are not checked here. It does not rebuild the lists itself.
        /// </summary>
        public static bool IsUpdateDisplayList() {
            if (HideList == null) return false;

            var now = TimeControl.CurrentTime;
            for (int i = 0; i < HideList.Count; i++) {
                var data = HideList[i];
                if (data.IsDisplayed(now)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads -1 while closed, and values written while closed are dropped.
        /// </summary>
        public static int Version {
            get {
                if (IsOpened) return version;
                return -1;
            }
            set {
                if (IsOpened) version = value;
            }
        }

        public class Data {
            private RecommendStoreData model;
            private DownloadPath productImagePathKo, productImagePathEn, productImagePathJp;
            private DownloadPath productSmallImagePathKo, productSmallImagePathEn, productSmallImagePathJp;

            public Data(RecommendStoreData model) {
                this.model = model;
                // Both getters run here, so both image paths are built, cached for the current
                // language and queued.
                AssetControl.AddDownloadPath(ProductImagePath);
                AssetControl.AddDownloadPath(ProductSmallImagePath);
            }

            public short Code { get { return model.code; } }
            /// <summary>
            /// Passes 0 and 0 as the offsets to TypeUtility.ToTerm, and is rebuilt on every read.
            /// </summary>
            public Term DisplayTerm { get { return TypeUtility.ToTerm(model, 0, 0); } }
            public int Index { get { return model.index; } }
            /// <summary>
            /// Passes model.description through LocaleControl.GetString on every read.
            /// </summary>
            public string Description { get { return LocaleControl.GetString(model.description); } }
            /// <summary>
            /// A plain cast, so a raw value with no named ItemCategory member still comes through
            /// unchanged.
            /// </summary>
            public ItemCategory PaymentType { get { return (ItemCategory)model.paymentType; } }
            public short BuyCount { get { return model.buyCount; } }
            public int Price { get { return model.price; } }
            public string AnalyticsData { get { return model.analyticsData; } }

            public DownloadPath ProductImagePath {
                get {
                    var path = AssetPathControl.ConvertImageURL(model.productImage, LocaleControl.LanguageBuiltInType.ToString());
                    // Korean uses the _ko path and its cache; every other language uses the _jp
                    // path.
                    if (LocaleControl.LanguageBuiltInType == Language.koKR) {
                        if (productImagePathKo == null)
                            productImagePathKo = AssetPathControl.ToImagePath(path, AssetPathControl.PATH_FOLDER_IMAGE_STORE_RECOMMNEND, Code.ToString(), "_ko");
                        return productImagePathKo;
                    } else {
                        if (productImagePathJp == null)
                            productImagePathJp = AssetPathControl.ToImagePath(path, AssetPathControl.PATH_FOLDER_IMAGE_STORE_RECOMMNEND, Code.ToString(), "_jp");
                        return productImagePathJp;
                    }
                }
            }

            public DownloadPath ProductSmallImagePath {
                get {
                    var path = AssetPathControl.ConvertImageURL(model.productSmallImage, LocaleControl.LanguageBuiltInType.ToString());
                    if (LocaleControl.LanguageBuiltInType == Language.koKR) {
                        if (productSmallImagePathKo == null)
                            productSmallImagePathKo = AssetPathControl.ToImagePath(path, AssetPathControl.PATH_FOLDER_IMAGE_STORE_RECOMMNEND, Code.ToString(), "_ko_s");
                        return productSmallImagePathKo;
                    } else {
                        if (productSmallImagePathJp == null)
                            productSmallImagePathJp = AssetPathControl.ToImagePath(path, AssetPathControl.PATH_FOLDER_IMAGE_STORE_RECOMMNEND, Code.ToString(), "_jp_s");
                        return productSmallImagePathJp;
                    }
                }
            }

            public bool IsTimeLimit {
                get {
                    // Any end other than DateTime.MaxValue counts as a time limit, so a term whose
                    // end is MaxValue returns false.
                    var time = DisplayTerm.EndAt;
                    if (time != DateTime.MaxValue)
                        return true;
                    return false;
                }
            }

            public bool IsDisplayed(DateTime now) {
                return DisplayTerm.Contains(now);
            }
        }
    }
}
