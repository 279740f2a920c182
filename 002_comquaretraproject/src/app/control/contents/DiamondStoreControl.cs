/*
 * Builds and holds, as static state, the diamond store catalogue for the current device. Open
 * reads every DiamondStoreData row from Storage and keeps the ones whose targetDevice matches
 * VersionControl.TargetDevice. It wraps each kept row in a Data, which registers its product image
 * for download and looks up its linked cash purchase events. UpdateDisplayList then sorts Map's
 * entries by Index and copies the ones whose display term contains the current time into
 * DisplayList. Map and DisplayList are null before Open and after Close, and Find returns null in
 * both cases.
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
    public class DiamondStoreControl {
        private const string CLASSNAME = "DiamondStoreControl";

        public static bool IsOpened { get; private set; }
        /// <summary>
        /// Keyed by each row's storage key; holds every product for this device, including ones
        /// outside their display term.
        /// </summary>
        public static Dictionary<short, Data> Map { get; private set; }
        /// <summary>
        /// Products in ascending Index order that were inside their display term when
        /// UpdateDisplayList last ran; the list is not refreshed as time passes.
        /// </summary>
        public static FastArray<Data> DisplayList { get; private set; }

        public static void Open() {
            // Close runs first so that reopening discards the previous Map and DisplayList and
            // rebuilds them from current storage.
            Close();
            IsOpened = true;

            Map = new Dictionary<short, Data>(Storage<short, DiamondStoreData>.Count);

            var node = Storage<short, DiamondStoreData>.First;
            while (node != null) {
                // The next node is taken before the body runs, so the continue below still moves
                // the walk forward.
                var kv = node.Value; node = node.Next;

                // Rows for another device are skipped here, so Find and DisplayList never see
                // them.
                if (kv.Value.targetDevice != VersionControl.TargetDevice)
                    continue;

                var data = new Data(kv.Value);
                // Dictionary.Add throws if storage yields the same key twice.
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
            // IsOpened is checked first, so a closed control, whose Map is null, returns null
            // instead of throwing.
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

                // Sorts ascending by Index, e.g. indexes 3, 1, 2 become 1, 2, 3. List.Sort is
                // unstable, so entries with equal indexes keep no fixed order.
                list.Sort((Data l, Data r) => {
                    return l.Index < r.Index ? -1 : l.Index > r.Index ? 1 : 0;
                });

                // One time value is read for the whole pass, so every item is tested against the
                // same instant.
                var now = TimeControl.CurrentTime;
                DisplayList = new FastArray<Data>(list.Count);
                for (int i = 0; i < list.Count; i++) {
                    try {
                        var data = list[i];
                        if (data.IsDisplayed(now)) {
                            DisplayList.Add(data);
                        }
                    } catch (Exception ex) {
                        // An item that throws is logged with its position in the sorted list and
                        // left out, and the rest are still added.
                        Debug.LogWarning(ex);
                        Debug.LogWarning("IDX:" + i);
                    }
                }
            }
        }

        public class Data {
            private DiamondStoreData model;
            private DownloadPath productImagePathKo, productImagePathEn, productImagePathJp;

            public Data(DiamondStoreData model) {
                this.model = model;
                // Events is looked up once, by this product's Code, when the wrapper is built.
                Events = CashPurchaseEventDataControl.GetDataWithDiamondCode(Code);
                // Reading ProductImagePath here builds and caches the path for the current
                // language before it is queued with AssetControl.
                AssetControl.AddDownloadPath(ProductImagePath);
            }

            public short Code { get { return model.code; } }
            public string Sku { get { return model.sku; } }
            /// <summary>
            /// Rebuilt from the model on every read; the two offsets are passed straight to
            /// TypeUtility.ToTerm.
            /// </summary>
            public Term DisplayTerm { get { return TypeUtility.ToTerm(model, 5, -5); } }
            public int Index { get { return model.index; } }
            public int Quantity { get { return model.quantity; } }
            public int BonusQuantity { get { return model.bonusQuantity; } }
            public Channel TargetDevice { get { return model.targetDevice; } }
            public double Price { get { return model.price; } }
            public string CurrencyCode { get { return model.currencyCode; } }
            public string AnalyticsData { get { return model.analyticsData; } }

            public DownloadPath ProductImagePath {
                get {
                    // The converted URL is computed on every read, but it is only used when the
                    // cache for the language is still empty.
                    var path = AssetPathControl.ConvertImageURL(model.productImage, LocaleControl.LanguageBuiltInType.ToString());
                    // Korean gets a path with the _ko suffix; every other language shares the _jp
                    // path and its cache.
                    if (LocaleControl.LanguageBuiltInType == Language.koKR) {
                        if (productImagePathKo == null)
                            productImagePathKo = AssetPathControl.ToImagePath(path, AssetPathControl.PATH_FOLDER_IMAGE_STORE_DIAMOND, Code.ToString(), "_ko");
                        return productImagePathKo;
                    } else {
                        if (productImagePathJp == null)
                            productImagePathJp = AssetPathControl.ToImagePath(path, AssetPathControl.PATH_FOLDER_IMAGE_STORE_DIAMOND, Code.ToString(), "_jp");
                        return productImagePathJp;
                    }
                }
            }

            public CashPurchaseEventDataControl.Data[] Events { get; private set; }
            public int DisplayIndex { get; set; }

            /// <summary>
            /// Counts the linked events that are valid at the given time and returns true if there
            /// is at least one; with no events it returns false.
            /// </summary>
            public bool IsEvent(DateTime time) {
                var eventCoupons = 0;
                for (int i = 0; i < Events.Length; i++) {
                    var eventData = Events[i];
                    if (eventData.IsValid(time)) {
                        eventCoupons++;
                    }
                }
                return 0 < eventCoupons;
            }

            /// <summary>
            /// Adds one to PaymentCount on each linked event whose Code appears in eventDataCodes;
            /// a code listed twice adds two.
            /// </summary>
            public void OnPurchase(short[] eventDataCodes) {
                for (int i = 0; i < Events.Length; i++) {
                    var eventData = Events[i];
                    for (int j = 0; j < eventDataCodes.Length; j++) {
                        if (eventData.Code == eventDataCodes[j]) {
                            eventData.PaymentCount++;
                        }
                    }
                }
            }

            public bool IsDisplayed(DateTime now) {
                return DisplayTerm.Contains(now);
            }
        }
    }
}
