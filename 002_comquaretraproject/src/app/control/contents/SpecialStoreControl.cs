/*
 * Builds a static catalog of special store entries from the loaded SpecialStoreData storage, keyed
 * by short code, and derives from it a display list of entries whose display term contains the
 * current time, ordered by Index. Open must run first: it drops any previous state, fills Map and
 * builds DisplayList, while Find, UpdateDisplayList, Increase and GetDataList return early or null
 * while closed. Each Data wraps one model record and keeps its action count, day count, open time
 * and availability in UserControl.Prefs under keys built from its code. Increase bumps action
 * counts on displayed entries, and GetDataList filters them by IsValid and sorts them for
 * presentation.
 */
using System;
using System.Collections.Generic;
using com.quaretra.project.client.model.type;
using Ext.Collection.AntiGC;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.storage;
using com.quaretra.project.app.util;
using static Ext.Unity3D.Cdn.WWWFile;

namespace com.quaretra.project.app.control.contents
{
    public class SpecialStoreControl
    {
		private const string CLASSNAME = "SpecialStoreControl";

        #region "Property : public"
        public static bool IsOpened { get; private set; }
        /// <summary>
        /// Code to entry lookup, rebuilt by every Open and set to null by Close.
        /// </summary>
        public static Dictionary<short, Data> Map { get; private set; }
        /// <summary>
        /// Holds the entries whose display term contained the time of the last rebuild, in
        /// ascending Index order.
        /// </summary>
        public static FastArray<Data> DisplayList { get; private set; }

        #endregion

        #region "Method : public static"
        public static void Open()
        {
            // Close is a no-op when not open, so Open can always call it to discard a previous Map
            // before rebuilding.
            Close();

            IsOpened = true;

            // Capacity is preset to the storage count; Map.Add throws ArgumentException if a code
            // repeats.
            Map = new Dictionary<short, Data>(Storage<short, SpecialStoreData>.Count);
            var node = Storage<short, SpecialStoreData>.First;
            while(null != node)
            {
                var pair = node.Value;
                // The node is advanced before the pair is used, so the walk moves from First
                // through each Next until it reaches null.
                node = node.Next;
                var modelData = pair.Value;
                // The Data constructor registers the product image download path with
                // AssetControl, so every Open registers each entry's path.
                var data = new Data(modelData);
                Map.Add(pair.Key, data);
            }

            UpdateDisplayList();
        }
        public static void Close()
        {
            if(!IsOpened)
            {
                return;
            }

            IsOpened = false;

            Map = null;
        }
        public static Data Find(short code)
        {
            Data data;
            // IsOpened is tested first, which keeps the lookup from touching Map after Close has
            // nulled it.
            if(IsOpened && Map.TryGetValue(code, out data))
            {
                return data;
            }

            // 값이 없다.
            return null;
        }
        public static void UpdateDisplayList()
        {
            if(!IsOpened)
            {
                return;
            }

            // Values are copied into a list because dictionary enumeration order is not defined
            // and the list has to be sorted.
            var list = new List<Data>();
            foreach(var pair in Map)
            {
                try
                {
                    list.Add(pair.Value);
                }
                catch(Exception e)
                {
                    UnityEngine.Debug.LogWarning(e);
                }
            }

            // Orders by ascending Index; List.Sort is unstable, so entries with equal Index have
            // no guaranteed relative order.
            list.Sort((Data l, Data r) =>
            {
                return l.Index < r.Index ? -1 : l.Index > r.Index ? 1 : 0;
            });

            // One snapshot of the current time is taken so every entry is judged against the same
            // instant.
            var now = TimeControl.CurrentTime;
            // The capacity list.Count is an upper bound, since entries outside their term are not
            // added.
            DisplayList = new FastArray<Data>(list.Count);
            for(int i=0; i<list.Count; i++)
            {
                try
                {
                    var data = list[i];
                    if(data.IsDisplayed(now))
                    {
                        DisplayList.Add(data);
                    }
                    
                }
                catch(Exception e)
                {
                    // A failure on one entry is logged with its position in the sorted list and
                    // skipped, so the remaining entries are still checked.
                    UnityEngine.Debug.LogWarning(e);
                    UnityEngine.Debug.LogWarning("IDX:" + i);
                }
            }
        }

