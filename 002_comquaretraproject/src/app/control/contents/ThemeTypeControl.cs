/*
 * Wraps each stored theme type record in a Data object that exposes its code, animation settings,
 * a center position read from JSON, and download paths for its card-grade and background images.
 * Open builds Map from every ThemeTypeData in storage, and Find looks entries up by code,
 * returning null while closed. Each Data constructor computes its paths and registers them with
 * AssetControl, so opening the control queues every theme type's images. The path getters cache
 * what they build on first use.
 */
using static Ext.Unity3D.Cdn.WWWFile;
using Newtonsoft.Json.Linq;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;
using System.Collections.Generic;
using UnityEngine;

namespace com.quaretra.project.app.control.contents
{
    /// <summary>
    /// 테마 타입 컨트롤러.
    /// </summary>
    public class ThemeTypeControl
    {
        /// <summary>
        /// 로거 TAG.
        /// </summary>
        private const string CLASSNAME = "ThemeTypeControl";

        #region Inner_Class
        /// <summary>
        /// Holds one ThemeTypeData plus path caches that are built once and then reused.
        /// </summary>
        public class Data
        {
            #region Private
            private ThemeTypeData model;

            /// <summary>
            /// The outer index is the card grade in C, B, A, S, R order and the inner index is the
            /// TYPE value; the list is filled on the first GetGradeImagePath call.
            /// </summary>
            private List<List<DownloadPath>> gradeImagePathList;
            private DownloadPath backgroundImagePath;
            private List<DownloadPath> backgroundAnimImagePath;
            #endregion

            #region Constructor
            public Data(ThemeTypeData model)
            {
                this.model = model;

                // 센터 캐릭터 위치.
                if (!string.IsNullOrEmpty(this.model.position))
                {
                    // position holds JSON object text that Json.NET converts to a Vector2. When
                    // the text is empty, Position keeps its default of (0, 0), and malformed text
                    // makes Parse throw.
                    var view = JObject.Parse(this.model.position);

                    if (null != view)
                        Position = view.ToObject<Vector2>();
                }

                // Steps the CardGrade enum from C to R by one, so it relies on those grades having
                // consecutive values. Each grade registers its large, small and collection images.
                for (CardGrade grade = CardGrade.C; grade <= CardGrade.R; grade += 1)
                {
                    AssetControl.AddDownloadPath(GetGradeImagePath(grade, TYPE.Large));
                    AssetControl.AddDownloadPath(GetGradeImagePath(grade, TYPE.Small));
                    AssetControl.AddDownloadPath(GetGradeImagePath(grade, TYPE.Collection));
                }

                // BackgroundImagePath is null when the record has no background image.
                AssetControl.AddDownloadPath(BackgroundImagePath);

                // Registers one frame path per AnimationCount, taken from the list that
                // BackgroundAnimImagePath builds on first access.
                for (int ii = 0; ii < AnimationCount; ii++)
                {
                    AssetControl.AddDownloadPath(BackgroundAnimImagePath[ii]);
                }
            }
            #endregion

            #region Public
            public short Code
            {
                get { return model.code; }
            }

            public short AnimationCount
            {
                // Zero when the record leaves the count unset; in that case no animation frames
                // are built or registered.
                get { return model.animationCount.HasValue ? model.animationCount.Value : (short)0; }
            }

            public double AnimationTime
            {
                // Zero when the record leaves the time unset.
                get { return model.animationTime.HasValue ? model.animationTime.Value : 0D; }
            }

            public Vector2 Position { get; private set; }

