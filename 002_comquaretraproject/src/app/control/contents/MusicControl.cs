/*
 * Wraps each stored music asset in a Data object and exposes those objects through a static map
 * keyed by storage key. Each Data derives download paths, installation state and composer lists
 * from its asset. Open rebuilds the map from Storage and registers every song's album image and
 * preview sound with AssetControl. UpdateDisplayList must then be called on its own to build the
 * sorted, non-hidden DisplayList, which ExtractFromDisplayList filters. Data objects build most
 * paths lazily and cache them, but fix their built-in flags once in the constructor. Linked songs
 * are looked up again through GetData, so they depend on the map being open.
 */
namespace com.quaretra.project.app.control.contents
{
    using com.quaretra.project.client.model.type;
    using Ext.Collection.AntiGC;
    using Ext.String;
    using Ext.Unity3D;
    using Ext.Unity3D.Cdn;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    
    public static class MusicControl {
        private const string CLASSNAME = "MusicControl";
        
        /// <summary>
        /// True between Open and Close. GetData checks it, so a lookup after Close returns null
        /// instead of touching the cleared Map.
        /// </summary>
        public static bool IsOpened {
            get;
            private set;
        }
        
        /// <summary>
        /// Keyed by the storage key of each asset rather than by Data.Code. Close sets it to null,
        /// so code that reads it directly must check IsOpened first.
        /// </summary>
        public static Dictionary<short, MusicControl.Data> Map {
            get;
            private set;
        }
        
        /// <summary>
        /// Open and Close never reset it. It holds whatever the last UpdateDisplayList built, and
        /// it stays null until that method first runs.
        /// </summary>
        public static FastArray<MusicControl.Data> DisplayList {
            get;
            private set;
        }
        
        /// <summary>
        /// Close runs first, so a second Open discards the previous map rather than merging into
        /// it. The map is presized to the storage count. Dictionary.Add throws on a repeated key,
        /// which would stop the loop with IsOpened already true and the map only partly filled.
        /// </summary>
        public static void Open() {
            MusicControl.Close();
            MusicControl.IsOpened = true;
            MusicControl.Map = new Dictionary<short, MusicControl.Data>(com.quaretra.project.client.storage.Storage<short, com.quaretra.project.client.model.asset.MusicData>.Count);
            LinkedListNode<KeyValuePair<short, com.quaretra.project.client.model.asset.MusicData>> node = com.quaretra.project.client.storage.Storage<short, com.quaretra.project.client.model.asset.MusicData>.First;
            while (node != null) {
                KeyValuePair<short, com.quaretra.project.client.model.asset.MusicData> entry = node.Value;
                // The node is advanced before the entry is processed, and the rest of the body
                // never touches node again.
                node = node.Next;
                // Constructing Data calls GroupControl.Find and computes the built-in flags, so
                // that work happens during Open for every asset.
                MusicControl.Data data = new MusicControl.Data(entry.Value);
                MusicControl.Map.Add(entry.Key, data);
                // Reading these properties creates and caches both paths, so they are built here
                // even if nothing else ever asks for them.
                AssetControl.AddDownloadPath(data.AlbumImagePath);
                AssetControl.AddDownloadPath(data.SoundPreviewDownloadPath);
            }
        }
        
        /// <summary>
        /// Does nothing when already closed, and it leaves DisplayList as it was.
        /// </summary>
        public static void Close() {
            if (MusicControl.IsOpened) {
                MusicControl.IsOpened = false;
                MusicControl.Map = null;
            }
        }
        
        /// <summary>
        /// Returns null both when the control is closed and when the code is absent, so callers
        /// cannot tell those two cases apart.
        /// </summary>
        public static MusicControl.Data GetData(short code) {
            MusicControl.Data data = null;
            if (MusicControl.IsOpened && MusicControl.Map.TryGetValue(code, out data)) {
                return data;
            }
            return null;
        }
        