        public static void Increase(PrintSight sight, ActionType actionType)
        {
            if(!IsOpened)
            {
                return;
            }

            // The loop touches only entries in DisplayList that match both the given sight and
            // action type.
            var now = TimeControl.CurrentTime;
            for(int i=0; i<DisplayList.Count; i++)
            {
                var data = DisplayList[i];
                if(null != data
                && data.PrintSight == sight
                && data.ActionType == actionType)
                {
                    var day = data.OpenTime.Day;
                    // This compares the day-of-month values. If the stored OpenTime falls on day 5
                    // and now falls on day 6, OpenTime becomes now, both counters go to 0, and the
                    // increment below leaves ActionCount at 1.
                    if(now.Day != day)
                    {
                        data.OpenTime = now;
                        data.ActionCount = 0;
                        data.DayCount = 0;
                    }
                    // The setter writes the incremented value straight to prefs.
                    ++data.ActionCount;
                }
            }
        }

        public static List<Data> GetDataList()
        {
            if(!IsOpened)
            {
                // Returns null when closed and an empty list when open with no valid entry, so
                // callers can tell the two apart.
                return null;
            }

            var list = new List<Data>();
            for(int i=0; i<DisplayList.Count; i++)
            {
                var data = DisplayList[i];
                if(!data.IsValid)
                {
                    continue;
                }

                list.Add(data);
            }

            // Sorts by PrintSight, then ActionType, then Code, all ascending.
            list.Sort(delegate(Data l, Data r)
            {
                return l.PrintSight > r.PrintSight ? 1
                    : l.PrintSight < r.PrintSight ? -1
                    : l.ActionType > r.ActionType ? 1
                    : l.ActionType < r.ActionType ? -1
                    : l.Code > r.Code ? 1
                    : l.Code < r.Code ? -1
                    : 0;
            });
            return list;
        }
        #endregion

        #region "SubClass"
        public class Data
        {
            private SpecialStoreData model;
            /// <summary>
            /// DateNone is a sentinel meaning the open time has not been loaded from prefs yet.
            /// </summary>
            private System.DateTime openTime = Ext.SystemExtension.DateNone;

            /// <summary>
            /// Each image path is built on first request and then cached for that language branch.
            /// </summary>
            private DownloadPath productImagePathKo = null;
            private DownloadPath productImagePathEn = null;
            private DownloadPath productImagePathJp = null;

            public Data(SpecialStoreData model)
            {
                this.model = model;

                // The path is evaluated here with the language active at construction time.
                AssetControl.AddDownloadPath(ProductImagePath);
            }
            #region "Property : public"
            public short Code{ get{ return model.code; } }
            public string Sku{ get{ return model.sku; } }
            public double Price{ get{ return model.price; } }
            public int Quantity{ get{ return model.quantity; } }
            public int BonusQuantity{ get{ return model.bonusQuantity; } }
            public Term DisplayTerm{ get{ return TypeUtility.ToTerm(model, 5, -5); } }
            public int Index{ get{ return model.index; } }
            /// <summary>
            /// The locale key is resolved on every read, so the text follows the current language.
            /// </summary>
            public string Subject{ get{ return LocaleControl.GetString(model.subject); } }
            public string Description{ get{ return LocaleControl.GetString(model.description); } }
            public string DetailDescription{ get{ return LocaleControl.GetString(model.detailDescription); } }
            public PrintSight PrintSight{ get{ return model.printSight; } }
            public ActionType ActionType{ get{ return model.actionType; } }
            public short MaxActionCount{ get{ return model.actionCount; } }
            public short MaxDayCount{ get{ return model.dayCount; } }
            public string AnalyticsData{ get{ return model.analyticsData; } }
            public string CurrencyCode{ get{ return model.currencyCode; } }
            #endregion      

