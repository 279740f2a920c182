/*
 * Builds and holds, as static state, the headphone store catalogue. Open wraps every
 * HeadphoneStoreData row from Storage in a Data, which registers its product image for download,
 * and stores it in Map under its storage key. UpdateDisplayList sorts those entries by Index and
 * copies the ones whose display term contains the current time into DisplayList. Map and
 * DisplayList are null before Open and after Close, and Find returns null then.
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
    public class HeadphoneStoreControl {
        private const string CLASSNAME = "HeadphoneStoreControl";

        public static bool IsOpened { get; private set; }
        public static Dictionary<short, Data> Map { get; private set; }
        /// <summary>
        /// Entries sorted by Index that were inside their term at the last rebuild; the list does
        /// not change on its own as time moves on.
        /// </summary>
        public static FastArray<Data> DisplayList { get; private set; }

        public static void Open() {
            // Close runs first so that a second Open replaces the earlier Map rather than adding
            // to it.
            Close();
            IsOpened = true;

            Map = new Dictionary<short, Data>(Storage<short, HeadphoneStoreData>.Count);

            var node = Storage<short, HeadphoneStoreData>.First;
            while (node != null) {
                // The next node is read before the current row is wrapped.
                var kv = node.Value; node = node.Next;

                var data = new Data(kv.Value);
                // Dictionary.Add throws if the same key appears twice.
                Map.Add(kv.Key, data);
            }
            UpdateDisplayList();
        }

        public static void Close() {
            if (IsOpened) {
                IsOpened = false;
                Map = null;
                DisplayList = null;
            }
        }

        public static Data Find(short code) {
            Data data;
            // Checking IsOpened first avoids calling TryGetValue on a null Map.
            if (IsOpened && Map.TryGetValue(code, out data)) {
                return data;
            }
            return null;
        }

        /// <summary>
        /// Does nothing while closed. Otherwise it replaces DisplayList with a freshly built list,
        /// so callers holding the old list keep its old contents.
        /// </summary>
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

                // Sorts ascending by Index, e.g. 20, 5, 10 becomes 5, 10, 20. Ties have no fixed
                // order because List.Sort is unstable.
                list.Sort((Data l, Data r) => {
                    return l.Index < r.Index ? -1 : l.Index > r.Index ? 1 : 0;
                });

                var now = TimeControl.CurrentTime;
                DisplayList = new FastArray<Data>(list.Count);
                for (int i = 0; i < list.Count; i++) {
                    try {
                        var data = list[i];
                        if (data.IsDisplayed(now)) {
                            DisplayList.Add(data);
                        }
                    } catch (Exception ex) {
                        // An entry that throws is logged with its position in the sorted list and
                        // skipped, and the remaining entries are still checked.
                        Debug.LogWarning(ex);
                        Debug.LogWarning("IDX:" + i);
                    }
                }
            }
        }

        public class Data {
            private HeadphoneStoreData model;
            private DownloadPath productImagePathKo, productImagePathEn, productImagePathJp;

            public Data(HeadphoneStoreData model) {
                this.model = model;
                // The getter call builds and caches the image path for the current language, and
                // that path is queued for download.
                AssetControl.AddDownloadPath(ProductImagePath);
            }

            public short Code { get { return model.code; } }
            /// <summary>
            /// Built anew from the model on each read, with the two offsets handed to
            /// TypeUtility.ToTerm.
            /// </summary>
            public Term DisplayTerm { get { return TypeUtility.ToTerm(model, 5, -5); } }
            public int Index { get { return model.index; } }
            public int Quantity { get { return model.quantity; } }
            public int BonusQuantity { get { return model.bonusQuantity; } }
            public int Price { get { return model.price; } }
            public string EventCode { get { return model.eventCode; } }
            public string AnalyticsData { get { return model.analyticsData; } }

            public DownloadPath ProductImagePath {
                get {
                    var path = AssetPathControl.ConvertImageURL(model.productImage, LocaleControl.LanguageBuiltInType.ToString());
                    // Korean uses the _ko path and its own cache; any other language uses the _jp
                    // path and cache.
                    if (LocaleControl.LanguageBuiltInType == Language.koKR) {
                        if (productImagePathKo == null)
                            productImagePathKo = AssetPathControl.ToImagePath(path, AssetPathControl.PATH_FOLDER_IMAGE_STORE_HEADPHONE, Code.ToString(), "_ko");
                        return productImagePathKo;
                    } else {
                        if (productImagePathJp == null)
                            productImagePathJp = AssetPathControl.ToImagePath(path, AssetPathControl.PATH_FOLDER_IMAGE_STORE_HEADPHONE, Code.ToString(), "_jp");
                        return productImagePathJp;
                    }
                }
            }

            public bool IsDisplayed(DateTime now) {
                return DisplayTerm.Contains(now);
            }
        }
    }
}