        /// <summary>
        /// Reads Map without checking IsOpened, so it must run after Open; with a null map,
        /// GetEnumerator throws. It sorts every entry by Index first and drops hidden entries
        /// afterwards. For example, indexes 3, 1 and 2, with index 2 hidden, give a DisplayList of
        /// 1, 3. List.Sort is not stable, so entries that share an Index have no fixed order.
        /// </summary>
        public static void UpdateDisplayList() {
            List<MusicControl.Data> list = new List<MusicControl.Data>();
            Dictionary<short, MusicControl.Data>.Enumerator enumerator = MusicControl.Map.GetEnumerator();
            while (enumerator.MoveNext()) {
                
                // An exception from one entry is logged and that entry is skipped, so one bad
                // entry does not abort the whole rebuild.
                try {
                    MusicControl.Data data = enumerator.Current.Value;
                    list.Add(data);
                    continue;
                }
                catch (Exception ex) {
                    
                    Debug.LogWarning(ex);
                    continue;
                }
            }
            // Sorts ascending by Index; equal indexes compare as 0.
            list.Sort((MusicControl.Data l, MusicControl.Data r) => l.Index < r.Index ? (-1) : (l.Index > r.Index ? (1) : (0)));
            // A new array replaces the old one on each call, so anyone still holding the previous
            // DisplayList keeps its old contents.
            MusicControl.DisplayList = new FastArray<MusicControl.Data>(list.Count);
            for (int i = 0; i < list.Count; i++) {
                
                try {
                    MusicControl.Data data = list[i];
                    if (!data.IsHidden) {
                        MusicControl.DisplayList.Add(data);
                    }
                    continue;
                }
                catch (Exception ex) {
                    
                    Debug.LogWarning(ex);
                    // The logged position is within the sorted list, not within the dictionary.
                    Debug.LogWarning("IDX:" + i);
                    continue;
                }
            }
        }
        
        /// <summary>
        /// Appends matches to the caller's collection without clearing it and keeps DisplayList
        /// order. DisplayList must already be built, or the loop dereferences null.
        /// </summary>
        public static void ExtractFromDisplayList(FastArray<MusicControl.Data> collection, MusicControl.IsExtractCallback callback) {
            for (int i = 0; i < MusicControl.DisplayList.Count; i++) {
                
                MusicControl.Data data = MusicControl.DisplayList[i];
                if (callback(data)) {
                    collection.Add(data);
                }
            }
        }
        
        /// <summary>
        /// Return true to copy the entry into the collection.
        /// </summary>
        public delegate bool IsExtractCallback(MusicControl.Data md);
        
        /// <summary>
        /// Each lazy field below stays null until its property is first read. If the computed value
        /// is itself null, the property recomputes it on every read.
        /// </summary>
        public class Data
        {
            /// <summary>
            /// Every other property reads from this, which is why the constructor assigns it first.
            /// </summary>
            private com.quaretra.project.client.model.asset.MusicData model;
            private WWWFile.DownloadPath albumImagePath;
            private WWWFile.DownloadPath imagePath;
            private string SeqVerEasy_;
            private string SeqVerNormal_;
            private string SeqVerHard_;
            private string SeqFileEasy_;
            private string SeqFileNormal_;
            private string SeqFileHard_;
            private WWWFile.DownloadPath SeqDownloadPathEasy_;
            private WWWFile.DownloadPath SeqDownloadPathNormal_;
            private WWWFile.DownloadPath SeqDownloadPathHard_;
            private string SoundVer_;
            private string SoundFile_;
            private WWWFile.DownloadPath SoundDownloadPath_;
            private string SoundPreviewVer_;
            private string SoundPreviewFile_;
            private WWWFile.DownloadPath SoundPreviewDownloadPath_;
            private Term OneDayLockTerm_;
            private string[] Composers_;
            
            /// <summary>
            /// Group is resolved once here, so later changes in GroupControl are not reflected. The
            /// built-in checks read ImagePath, SoundDownloadPath and the three sequence paths,
            /// which forces those lazy paths to be created during construction. The resulting flags
            /// then stay fixed for the object's lifetime.
            /// </summary>
            public Data(com.quaretra.project.client.model.asset.MusicData asset) {
                
                this.model = asset;
                // GroupCode reads the model, so model must already be set.
                this.Group = GroupControl.Find(this.GroupCode);
                // The colors are converted once; later changes to the model's color values are not
                // seen.
                this.AlbumColorBg = this.model.albumBgColor.ToColor32();
                this.AlbumColorFont = this.model.albumFontColor.ToColor32();
                this.IsBuiltIn_Image = WWWFile_DownloadPathExternalInterface.IsBuiltIn(this.ImagePath);
                this.IsBuiltIn_Sound = WWWFile_DownloadPathExternalInterface.IsBuiltIn(this.SoundDownloadPath);
                this.IsBuiltIn_SeqEasy = WWWFile_DownloadPathExternalInterface.IsBuiltIn(this.SeqDownloadPathEasy);
                this.IsBuiltIn_SeqNormal = WWWFile_DownloadPathExternalInterface.IsBuiltIn(this.SeqDownloadPathNormal);
                this.IsBuiltIn_SeqHard = WWWFile_DownloadPathExternalInterface.IsBuiltIn(this.SeqDownloadPathHard);
            }
            