            /// <summary>
            /// Returns the cached path for a grade and an image size. Grades outside the table give
            /// null, while type is used as an index as it is.
            /// </summary>
            public DownloadPath GetGradeImagePath(CardGrade grade, TYPE type)
            {
                if (null == gradeImagePathList)
                {
                    gradeImagePathList = new List<List<DownloadPath>>( );

                    // ConvertImageURL takes the grade's base URL and a variant name such as Large,
                    // so each grade yields three image URLs. ToImagePath then adds the theme type
                    // code and a per-variant suffix.
                    var gradeC_L = AssetPathControl.ConvertImageURL(model.gradeC, TYPE.Large.ToString());
                    var gradeC_S = AssetPathControl.ConvertImageURL(model.gradeC, TYPE.Small.ToString());
                    var gradeC_C = AssetPathControl.ConvertImageURL(model.gradeC, TYPE.Collection.ToString());
                    gradeImagePathList.Add(new List<DownloadPath>{
                        AssetPathControl.ToImagePath(gradeC_L, AssetPathControl.PATH_FOLDER_IMAGE_THEME_TYPE_GRADE, Code.ToString(), "c_l"),
                        AssetPathControl.ToImagePath(gradeC_S, AssetPathControl.PATH_FOLDER_IMAGE_THEME_TYPE_GRADE, Code.ToString(), "_c_s"),
                        AssetPathControl.ToImagePath(gradeC_C, AssetPathControl.PATH_FOLDER_IMAGE_THEME_TYPE_GRADE, Code.ToString(), "_c_c"),
                    });

                    var gradeB_L = AssetPathControl.ConvertImageURL(model.gradeB, TYPE.Large.ToString());
                    var gradeB_S = AssetPathControl.ConvertImageURL(model.gradeB, TYPE.Small.ToString());
                    var gradeB_C = AssetPathControl.ConvertImageURL(model.gradeB, TYPE.Collection.ToString());
                    gradeImagePathList.Add(new List<DownloadPath>{
                        AssetPathControl.ToImagePath(gradeB_L, AssetPathControl.PATH_FOLDER_IMAGE_THEME_TYPE_GRADE, Code.ToString(), "b_l"),
                        AssetPathControl.ToImagePath(gradeB_S, AssetPathControl.PATH_FOLDER_IMAGE_THEME_TYPE_GRADE, Code.ToString(), "b_s"),
                        AssetPathControl.ToImagePath(gradeB_C, AssetPathControl.PATH_FOLDER_IMAGE_THEME_TYPE_GRADE, Code.ToString(), "b_c"),
                    });

                    var gradeA_L = AssetPathControl.ConvertImageURL(model.gradeA, TYPE.Large.ToString());
                    var gradeA_S = AssetPathControl.ConvertImageURL(model.gradeA, TYPE.Small.ToString());
                    var gradeA_C = AssetPathControl.ConvertImageURL(model.gradeA, TYPE.Collection.ToString());
                    gradeImagePathList.Add(new List<DownloadPath>{
                        AssetPathControl.ToImagePath(gradeA_L, AssetPathControl.PATH_FOLDER_IMAGE_THEME_TYPE_GRADE, Code.ToString(), "_a_l"),
                        AssetPathControl.ToImagePath(gradeA_S, AssetPathControl.PATH_FOLDER_IMAGE_THEME_TYPE_GRADE, Code.ToString(), "_a_s"),
                        AssetPathControl.ToImagePath(gradeA_C, AssetPathControl.PATH_FOLDER_IMAGE_THEME_TYPE_GRADE, Code.ToString(), "_a_c"),
                    });

                    var gradeS_L = AssetPathControl.ConvertImageURL(model.gradeS, TYPE.Large.ToString());
                    var gradeS_S = AssetPathControl.ConvertImageURL(model.gradeS, TYPE.Small.ToString());
                    var gradeS_C = AssetPathControl.ConvertImageURL(model.gradeS, TYPE.Collection.ToString());
                    gradeImagePathList.Add(new List<DownloadPath>{
                        AssetPathControl.ToImagePath(gradeS_L, AssetPathControl.PATH_FOLDER_IMAGE_THEME_TYPE_GRADE, Code.ToString(), "_s_l"),
                        AssetPathControl.ToImagePath(gradeS_S, AssetPathControl.PATH_FOLDER_IMAGE_THEME_TYPE_GRADE, Code.ToString(), "_s_s"),
                        AssetPathControl.ToImagePath(gradeS_C, AssetPathControl.PATH_FOLDER_IMAGE_THEME_TYPE_GRADE, Code.ToString(), "_s_c"),
                    });

                    var gradeR_L = AssetPathControl.ConvertImageURL(model.gradeR, TYPE.Large.ToString());
                    var gradeR_S = AssetPathControl.ConvertImageURL(model.gradeR, TYPE.Small.ToString());
                    var gradeR_C = AssetPathControl.ConvertImageURL(model.gradeR, TYPE.Collection.ToString());
                    gradeImagePathList.Add(new List<DownloadPath>{
                        AssetPathControl.ToImagePath(gradeR_L, AssetPathControl.PATH_FOLDER_IMAGE_THEME_TYPE_GRADE, Code.ToString(), "_r_l"),
                        AssetPathControl.ToImagePath(gradeR_S, AssetPathControl.PATH_FOLDER_IMAGE_THEME_TYPE_GRADE, Code.ToString(), "_r_s"),
                        AssetPathControl.ToImagePath(gradeR_C, AssetPathControl.PATH_FOLDER_IMAGE_THEME_TYPE_GRADE, Code.ToString(), "_r_c"),
                    });
                }

                // The check uses the built list's count of five, so grade values outside 0 to 4
                // return null instead of throwing.
                int itemIndex = (int)grade;
                if (itemIndex < 0 || gradeImagePathList.Count <= itemIndex)
                    return null;

                return gradeImagePathList[(int)grade][(int)type];
            }

