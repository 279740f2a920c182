/*
 * Exposes the current month's daily attendance rewards, keyed by day of month. Each entry has up
 * to five reward items and a header icon chosen for display. Open allocates the map and fills it
 * through Update, which clears it and refills it from storage using TimeControl.CurrentTime.
 * Update must therefore run only after Open, and can be re-run when the month changes. Find takes
 * a day number, not a storage code.
 */
using System;
using System.Collections.Generic;

using Ext.Collection.AntiGC;

using com.quaretra.project.app.control.contents.model;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;

namespace com.quaretra.project.app.control.contents {

    public class AttendanceControl {

        private const string CLASSNAME = "AttendanceControl";


        public class Data {
            private AttendanceData model;

            public Data(AttendanceData model) {
                this.model = model;

                Item = new List<PackageItem>();
                // Each of the five slots is added only if its PackageItem is valid, so Item may
                // hold fewer than five entries and its indices need not match slot numbers.
                AddItem(this.model.iconType1, this.model.icon1, this.model.quantity1);
                AddItem(this.model.iconType2, this.model.icon2, this.model.quantity2);
                AddItem(this.model.iconType3, this.model.icon3, this.model.quantity3);
                AddItem(this.model.iconType4, this.model.icon4, this.model.quantity4);
                AddItem(this.model.iconType5, this.model.icon5, this.model.quantity5);

                // The header comes from the explicit header type when one is set, otherwise from
                // the first reward item. HeaderQuantity stays 0 in the gift-box and birthday
                // cases.
                HeaderQuantity = 0;
                if (model.headerIconType.HasValue) {
                    HeaderIconType = (IconType)model.headerIconType.Value;
                    switch (HeaderIconType) {
                        case IconType.GIFT_BOX:  HeaderIcon = GiftBoxCode; break;
                        // With no birthday value, HeaderIcon keeps its default of 0.
                        case IconType.BIRTH_DAY: if (Birthday.HasValue) HeaderIcon = Birthday.Value; break;
                        // Item[0] requires at least one valid reward. An empty Item list throws
                        // ArgumentOutOfRangeException here.
                        default: SetHeader(Item[0]); break;
                    }

                    // The extra-resource lookup runs for every header type. An icon found here
                    // replaces the path SetHeader took from the first item.
                    ExtraResourceControl.Data extra = ExtraResourceControl.Find(HeaderIcon);
                    if (extra != null && extra.IsIcon) {
                        HeaderIconPath = extra.DownloadPath;
                    }
                } else {
                    // Also relies on Item holding at least one valid reward.
                    SetHeader(Item[0]);
                }
            }

            public short Code {
                get { return model.code; }
            }

            public short Months {
                get { return model.months; }
            }

            public short Days {
                get { return model.days; }
            }

            public short? Birthday {
                get { return model.birthday; }
            }

            public IconType HeaderIconType {
                get; private set;
            }

            public short HeaderIcon {
                get; private set;
            }

            public int HeaderQuantity {
                get; private set;
            }

            public Ext.Unity3D.Cdn.WWWFile.DownloadPath HeaderIconPath {
                get; private set;
            }

            public List<PackageItem> Item {
                get; private set;
            }

            private void AddItem(short? iconType, short? icon, int? quantity) {
                PackageItem item = new PackageItem(iconType, icon, quantity);
                if (item.IsValid) {
                    Item.Add(item);
                }
            }

            /// <summary>
            /// A null item leaves all header properties at their defaults.
            /// </summary>
            private void SetHeader(PackageItem item) {
                if (item != null) {
                    HeaderIconType = (IconType)item.IconType;
                    HeaderIcon = (short)item.Icon;
                    HeaderQuantity = (int)item.Quantity;
                    HeaderIconPath = item.IconPath;
                }
            }
        }


        /// <summary>
        /// Header icon code used for GIFT_BOX rows. It is a public mutable static that is read each
        /// time a Data is built.
        /// </summary>
        public static short GiftBoxCode = 215;

        public static bool IsOpened {
            get; private set;
        }

        public static Dictionary<short, Data> Map {
            get; private set;
        }


        public static void Open() {
            Close();

            IsOpened = true;

            Map = new Dictionary<short, Data>(Storage<short, AttendanceData>.Count);

            Update();
        }


        public static void Close() {
            if (IsOpened) {
                IsOpened = false;

                Map = null;
            }
        }


        public static Data Find(short day) {
            Data result;

            if (IsOpened && Map.TryGetValue(day, out result)) {
                return result;
            }

            return null;
        }


        public static void Update() {
            DateTime dateTime = TimeControl.CurrentTime;

            // Clear assumes Open has already created Map. Calling Update first throws, because Map
            // is still null.
            Map.Clear();

            var node = Storage<short, AttendanceData>.First;
            while (node != null) {
                var pair = node.Value;
                node = node.Next;

                // Only current-month rows are kept, keyed by days. Two rows with the same month
                // and day make Dictionary.Add throw.
                if (pair.Value.months == dateTime.Month) {
                    Data data = new Data(pair.Value);
                    Map.Add(pair.Value.days, data);
                }
            }
        }
    }

}