            public GroupControl.Data Group {
                get;
                private set;
            }
            
            public short Code {
                get {
                    return this.model.code;
                }
            }
            
            public short GroupCode {
                get {
                    return this.model.group;
                }
            }
            
            public short Index {
                get {
                    return this.model.index;
                }
            }
            
            public bool IsLocked {
                get {
                    return this.model.isLocked;
                }
            }
            
            public float OneStarMaxMiss {
                get {
                    return this.model.oneStarMaxMiss;
                }
            }
            
            public float TwoStarMaxMiss {
                get {
                    return this.model.twoStarMaxMiss;
                }
            }
            
            public float ThreeStarMaxMiss {
                get {
                    return this.model.threeStarMaxMiss;
                }
            }
            
            /// <summary>
            /// Null when the song has no linked song.
            /// </summary>
            public short? LinkCode {
                get {
                    return this.model.linkedMusic;
                }
            }
            
            /// <summary>
            /// Looks the song up through the static GetData on every read. It therefore returns
            /// null when the control is closed or the linked code is missing from the map.
            /// </summary>
            public MusicControl.Data Link {
                get {
                    if (this.model.linkedMusic != null) {
                        return MusicControl.GetData(this.model.linkedMusic.Value);
                    }
                    return null;
                }
            }
            
            /// <summary>
            /// Resolved through LocaleControl on each read rather than cached, so it follows the
            /// current language.
            /// </summary>
            public string MusicName {
                get {
                    return LocaleControl.GetString(this.model.localeName);
                }
            }
            
            public string DisplayGroupName {
                get {
                    return LocaleControl.GetString(this.model.localeDisplayGroupName);
                }
            }
            
            public Color32 AlbumColorBg {
                get;
                private set;
            }
            
            public Color32 AlbumColorFont {
                get;
                private set;
            }
            
            /// <summary>
            /// The song code is passed as the name argument, and no suffix is given.
            /// </summary>
            public WWWFile.DownloadPath AlbumImagePath {
                get {
                    if (this.albumImagePath == null) {
                        this.albumImagePath = AssetPathControl.ToImagePath(this.model.album, AssetPathControl.PATH_FOLDER_IMAGE_ALBUM, this.Code.ToString(), null);
                    }
                    return this.albumImagePath;
                }
            }
            
            public WWWFile.DownloadPath ImagePath {
                get {
                    if (this.imagePath == null) {
                        this.imagePath = AssetPathControl.ToImagePath(this.model.image, AssetPathControl.PATH_FOLDER_IMAGE_MUSIC, this.Code.ToString(), null);
                    }
                    return this.imagePath;
                }
            }
            
            private string SeqUrlEasy {
                get {
                    return this.model.seqEasy;
                }
            }
            
            private string SeqUrlNormal {
                get {
                    return this.model.seqNormal;
                }
            }
            
            private string SeqUrlHard {
                get {
                    return this.model.seqHard;
                }
            }
            
            /// <summary>
            /// Any Difficult value other than EASY, NORMAL or HARD yields null.
            /// </summary>
            private string SeqUrl(Difficult difficult) {
                if (difficult == Difficult.EASY) {
                    return this.SeqUrlEasy;
                }
                if (difficult == Difficult.NORMAL) {
                    return this.SeqUrlNormal;
                }
                if (difficult == Difficult.HARD) {
                    return this.SeqUrlHard;
                }
                return null;
            }
            
            /// <summary>
            /// The version text is taken from the query part of the easy sequence URL and then
            /// cached. The normal, hard, sound and preview versions below work the same way.
            /// </summary>
            private string SeqVerEasy {
                get {
                    if (this.SeqVerEasy_ == null) {
                        this.SeqVerEasy_ = UriQuery.ExtractQueryText(this.SeqUrlEasy);
                    }
                    return this.SeqVerEasy_;
                }
            }
            