            /// <summary>
            /// 배경 이미지 경로.
            /// </summary>
            public DownloadPath BackgroundImagePath
            {
                get
                {
                    // Not cached when the image is empty, so each call checks the model again and
                    // returns null.
                    if (string.IsNullOrEmpty(model.backgroundImage)) return null;

                    if (null == backgroundImagePath)
                        backgroundImagePath = AssetPathControl.ToImagePath(model.backgroundImage, AssetPathControl.PATH_FOLDER_IMAGE_THEME_TYPE_BG, Code.ToString());

                    return backgroundImagePath;
                }
            }

            /// <summary>
            /// 배경 애니 이미지 경로.
            /// </summary>
            public List<DownloadPath> BackgroundAnimImagePath
            {
                get
                {
                    // Null when the record has no animation base; otherwise this builds a list of
                    // AnimationCount frames once.
                    if (string.IsNullOrEmpty(model.backgroundAnimation)) return null;

                    if (null == backgroundAnimImagePath)
                    {
                        backgroundAnimImagePath = new List<DownloadPath>();

                        for (int ii = 0; ii < AnimationCount; ii++)
                        {
                            // The frame number is the variant passed to ConvertImageURL and also
                            // the file suffix; e.g. frame 2 gets _2.
                            string imageURL = AssetPathControl.ConvertImageURL(model.backgroundAnimation, ii.ToString());
                            var bgAnimationImageItemPath = AssetPathControl.ToImagePath(imageURL, AssetPathControl.PATH_FOLDER_IMAGE_THEME_TYPE_BG_ANIM, Code.ToString(), string.Format(@"_{0}", ii.ToString()));
                            backgroundAnimImagePath.Add(bgAnimationImageItemPath);
                        }
                    }

                    return backgroundAnimImagePath;
                }
            }
            #endregion
        }
        #endregion

        #region Utility_Class
        /// <summary>
        /// The numeric values are the inner indexes of the grade path table, and the names are
        /// passed to ConvertImageURL, so renaming or reordering changes both.
        /// </summary>
        public enum TYPE
        {
            Large = 0,
            Small = 1,
            Collection = 2,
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
            // Closing first discards the old Map, so a second Open rebuilds from current storage.
            Close();

            IsOpened = true;

            // Each new Data registers its downloads while it is constructed, so this loop queues
            // every theme type's images; Add throws on a repeated key.
            Map = new Dictionary<short, Data>(Storage<short, ThemeTypeData>.Count);
            for (LinkedListNode<KeyValuePair<short, ThemeTypeData>> node = Storage<short, ThemeTypeData>.First; null != node; node = node.Next)
            {
                KeyValuePair<short, ThemeTypeData> entry = node.Value;

                Data data = new Data(entry.Value);

                Map.Add(entry.Key, data);
            }
        }

        /// <summary>
        /// 중지 및 해제.
        /// </summary>
        public static void Close()
        {
            // Does nothing when already closed, so the Close call inside Open is harmless.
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

            // Map is null while closed, so IsOpened is tested first; a closed control and an
            // unknown code both return null.
            if (IsOpened && Map.TryGetValue(code, out data))
                return data;

            return null;
        }
        #endregion
    }
}
