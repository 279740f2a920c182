/*
 * Builds per-topic lists of localized help image download paths for Korean and Japanese when Open
 * is called, and hands them out by position or by STATE until Close is called. Open first calls
 * Close. It then creates one Data per topic for the inline help folder and one per topic for the
 * full-size folder. Each Data probes consecutive locale keys and registers every path it finds
 * with AssetControl. FindImages indexes OrderList, which is filled from ImageMap, while
 * FindFullImages looks up FullImageMap by STATE. All state is static, and both finders return null
 * while closed.
 */
using com.quaretra.project.client.model.type;
using Ext.Unity3D.Cdn;
using System.Collections.Generic;
using System.Text;
namespace com.quaretra.project.app.control.contents
{
    public class HelpControl
    {
        public enum STATE
        {
            League,
            Music,
            Card,
            CardBook,
            Message,
            Etc,
        }
        public class Data
        {
            /// <summary>
            /// Both lists are filled eagerly, so constructing a Data performs the locale lookups
            /// and download registrations for both languages at once.
            /// </summary>
            public Data(int localeCode, StringBuilder folder)
            {
                KoreanPathList = Setup(localeCode, folder, (short)client.model.type.Language.koKR);
                JapanPathList  = Setup(localeCode, folder, (short)client.model.type.Language.jaJP);
            }
            #region [field & property]
            public List<WWWFile.DownloadPath> KoreanPathList
            {
                get;
                private set;
            }
            public List<WWWFile.DownloadPath> JapanPathList
            {
                get;
                private set;
            }
            #endregion

            #region [private method]
            /// <summary>
            /// Walks keys upward from localeCode until the locale table has no string for a key in
            /// the given language. For example, localeCode 25106001 tries 25106001, 25106002 and so
            /// on, stopping at the first null or empty value, so a gap in the numbering ends the
            /// list. Each found value becomes an image path built from the folder, the key and the
            /// language code. That path is registered with AssetControl and appended in key order.
            /// If the first key is missing, the result is an empty list, not null.
            /// </summary>
            private List<WWWFile.DownloadPath> Setup(int localeCode, StringBuilder folder, short language)
            {
                List<WWWFile.DownloadPath> pathList = new List<WWWFile.DownloadPath>();
                for (var index = 0;; index++)
                {
                    int key = localeCode + index;
                    string value = LocaleControl.GetStringWantlang(key, language);
                    if (string.IsNullOrEmpty(value))
                    {
                        break;
                    }
                    var path = AssetPathControl.ToImagePath(value, folder, key.ToString(), language.ToString());
                    AssetControl.AddDownloadPath(path);
                    pathList.Add(path);
                }
                return pathList;
            }
            #endregion
        }
        private const string CLASSNAME = "HelpControl";
        #region [field & property]
        public static bool IsOpened
        {
            get;
            private set;
        }
        public static Dictionary<STATE, Data> ImageMap
        {
            get;
            private set;
        }
        public static List<Data> OrderList
        {
            get;
            private set;
        }
        public static Dictionary<STATE, Data> FullImageMap
        {
            get;
            private set;
        }
        #endregion
        #region [public method]
        public static void Open()
        {
            // Clears any previous state so a second Open rebuilds all collections from the current
            // locale data.
            Close();
            
            IsOpened = true;
            #region [init ImageMap]
            // Message has no entry here and appears only in FullImageMap, while Etc appears only
            // here.
            ImageMap = new Dictionary<STATE, Data>();
            ImageMap.Add(STATE.League, new Data(25106001, AssetPathControl.PATH_FOLDER_IMAGE_HELP));
            ImageMap.Add(STATE.Music , new Data(25206001, AssetPathControl.PATH_FOLDER_IMAGE_HELP));
            ImageMap.Add(STATE.Card  , new Data(25306001, AssetPathControl.PATH_FOLDER_IMAGE_HELP));
            ImageMap.Add(STATE.CardBook, new Data(26506001, AssetPathControl.PATH_FOLDER_IMAGE_HELP));
            ImageMap.Add(STATE.Etc   , new Data(25406001, AssetPathControl.PATH_FOLDER_IMAGE_HELP));
            #endregion
            #region [init OrderList]
            // OrderList holds the same Data objects as ImageMap, in the dictionary's enumeration
            // order, and FindImages' index refers to this list.
            OrderList = new List<Data>();
            var enumerator = ImageMap.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var data = enumerator.Current.Value;
                OrderList.Add(data);
            }
            #endregion
            #region [init FullImageMap]
            FullImageMap = new Dictionary<STATE, Data>();
            FullImageMap.Add(STATE.League, new Data(26106001, AssetPathControl.PATH_FOLDER_IMAGE_HELP_FULL));
            FullImageMap.Add(STATE.Music, new Data(26206001, AssetPathControl.PATH_FOLDER_IMAGE_HELP_FULL));
            FullImageMap.Add(STATE.Card, new Data(26306001, AssetPathControl.PATH_FOLDER_IMAGE_HELP_FULL));
            FullImageMap.Add(STATE.CardBook, new Data(181401001, AssetPathControl.PATH_FOLDER_IMAGE_HELP_FULL));
            FullImageMap.Add(STATE.Message, new Data(26406001, AssetPathControl.PATH_FOLDER_IMAGE_HELP_FULL));
            #endregion
        }
        /// <summary>
        /// Does nothing when not opened; otherwise drops all three collections, so both finders
        /// return null until the next Open.
        /// </summary>
        public static void Close()
        {
            if( IsOpened )
            {
                IsOpened = false;
                
                ImageMap = null;
                OrderList = null;
                FullImageMap = null;
            }
        }
        /// <summary>
        /// index must lie within OrderList, since the List indexer throws for out-of-range values.
        /// Returns null while closed or for any language other than koKR and jaJP. The returned
        /// list is the one stored in Data, not a copy.
        /// </summary>
        public static List<WWWFile.DownloadPath> FindImages(int index, Language language)
        {
            if (IsOpened)
            {
                var data = OrderList[index];
                if (null != data)
                {
                    switch (language)
                    {
                        case Language.koKR: return data.KoreanPathList;
                        case Language.jaJP: return data.JapanPathList;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Unlike FindImages, a STATE missing from FullImageMap, such as Etc, yields null instead
        /// of throwing.
        /// </summary>
        public static List<WWWFile.DownloadPath> FindFullImages( STATE state , Language language )
        {
            if (IsOpened)
            {
                Data data;
                if (FullImageMap.TryGetValue(state, out data))
                {
                    switch (language)
                    {
                        case Language.koKR: return data.KoreanPathList;
                        case Language.jaJP: return data.JapanPathList;
                    }
                }
            }
            return null;
        }
        #endregion
    }
}