            private string SeqVerNormal {
                get {
                    if (this.SeqVerNormal_ == null) {
                        this.SeqVerNormal_ = UriQuery.ExtractQueryText(this.SeqUrlNormal);
                    }
                    return this.SeqVerNormal_;
                }
            }
            
            private string SeqVerHard {
                get {
                    if (this.SeqVerHard_ == null) {
                        this.SeqVerHard_ = UriQuery.ExtractQueryText(this.SeqUrlHard);
                    }
                    return this.SeqVerHard_;
                }
            }
            
            /// <summary>
            /// The local file path depends only on the song code, never on the URL.
            /// </summary>
            private string SeqFileEasy {
                get {
                    if (this.SeqFileEasy_ == null) {
                        this.SeqFileEasy_ = AssetControl.MakeSeqEasyFilePath(this.Code);
                    }
                    return this.SeqFileEasy_;
                }
            }
            
            private string SeqFileNormal {
                get {
                    if (this.SeqFileNormal_ == null) {
                        this.SeqFileNormal_ = AssetControl.MakeSeqNormalFilePath(this.Code);
                    }
                    return this.SeqFileNormal_;
                }
            }
            
            private string SeqFileHard {
                get {
                    if (this.SeqFileHard_ == null) {
                        this.SeqFileHard_ = AssetControl.MakeSeqHardFilePath(this.Code);
                    }
                    return this.SeqFileHard_;
                }
            }
            
            private string SeqFile(Difficult difficult) {
                if (difficult == Difficult.EASY) {
                    return this.SeqFileEasy;
                }
                if (difficult == Difficult.NORMAL) {
                    return this.SeqFileNormal;
                }
                if (difficult == Difficult.HARD) {
                    return this.SeqFileHard;
                }
                return null;
            }
            
            /// <summary>
            /// Combines the remote URL, the local file derived from the code, and the version from
            /// the URL query. Every download path in this class passes true as the last argument.
            /// </summary>
            public WWWFile.DownloadPath SeqDownloadPathEasy {
                get {
                    if (this.SeqDownloadPathEasy_ == null) {
                        this.SeqDownloadPathEasy_ = new WWWFile.DownloadPath(this.SeqUrlEasy, this.SeqFileEasy, this.SeqVerEasy, true);
                    }
                    return this.SeqDownloadPathEasy_;
                }
            }
            
            public WWWFile.DownloadPath SeqDownloadPathNormal {
                get {
                    if (this.SeqDownloadPathNormal_ == null) {
                        this.SeqDownloadPathNormal_ = new WWWFile.DownloadPath(this.SeqUrlNormal, this.SeqFileNormal, this.SeqVerNormal, true);
                    }
                    return this.SeqDownloadPathNormal_;
                }
            }
            
            public WWWFile.DownloadPath SeqDownloadPathHard {
                get {
                    if (this.SeqDownloadPathHard_ == null) {
                        this.SeqDownloadPathHard_ = new WWWFile.DownloadPath(this.SeqUrlHard, this.SeqFileHard, this.SeqVerHard, true);
                    }
                    return this.SeqDownloadPathHard_;
                }
            }
            
            /// <summary>
            /// Returns null for a Difficult value other than the three, so callers must handle a
            /// null path.
            /// </summary>
            public WWWFile.DownloadPath SeqDownloadPath(Difficult difficult) {
                if (difficult == Difficult.EASY) {
                    return this.SeqDownloadPathEasy;
                }
                if (difficult == Difficult.NORMAL) {
                    return this.SeqDownloadPathNormal;
                }
                if (difficult == Difficult.HARD) {
                    return this.SeqDownloadPathHard;
                }
                return null;
            }
            
            private string SoundUrl {
                get {
                    return this.model.sound;
                }
            }
            
            private string SoundVer {
                get {
                    if (this.SoundVer_ == null) {
                        this.SoundVer_ = UriQuery.ExtractQueryText(this.SoundUrl);
                    }
                    return this.SoundVer_;
                }
            }
            
            private string SoundFile {
                get {
                    if (this.SoundFile_ == null) {
                        this.SoundFile_ = AssetControl.MakeSoundFilePath(this.Code);
                    }
                    return this.SoundFile_;
                }
            }
            
