/*
 * Wraps every IntensifyTimeData entry from storage in a Data object and exposes the entries by
 * short code through Map and as a sequence through DisplayList. Open clears previous state, sizes
 * both collections to the storage count, fills them in the storage's enumeration order, and then
 * sets IsLoaded. Close resets both flags and drops the collections. GetData needs a prior Open,
 * because Map is null otherwise.
 */
using Ext.Collection.AntiGC;
using System.Collections.Generic;
namespace com.quaretra.project.app.control.contents
{
    public class IntensifyTimeDataControl
    {
        public class Data
        {
            public Data(client.model.asset.IntensifyTimeData asset)
            {
                Asset = asset;
            }
            #region [field & property]
            public client.model.asset.IntensifyTimeData Asset
            {
                get;
                private set;
            }
            public Term DisplayTerm
            {
                get
                {
                    // Computed from the asset on every access, with nothing cached.
                    return app.util.TypeUtility.ToTerm(Asset, 5, -5);
                }
            }
            #endregion
        }
        private const string CLASSNAME = "IntensifyTimeDataControl";
        #region [field & property]
        public static bool IsOpened
        {
            get;
            private set;
        }
        public static bool IsLoaded
        {
            get;
            private set;
        }
        #endregion
        #region [public method]
        public static void Open()
        {
            Close();
            
            IsOpened = true;
            // Using the storage count as capacity lets both collections be filled without
            // regrowing.
            int capacity = client.storage.Storage<short, client.model.asset.IntensifyTimeData>.Count;
            #region [create field]
            Map = new Dictionary<short, Data>(capacity);
            DisplayList = new FastArray<Data>(capacity);
            #endregion
            #region [setup field]
            foreach (var pair in client.storage.Storage<short, client.model.asset.IntensifyTimeData>.KeyValues)
            {
                var data = new Data(pair.Value);
                Map.Add(pair.Key, data);
                DisplayList.Add(data);
            }
            #endregion
            // Set only after both collections are fully populated, so a true IsLoaded means Map
            // and DisplayList are complete.
            IsLoaded = true;
        }
        public static void Close()
        {
            if (IsOpened)
            {
                IsOpened = false;
                IsLoaded = false;
                #region [dispose field]
                Map = null;
                DisplayList = null;
                #endregion
            }
        }
        public static Dictionary<short, Data> Map
        {
            get;
            private set;
        }
        public static FastArray<Data> DisplayList
        {
            get;
            private set;
        }
        #endregion
        #region [public  method]
        public static Data GetData(short code)
        {
            // Negative codes return null without a lookup in Map; any other code not present in
            // Map also yields null.
            if (0 > code)
            {
                return null;
            }
            
            Data rv;
            if( Map.TryGetValue( code, out rv) )
            {
                return rv;
            }
            return null;
        }
        #endregion
    }
}
