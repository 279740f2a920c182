using static Ext.Unity3D.Cdn.WWWFile;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.storage;
using System.Collections.Generic;

namespace com.quaretra.project.app.control.contents
{
    /// <summary>
    /// 테마 컨트롤러.
    /// </summary>
    public class ThemeControl
    {
        /// <summary>
        /// 로거 TAG.
        /// </summary>
        private const string CLASSNAME = "ThemeControl";

        #region Inner_Class
        /// <summary>
        /// Wraps one theme row. Creating it queues both name images for download.
        /// </summary>
        public class Data
        {
            #region Private
            private ThemeData model;

            private DownloadPath smallNameImagePath;
            private DownloadPath largeNameImagePath;
            #endregion

            #region Constructor
            public Data(ThemeData model)
            {
                this.model = model;

                // These getters are used here so both paths are built and cached before the first
                // download request.
                AssetControl.AddDownloadPath(SmallNameImagePath);
                AssetControl.AddDownloadPath(LargeNameImagePath);
            }
            #endregion

            #region Public
            /// <summary>
            /// 코드.
            /// </summary>
            /// <value>The code.</value>
            public short Code
            {
                get { return model.code; }
            }

            /// <summary>
            /// 이름.
            /// </summary>
            /// <value>The name.</value>
            public string Name
            {
                get { return LocaleControl.GetString(model.localeName); }
            }

            /// <summary>
            /// 목록 정렬 인덱스.
            /// </summary>
            /// <value>The index of the list.</value>
            public short Index
            {
                get { return model.index; }
            }

            public string AnalyticsData
            {
                get { return model.analyticsData; }
            }

            /// <summary>
            /// 테마 타입 코드.
            /// </summary>
            public short ThemeTypeCode
            {
                get { return model.themeTypeCode; }
            }

            /// <summary>
            /// 소형 이름 이미지 경로.
            /// </summary>
            /// <value>The small name image path.</value>
            public DownloadPath SmallNameImagePath
            {
                get
                {
                    // The path is built on first read and the cached value is reused afterward.
                    // The _s suffix keeps it apart from the large image in the same folder.
                    if (null == smallNameImagePath)
                        smallNameImagePath = AssetPathControl.ToImagePath(model.nameImageSmall, AssetPathControl.PATH_FOLDER_IMAGE_THEME_NAME, Code.ToString(), @"_s");

                    return smallNameImagePath;
                }
            }

            /// <summary>
            /// 대형 이름 이미지 경로.
            /// </summary>
            /// <value>The large name image path.</value>
            public DownloadPath LargeNameImagePath
            {
                get
                {
                    // Same lazy caching as the small path, with an _l suffix so the two files do
                    // not collide.
                    if (null == largeNameImagePath)
                        largeNameImagePath = AssetPathControl.ToImagePath(model.nameImageLarge, AssetPathControl.PATH_FOLDER_IMAGE_THEME_NAME, Code.ToString(), @"_l");

                    return largeNameImagePath;
                }
            }
            #endregion
        }
        #endregion

        #region Property
        /// <summary>
        /// 사용 여부.
        /// </summary>
        /// <value>
        /// <c>true</c> if is opened; otherwise, <c>false</c>.
        /// </value>
        public static bool IsOpened { get; private set; }

        /// <summary>
        /// 맵.
        /// </summary>
        /// <value>
        /// The map.
        /// </value>
        public static Dictionary<short, Data> Map { get; private set; }
        #endregion

        #region Public
        /// <summary>
        /// 초기화 및 사용.
        /// </summary>
        public static void Open()
        {
            // Reopening discards the old Map. Every Data is built again, and its images are queued
            // again.
            Close();

            IsOpened = true;

            Map = new Dictionary<short, Data>(Storage<short, ThemeData>.Count);
            for (LinkedListNode<KeyValuePair<short, ThemeData>> node = Storage<short, ThemeData>.First; null != node; node = node.Next)
            {
                KeyValuePair<short, ThemeData> entry = node.Value;

                Data data = new Data(entry.Value);

                Map.Add(entry.Key, data);
            }
        }

        /// <summary>
        /// 중지 및 해제.
        /// </summary>
        public static void Close()
        {
            // Closing twice is harmless. The second call returns early.
            if (false == IsOpened)
                return;

            IsOpened = false;

            Map = null;
        }

        /// <summary>
        /// 찾기.
        /// </summary>
        /// <returns>The found.</returns>
        /// <param name="code">Code.</param>
        public static Data Find(short code)
        {
            Data data;

            // Returns null while closed or when no theme has this code.
            if (IsOpened && Map.TryGetValue(code, out data))
                return data;

            return null;
        }
        #endregion
    }
}