            public WWWFile.DownloadPath SoundDownloadPath {
                get {
                    if (this.SoundDownloadPath_ == null) {
                        this.SoundDownloadPath_ = new WWWFile.DownloadPath(this.SoundUrl, this.SoundFile, this.SoundVer, true);
                    }
                    return this.SoundDownloadPath_;
                }
            }
            
            private string SoundPreviewUrl {
                get {
                    return this.model.previewSound;
                }
            }
            
            private string SoundPreviewVer {
                get {
                    if (this.SoundPreviewVer_ == null) {
                        this.SoundPreviewVer_ = UriQuery.ExtractQueryText(this.SoundPreviewUrl);
                    }
                    return this.SoundPreviewVer_;
                }
            }
            
            private string SoundPreviewFile {
                get {
                    if (this.SoundPreviewFile_ == null) {
                        this.SoundPreviewFile_ = AssetControl.MakeSoundPreviewFilePath(this.Code);
                    }
                    return this.SoundPreviewFile_;
                }
            }
            
            public WWWFile.DownloadPath SoundPreviewDownloadPath {
                get {
                    if (this.SoundPreviewDownloadPath_ == null) {
                        this.SoundPreviewDownloadPath_ = new WWWFile.DownloadPath(this.SoundPreviewUrl, this.SoundPreviewFile, this.SoundPreviewVer, true);
                    }
                    return this.SoundPreviewDownloadPath_;
                }
            }
            
            /// <summary>
            /// Checks the image first, then the sound, then only the sequence for the requested
            /// difficulty. It logs the first missing resource and stops there. The album image and
            /// the preview sound are not checked, and a difficulty other than the three passes once
            /// the image and sound are present. For example, EASY with the image and sound present
            /// but no easy sequence logs RESOURCE_NOT_FOUND:EASY and returns false.
            /// </summary>
            public bool IsInstalled(Difficult difficult) {
                if (!this.IsInstalled_Image) {
                    Debug.LogWarning("RESOURCE_NOT_FOUND:IMAGE:" + this.Code + ", NEED:" + this.ImagePath);
                    return false;
                }
                if (!this.IsInstalled_Sound) {
                    Debug.LogWarning("RESOURCE_NOT_FOUND:SOUND:" + this.Code + ", NEED:" + this.SoundDownloadPath);
                    return false;
                }
                if (difficult == Difficult.EASY) {
                    if (!this.IsInstalled_SeqEasy) {
                        Debug.LogWarning("RESOURCE_NOT_FOUND:EASY:" + this.Code + ", NEED:" + this.SeqDownloadPathEasy);
                        return false;
                    }
                } else if (difficult == Difficult.NORMAL) {
                    if (!this.IsInstalled_SeqNormal) {
                        Debug.LogWarning("RESOURCE_NOT_FOUND:NORMAL:" + this.Code + ", NEED:" + this.SeqDownloadPathNormal);
                        return false;
                    }
                } else if (difficult == Difficult.HARD && !this.IsInstalled_SeqHard) {
                    Debug.LogWarning("RESOURCE_NOT_FOUND:HARD:" + this.Code + ", NEED:" + this.SeqDownloadPathHard);
                    return false;
                }
                return true;
            }
            
            /// <summary>
            /// Requires the image, the sound and all three sequences; unlike IsInstalled, it logs
            /// nothing.
            /// </summary>
            public bool IsInstalledAll {
                get {
                    if (!this.IsInstalled_Image) {
                        return false;
                    }
                    if (!this.IsInstalled_Sound) {
                        return false;
                    }
                    if (!this.IsInstalled_SeqEasy) {
                        return false;
                    }
                    if (!this.IsInstalled_SeqNormal) {
                        return false;
                    }
                    if (!this.IsInstalled_SeqHard) {
                        return false;
                    }
                    return true;
                }
            }
            
            /// <summary>
            /// A built-in resource counts as installed without any file check. Otherwise the
            /// existence of the download path is queried on every read, and the same rule holds for
            /// the four properties below.
            /// </summary>
            public bool IsInstalled_Image {
                get {
                    return this.IsBuiltIn_Image || WWWFile.DownloadPathExists(this.ImagePath, null);
                }
            }
            
