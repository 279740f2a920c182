namespace com.quaretra.project.app.control.contents
{
    using com.quaretra.project.app.util;
    using com.quaretra.project.client.storage;
    using Ext.Unity3D;
    using Ext.Unity3D.Cdn;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using UnityEngine;
    
    public static class NewsControl {
        private const string CLASSNAME = "NewsControl";
        public static int RefreshTime;
        
        static NewsControl() {
            NewsControl.RefreshTime = 300;
        }
        
        public static bool IsOpened {
            get;
            private set;
        }
        
        public static Dictionary<short, NewsControl.Data> Map {
            get;
            private set;
        }
        
        public static Ext.Collection.AntiGC.FastArray<NewsControl.Data> DisplayList {
            get;
            private set;
        }
        
        /// <summary>
        /// Close runs first, so reopening discards the previous map and list before both are
        /// rebuilt here.
        /// </summary>
        public static void Open() {
            NewsControl.Close();
            NewsControl.IsOpened = true;
            NewsControl.Map = new Dictionary<short, NewsControl.Data>(Storage<short, com.quaretra.project.client.model.asset.NewsData>.Count);
            LinkedListNode<KeyValuePair<short, com.quaretra.project.client.model.asset.NewsData>> node = Storage<short, com.quaretra.project.client.model.asset.NewsData>.First;
            while (node != null) {
                KeyValuePair<short, com.quaretra.project.client.model.asset.NewsData> entry = node.Value;
                node = node.Next;
                NewsControl.Data data = new NewsControl.Data(entry.Value);
                NewsControl.Map.Add(entry.Key, data);
            }
            NewsControl.UpdateDisplayList();
        }
        
        public static void Close() {
            if (NewsControl.IsOpened) {
                NewsControl.IsOpened = false;
                NewsControl.Map = null;
                NewsControl.DisplayList = null;
            }
        }
        
        /// <summary>
        /// Returns null both when the control is closed and when the code is absent.
        /// </summary>
        public static NewsControl.Data Find(short code) {
            NewsControl.Data data = null;
            if (NewsControl.IsOpened && NewsControl.Map.TryGetValue(code, out data)) {
                return data;
            }
            return null;
        }
        
        /// <summary>
        /// Does nothing while closed. Entries pass the language filter first, are then sorted
        /// ascending by Index, and are finally kept only if they are displayed at the current time.
        /// </summary>
        public static void UpdateDisplayList() {
            if (NewsControl.IsOpened) {
                List<NewsControl.Data> list = new List<NewsControl.Data>();
                Dictionary<short, NewsControl.Data>.Enumerator enumerator = NewsControl.Map.GetEnumerator();
                while (enumerator.MoveNext()) {
                    
                    try {
                        NewsControl.Data data = enumerator.Current.Value;
                        // Only exact language matches are kept; entries for other languages are
                        // skipped without logging.
                        if (data.TargetLanguage == LocaleControl.LanguageBuiltInType) {
                            list.Add(data);
                            continue;
                        }
                        continue;
                    }
                    catch (Exception ex) {
                        
                        Debug.LogWarning(ex);
                        continue;
                    }
                }
                list.Sort((NewsControl.Data l, NewsControl.Data r) => l.Index < r.Index ? (-1) : (l.Index > r.Index ? (1) : (0)));
                // The time is captured once, so every entry is judged against the same instant.
                DateTime now = TimeControl.CurrentTime;
                NewsControl.DisplayList = new Ext.Collection.AntiGC.FastArray<NewsControl.Data>(list.Count);
                for (int i = 0; i < list.Count; i++) {
                    
                    try {
                        NewsControl.Data data = list[i];
                        if (data.IsDisplayed(now)) {
                            // Uri is parsed on first read, and a malformed or missing URI makes
                            // the Uri constructor throw. The catch below logs that with the index
                            // and skips the entry. Scheme and host are lowercased, so the match
                            // ignores case.
                            String scheme = data.Uri.Scheme.ToLower();
                            if (scheme == "ss") {
                                String host = data.Uri.Host.ToLower();
                                if (host == "leaguetip") {
                                    String tipImageUrl = LeagueControl.TipImageUrl;
                                    StringBuilder folder = AssetPathControl.PATH_FOLDER_IMAGE_LEAGUE_TIP;
                                    // For example, a league class whose integer value is 2 gives
                                    // "_2", which is passed as the suffix argument along with the
                                    // news code as the name.
                                    String suffix = String.Format("_{0}", (int)LeagueControl.LeagueClass);
                                    // With no tip image URL, the default news image is kept.
                                    if (!String.IsNullOrEmpty(tipImageUrl)) {
                                        // This replacement path is not passed to
                                        // AssetControl.AddDownloadPath here; only the default path
                                        // was registered, in the constructor.
                                        data.ImagePath = AssetPathControl.ToImagePath(tipImageUrl, folder, data.Code.ToString(), suffix);
                                    }
                                }
                            }
                            NewsControl.DisplayList.Add(data);
                        }
                        continue;
                    }
                    catch (Exception ex) {
                        
                        Debug.LogWarning(ex);
                        Debug.LogWarning("IDX:" + i);
                        continue;
                    }
                }
            }
        }
        
        public class Data
        {
            private com.quaretra.project.client.model.asset.NewsData model;
            private WWWFile.DownloadPath imagePath;
            private Uri uri;
            
            /// <summary>
            /// Reading ImagePath creates the default image path, so it can be registered for
            /// download while the map is being built.
            /// </summary>
            public Data(com.quaretra.project.client.model.asset.NewsData model) {
                
                this.model = model;
                AssetControl.AddDownloadPath(this.ImagePath);
            }
            
            public short Code {
                get {
                    return this.model.code;
                }
            }
            
            public short Index {
                get {
                    return this.model.index;
                }
            }
            
            public com.quaretra.project.client.model.type.Language TargetLanguage {
                get {
                    return this.model.targetLanguage;
                }
            }
            
            /// <summary>
            /// Rebuilt from the model on every read.
            /// </summary>
            public Term DisplayTerm {
                get {
                    return TypeUtility.ToTerm(this.model, 5, -5);
                }
            }
            
            public WWWFile.DownloadPath ImagePath {
                get {
                    if (this.imagePath == null) {
                        this.imagePath = AssetPathControl.ToImagePath(this.model.image, AssetPathControl.PATH_FOLDER_IMAGE_NEWS, this.Code.ToString(), null);
                    }
                    return this.imagePath;
                }
                // Assigning replaces the cached path; assigning null makes the next read rebuild
                // the default path.
                set {
                    this.imagePath = value;
                }
            }
            
            /// <summary>
            /// Parsed lazily from the model string and cached. The setter can replace it, and
            /// assigning null makes the next read parse it again.
            /// </summary>
            public Uri Uri {
                get {
                    if (this.uri == null) {
                        this.uri = new Uri(this.model.uri);
                    }
                    return this.uri;
                }
                set {
                    this.uri = value;
                }
            }
            
            public bool IsDisplayed(DateTime now) {
                return this.DisplayTerm.Contains(now);
            }
        }
    }
}
