/*
 * Loads consecutive-attendance reward rows into a map keyed by code and derives a display list of
 * the current month's rows, sorted by consecutive count. Open builds the map and then the list.
 * UpdateDisplayList can be called again later to refilter against TimeControl.CurrentTime, for
 * example after the month changes. LastConsecutive reads the end of that sorted list.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Ext.Collection.AntiGC;

using com.quaretra.project.app.control.contents.model;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;

namespace com.quaretra.project.app.control.contents {

    public class AttendanceConsecutiveControl {

        private const string CLASSNAME = "AttendanceConsecutiveControl";


        public class Data {
            private AttendanceConsecutiveData model;

            public Data(AttendanceConsecutiveData model) {
                this.model = model;

                // The reward is kept only when PackageItem reports it valid. Otherwise Item stays
                // null, and callers must check for that.
                var item = new PackageItem(model.iconType, model.icon, model.quantity);
                if (item.IsValid) {
                    Item = item;
                }
            }

            public short Code {
                get { return model.code; }
            }

            public short Months {
                get { return model.months; }
            }

            public short Consecutive {
                get { return model.consecutive; }
            }

            public PackageItem Item {
                get; private set;
            }
        }


        public static bool IsOpened {
            get; private set;
        }

        public static Dictionary<short, Data> Map {
            get; private set;
        }

        public static FastArray<Data> DisplayList {
            get; private set;
        }


        public static void Open() {
            Close();

            IsOpened = true;

            Map = new Dictionary<short, Data>(Storage<short, AttendanceConsecutiveData>.Count);

            var node = Storage<short, AttendanceConsecutiveData>.First;
            while (node != null) {
                var pair = node.Value;
                node = node.Next;

                Data data = new Data(pair.Value);
                Map.Add(pair.Key, data);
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
            Data result;

            if (IsOpened && Map.TryGetValue(code, out result)) {
                return result;
            }

            return null;
        }


        public static void UpdateDisplayList() {
            if (IsOpened) {
                List<Data> list = new List<Data>();

                var enumerator = Map.GetEnumerator();
                while (enumerator.MoveNext()) {
                    try {
                        Data data = enumerator.Current.Value;
                        // Months is compared with DateTime.Month, which runs 1 to 12. An entry
                        // that throws while being read is logged and skipped rather than stopping
                        // the rebuild.
                        if (data.Months == TimeControl.CurrentTime.Month) {
                            list.Add(data);
                        }
                    } catch (Exception e) {
                        Debug.LogWarning(e);
                    }
                }

                // Sorts ascending by Consecutive, so rows 7, 3 and 14 become 3, 7, 14. List.Sort
                // is not stable, so rows with equal counts may come out in any order.
                list.Sort(delegate(Data l, Data r) {
                    return l.Consecutive < r.Consecutive ? -1 : l.Consecutive > r.Consecutive ? 1 : 0;
                });

                // A new array replaces the old one, so references held to the previous DisplayList
                // do not see the update.
                DisplayList = new FastArray<Data>(list.Count);
                for (int i=0; i<list.Count; i++) {
                    try {
                        DisplayList.Add(list[i]);
                    } catch(Exception e) {
                        Debug.LogWarning(e);
                        Debug.LogWarning("IDX:" + i);
                    }
                }
            }
        }


        /// <summary>
        /// Because the list is sorted ascending, the last element holds the month's largest count
        /// (14 in the example above). Returns 0 when the control is closed or no row matches the
        /// month.
        /// </summary>
        public static int LastConsecutive {
            get {
                if (IsOpened) {
                    var length = DisplayList.Count;
                    if (length > 0) {
                        return DisplayList[length-1].Consecutive;
                    }
                    return 0;
                }
                return 0;
            }
        }
    }

}