            public bool IsInstalled_SeqEasy {
                get {
                    return this.IsBuiltIn_SeqEasy || WWWFile.DownloadPathExists(this.SeqDownloadPathEasy, null);
                }
            }
            
            public bool IsInstalled_SeqNormal {
                get {
                    return this.IsBuiltIn_SeqNormal || WWWFile.DownloadPathExists(this.SeqDownloadPathNormal, null);
                }
            }
            
            public bool IsInstalled_SeqHard {
                get {
                    return this.IsBuiltIn_SeqHard || WWWFile.DownloadPathExists(this.SeqDownloadPathHard, null);
                }
            }
            
            public bool IsInstalled_Sound {
                get {
                    return this.IsBuiltIn_Sound || WWWFile.DownloadPathExists(this.SoundDownloadPath, null);
                }
            }
            
            public bool IsBuiltIn_Image {
                get;
                private set;
            }
            
            public bool IsBuiltIn_SeqEasy {
                get;
                private set;
            }
            
            public bool IsBuiltIn_SeqNormal {
                get;
                private set;
            }
            
            public bool IsBuiltIn_SeqHard {
                get;
                private set;
            }
            
            /// <summary>
            /// Returns false for any Difficult value other than the three.
            /// </summary>
            public bool IsBuiltIn_Seq(Difficult difficult) {
                if (difficult == Difficult.EASY) {
                    return this.IsBuiltIn_SeqEasy;
                }
                if (difficult == Difficult.NORMAL) {
                    return this.IsBuiltIn_SeqNormal;
                }
                if (difficult == Difficult.HARD) {
                    return this.IsBuiltIn_SeqHard;
                }
                return false;
            }
            
            public bool IsBuiltIn_Sound {
                get;
                private set;
            }
            
            /// <summary>
            /// IsFixedTerm and IsOneDayLocked both read this same term; IsOneDayLocked asks whether
            /// the term contains the given time.
            /// </summary>
            public bool IsFixedTerm {
                get {
                    return this.OneDayLockTerm.IsValid;
                }
            }
            
            public Term OneDayLockTerm {
                get {
                    return this.OneDayLockTerm_;
                }
            }
            
            public bool IsOneDayLocked(DateTime now) {
                return this.OneDayLockTerm.Contains(now);
            }
            
            public string Composer {
                get {
                    return this.model.composer;
                }
            }
            
            /// <summary>
            /// Split once and cached. A null or empty composer gives one empty entry, so
            /// IsSoloComposed is true even when there is no composer. Entries are not trimmed: "A,
            /// B" yields "A" and " B", and "A,,B" yields three entries, one of them empty.
            /// </summary>
            public string[] Composers {
                get {
                    if (this.Composers_ == null) {
                        if (string.IsNullOrEmpty(this.model.composer)) {
                            this.Composers_ = new string[1] { string.Empty };
                        } else if (this.model.composer.IndexOf(',') == -1) {
                            this.Composers_ = new string[1] { this.model.composer };
                        } else {
                            this.Composers_ = this.model.composer.Split(new char[1] { ',' });
                        }
                    }
                    return this.Composers_;
                }
            }
            
            /// <summary>
            /// Counts entries, so an empty entry from a doubled comma still counts as a second
            /// composer.
            /// </summary>
            public bool IsCollaborationComposed {
                get {
                    return 1 < this.Composers.Length;
                }
            }
            
            public bool IsSoloComposed {
                get {
                    return 1 == this.Composers.Length;
                }
            }
            
            /// <summary>
            /// Compares exactly and case-sensitively against the untrimmed entries. Empty entries
            /// are skipped, so an empty name never matches.
            /// </summary>
            public bool IsContainsComposer(string composerName) {
                for (int i = 0; i < this.Composers.Length; i++) {
                    
                    string composer = this.Composers[i];
                    if (!string.IsNullOrEmpty(composer) && composerName == composer) {
                        return true;
                    }
                }
                return false;
            }
            
            /// <summary>
            /// UpdateDisplayList uses this to leave the entry out of DisplayList; the entry stays
            /// in Map and can still be found with GetData.
            /// </summary>
            public bool IsHidden {
                get {
                    return this.model.isHidden;
                }
            }
            
            public string AnalyticsData {
                get {
                    return this.model.analyticsData;
                }
            }
        }
    }
}
