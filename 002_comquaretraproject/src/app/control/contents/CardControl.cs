/*
 * Builds a view model for every card in storage, keyed by card code. Each card is linked to its
 * group, artist, theme and theme type through the other controls' Find methods. ArtistControl.Find
 * returns null while that control is closed, so it must be opened before Open here for Artist to
 * be set. FindToCardList scans all cards for one group.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using static Ext.Unity3D.Cdn.WWWFile;

using com.quaretra.project.app.util;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;

namespace com.quaretra.project.app.control.contents {

    public static class CardControl {

        private const string CLASSNAME = "CardControl";


        public class Data {
            private CardData model;
            private DownloadPath smallImagePath;
            private DownloadPath largeImagePath;

            public Data(CardData model) {
                this.model = model;

                // A missing group leaves GroupName null and GroupIndex 0, and Group itself is
                // stored as null.
                GroupControl.Data group = GroupControl.Find(GroupCode);
                if (group != null) {
                    GroupName = group.Name;
                    GroupIndex = group.Index;
                }
                Group = group;


                // Artist may end up null. Theme is dereferenced on the next lines, so a null Theme
                // throws out of the constructor and stops Open.
                Artist = ArtistControl.Find(ArtistCode);
                Theme = ThemeControl.Find(ThemeCode);
                ThemeType = ThemeTypeControl.Find(Theme.ThemeTypeCode);


                // Touching the two path properties builds both paths and registers them with
                // AssetControl during Open.
                AssetControl.AddDownloadPath(SmallImagePath);
                AssetControl.AddDownloadPath(LargeImagePath);
            }

            public short Code {
                get { return model.code; }
            }

            public short GroupCode {
                get { return model.group; }
            }

            public string GroupName {
                get; private set;
            }

            public int GroupIndex {
                get; private set;
            }

            public GroupControl.Data Group {
                get; private set;
            }

            public short ArtistCode {
                get { return model.artist; }
            }

            public ArtistControl.Data Artist {
                get; private set;
            }

            public short ThemeCode {
                get { return model.theme; }
            }

            public ThemeControl.Data Theme {
                get; private set;
            }

            public ThemeTypeControl.Data ThemeType {
                get; private set;
            }

            /// <summary>
            /// ToTerm builds a new Term on every read. It is not cached like the image paths.
            /// </summary>
            public Term DisplayTerm {
                get { return model.ToTerm(5, -5); }
            }

            public DownloadPath SmallImagePath {
                get {
                    if (smallImagePath == null) {
                        // Small and large card images share a folder and differ only by the "_s"
                        // or "_l" suffix after the card code.
                        smallImagePath = AssetPathControl.ToImagePath(
                            model.cardImageSmall, AssetPathControl.PATH_FOLDER_IMAGE_CARD,
                            Code.ToString(), "_s"
                        );
                    }
                    return smallImagePath;
                }
            }

            public DownloadPath LargeImagePath {
                get {
                    if (largeImagePath == null) {
                        largeImagePath = AssetPathControl.ToImagePath(
                            model.cardImageLarge, AssetPathControl.PATH_FOLDER_IMAGE_CARD,
                            Code.ToString(), "_l"
                        );
                    }
                    return largeImagePath;
                }
            }
        }


        public static bool IsOpened {
            get; private set;
        }

        public static Dictionary<short, Data> Map {
            get; private set;
        }


        public static void Open() {
            Close();

            IsOpened = true;

            Map = new Dictionary<short, Data>(Storage<short, CardData>.Count);

            // A duplicate key makes Dictionary.Add throw, leaving a partial map with IsOpened
            // already true.
            var node = Storage<short, CardData>.First;
            while (node != null) {
                var pair = node.Value;
                node = node.Next;

                Data data = new Data(pair.Value);
                Map.Add(pair.Key, data);
            }
        }


        public static void Close() {
            if (IsOpened) {
                IsOpened = false;

                Map = null;
            }
        }


        public static Data Find(short code) {
            Data result;

            if (IsOpened && Map.TryGetValue(code, out result)) {
                return result;
            }

            return null;
        }


        /// <summary>
        /// Linear scan over every card, with result order following dictionary enumeration rather
        /// than card code. Returns null when closed but an empty list when no card matches, so
        /// callers must handle both.
        /// </summary>
        public static List<Data> FindToCardList(short groupCode) {
            if (IsOpened) {
                List<Data> result = new List<Data>();

                var enumerator = Map.GetEnumerator();
                while (enumerator.MoveNext()) {
                    try {
                        Data data = enumerator.Current.Value;
                        if (data.GroupCode == groupCode) {
                            result.Add(data);
                        }
                    } catch (Exception e) {
                        // A card that throws while being read is logged and skipped.
                        Debug.LogWarning(e);
                    }
                }

                return result;
            }
            return null;
        }
    }

}
