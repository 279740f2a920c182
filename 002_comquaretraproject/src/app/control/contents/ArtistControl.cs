/*
 * Builds and caches a view model for every artist row in storage, keyed by artist code, with
 * localized text and lazily built image download paths. Open rebuilds the whole map from the
 * storage linked list, Close drops it, and Find answers lookups only while the map is open. Each
 * Data constructor registers all four of its image paths with AssetControl as it runs, so opening
 * this control registers paths for every artist at once.
 */
using System.Collections.Generic;

using UnityEngine;

using static Ext.Unity3D.Cdn.WWWFile;

using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;

namespace com.quaretra.project.app.control.contents {

    public class ArtistControl {

        private const string CLASSNAME = "ArtistControl";


        /// <summary>
        /// Wraps one ArtistData row. Most properties read the row on each access, and localized
        /// strings are looked up again every time rather than cached.
        /// </summary>
        public class Data {
            private ArtistData model;
            private DownloadPath artistNameImagePath;
            private DownloadPath profileImagePath;
            private DownloadPath smallEmptyImagePath;
            private DownloadPath largeEmptyImagePath;

            public Data(ArtistData model) {
                this.model = model;

                // The group name is resolved once, here, from the raw GroupData table. If no group
                // matches, GroupName stays null for the object's lifetime.
                GroupData group = Storage<short, GroupData>.Find(GroupCode);
                if (group != null) {
                    GroupName = LocaleControl.GetString(group.localeName);
                }

                // Reading each path property forces its lazy construction, so all four paths exist
                // and are registered before the constructor returns.
                AssetControl.AddDownloadPath(ArtistNameImagePath);
                AssetControl.AddDownloadPath(ProfileImagePath);
                AssetControl.AddDownloadPath(SmallEmptyImagePath);
                AssetControl.AddDownloadPath(LargeEmptyImagePath);
            }

            public short Code {
                get { return model.code; }
            }

            public int Index {
                get { return model.index; }
            }

            public string Name {
                get { return LocaleControl.GetString(model.localeName); }
            }

            public short GroupCode {
                get { return (short)model.group; }
            }

            public string GroupName {
                get; private set;
            }

            public PositionType? Position {
                get { return model.position; }
            }

            public string Birthday {
                get { return LocaleControl.GetString(model.birthday); }
            }

            public string Debut {
                get { return LocaleControl.GetString(model.debut); }
            }

            public string DebutAlbum {
                get { return LocaleControl.GetString(model.debutAlbum); }
            }

            public bool IsProfileImage {
                get { return model.isProfileImage; }
            }

            public string AnalyticsData {
                get { return model.analyticsData; }
            }

            public DownloadPath ArtistNameImagePath {
                get {
                    // Cached after the first non-null result. The file is named by the artist code
                    // with no suffix, unlike the empty images.
                    if (artistNameImagePath == null) {
                        artistNameImagePath = AssetPathControl.ToImagePath(
                            model.nameImage, AssetPathControl.PATH_FOLDER_IMAGE_ARTIST_NAME,
                            Code.ToString(), null
                        );
                    }
                    return artistNameImagePath;
                }
            }

            public DownloadPath ProfileImagePath {
                get {
                    if (profileImagePath == null) {
                        profileImagePath = AssetPathControl.ToImagePath(
                            model.profileImage, AssetPathControl.PATH_FOLDER_IMAGE_ARTIST_PROFILE,
                            Code.ToString(), null
                        );
                    }
                    return profileImagePath;
                }
            }

            /// <summary>
            /// The small and large empty images share one folder and differ only by the "_s" or
            /// "_l" suffix after the code.
            /// </summary>
            public DownloadPath SmallEmptyImagePath {
                get {
                    if (smallEmptyImagePath == null) {
                        smallEmptyImagePath = AssetPathControl.ToImagePath(
                            model.emptyImageSmall, AssetPathControl.PATH_FOLDER_IMAGE_ARTIST_EMPTY,
                            Code.ToString(), "_s"
                        );
                    }
                    return smallEmptyImagePath;
                }
            }

            public DownloadPath LargeEmptyImagePath {
                get {
                    if (largeEmptyImagePath == null) {
                        largeEmptyImagePath = AssetPathControl.ToImagePath(
                            model.emptyImageLarge, AssetPathControl.PATH_FOLDER_IMAGE_ARTIST_EMPTY,
                            Code.ToString(), "_l"
                        );
                    }
                    return largeEmptyImagePath;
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
            // Closing first lets a repeated Open discard the old map and rebuild it from current
            // storage.
            Close();

            IsOpened = true;

            Map = new Dictionary<short, Data>(Storage<short, ArtistData>.Count);

            // Walks the storage entries as a linked list, capturing the next node before building
            // Data. Dictionary.Add throws if two entries share a key, which stops Open with
            // IsOpened already true and the map only partly filled.
            var node = Storage<short, ArtistData>.First;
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

            // IsOpened is checked first so the null Map is never read. A closed control and an
            // unknown code both give null.
            if (IsOpened && Map.TryGetValue(code, out result)) {
                return result;
            }

            return null;
        }
    }

}