            #region "Property : public and user prefs"
            public int ActionCount{
                get
                {
                    // Every read and write goes to prefs under a key built from Code; an unset key
                    // reads as 0.
                    return UserControl.Prefs.GetInt(string.Format("special_store_action_{0}", Code), 0);
                }

                set
                {
                    UserControl.Prefs.SetInt(string.Format("special_store_action_{0}", Code), value);
                }
            }

            public int DayCount
            {
                get
                {
                    return UserControl.Prefs.GetInt(string.Format("special_store_day_{0}", Code), 0);
                }

                set
                {
                    UserControl.Prefs.SetInt(string.Format("special_store_day_{0}", Code), value);
                }
            }

            public DateTime OpenTime
            {
                get
                {
                    // On first read, the open time is loaded from a prefs string of Unix
                    // milliseconds. If none is stored, the current time is used instead. Either
                    // way the value is assigned through the setter, which caches it and writes it
                    // back, so later reads return that first-access time. long.Parse throws if the
                    // stored text is not numeric.
                    if(openTime == Ext.SystemExtension.DateNone)
                    {
                        var str = UserControl.Prefs.GetString(string.Format("special_store_open_time_{0}", Code), null);
                        if(string.IsNullOrEmpty(str))
                        { 
                            str = TimeControl.CurrentTime.DateTimeToUnixTimeMs().ToString();
                        }
                        OpenTime = TimeExtension.MsToDateTime(long.Parse(str));
                    }
                    return openTime;
                }

                set
                {
                    // An unchanged value returns early so prefs are not rewritten.
                    if(openTime == value)
                    {
                        return;
                    }

                    openTime = value;

                    long time = openTime.DateTimeToUnixTimeMs();
                    UserControl.Prefs.SetString(string.Format("special_store_open_time_{0}", Code), time.ToString());
                }
            }
            #endregion

            public DownloadPath ProductImagePath
            {
                get
                {
                    // The URL conversion runs on every read, but its result is used only when the
                    // cache for the chosen branch is still empty.
                    var path = AssetPathControl.ConvertImageURL(model.productImage, LocaleControl.LanguageBuiltInType.ToString());
                    // Korean builds and caches a "_ko" path; every other language shares the "_jp"
                    // cache.
                    if(LocaleControl.LanguageBuiltInType == Language.koKR)
                    {
                        if(null == productImagePathKo)
                        {
                            productImagePathKo = AssetPathControl.ToImagePath(path, AssetPathControl.PATH_FOLDER_IMAGE_STORE_SPECIAL, Code.ToString(), "_ko");
                        }
                        return productImagePathKo;
                    }
                    else
                    {
                        if(null == productImagePathJp)
                        {
                            productImagePathJp = AssetPathControl.ToImagePath(path, AssetPathControl.PATH_FOLDER_IMAGE_STORE_SPECIAL, Code.ToString(), "_jp");
                        }
                        return productImagePathJp;
                    }
                }
            }

            public bool IsValid
            {
                get
                {
                    // 일수 제한
                    if(DayCount >= MaxDayCount)
                    {
                        return false;
                    }

                    // 행동 제한
                    if(ActionCount < MaxActionCount)
                    {
                        return false;
                    }

                    // 이용 가능
                    return true;
                }
            }
            public bool IsAvailable
            {
                get
                {
                    // An unset key defaults to 1, so an entry counts as available until false is
                    // stored; values are kept as 1 or 0.
                    return UserControl.Prefs.GetInt(string.Format("special_store_available_{0}", Code), 1) == 1;
                }

                set
                {
                    UserControl.Prefs.SetInt(string.Format("special_store_available_{0}", Code), (value) ? 1 : 0);
                }
            }
            public bool IsDisplayed(DateTime now)
            {
                // DisplayTerm is rebuilt from the model on each call before the containment test.
                return DisplayTerm.Contains(now);
            }
        }
        #endregion
    }
}
