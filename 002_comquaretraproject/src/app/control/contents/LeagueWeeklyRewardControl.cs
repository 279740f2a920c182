/*
 * Wraps each LeagueWeeklyRewardData row from storage in a Data object and keeps them in a map
 * keyed by the storage key. Open rebuilds the map by calling Close first, and Close drops it. Find
 * returns null both when the control is closed and when the code is unknown.
 */
using System.Collections.Generic;
using Ext.Collection.AntiGC;
using Ext.Unity3D;
using com.quaretra.project.app.util;
using com.quaretra.project.client;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;

namespace com.quaretra.project.app.control.contents {
	public class LeagueWeeklyRewardControl {

		private const string CLASSNAME	= "LeagueWeeklyRewardControl";

		//----------------------------------------------------------------------
		public static bool IsOpened { get; private set; }
		public static Dictionary<short, Data> Map { get; private set; }
		
		public static void Open () {
			Close ();
			IsOpened = true;
			Map = new Dictionary<short, Data> (Storage<short, LeagueWeeklyRewardData>.Count);
			var node = Storage<short, LeagueWeeklyRewardData>.First;
			while (node != null) {
				KeyValuePair<short, LeagueWeeklyRewardData> pair = node.Value;
				node = node.Next;
				Data data = new Data (pair.Value);
				// Add throws if the storage yields the same key twice.
				Map.Add (pair.Key, data);
			}
		}

		/// <summary>
		/// Checking IsOpened first avoids reading Map after Close has set it to null.
		/// </summary>
		public static Data Find (short code) {
			if (IsOpened) {
				Data data;
				if (Map.TryGetValue (code, out data)) {
					return data;
				}
			}
			return null;
		}

		/// <summary>
		/// Repeated calls do nothing.
		/// </summary>
		public static void Close () {
			if (IsOpened) {
				IsOpened = false;
				Map = null;
			}
		}
		
		//-----------------------------------------------------------------------------
		public class Data {
			/// <summary>
			/// Keeps the row itself; each property reads from it on access.
			/// </summary>
			public Data (LeagueWeeklyRewardData model) {
				this.model = model;
			}
			//---
			private LeagueWeeklyRewardData model;
			public short Code {
				get {
					return model.code;
				}
			}
			public LeagueWeeklyClass LeagueClass {
				get {
					return model.leagueClass;
				}
			}
			public int Grade {
				get {
					return model.grade;
				}
			}
			public int Quantity {
				get {
					return model.quantity;
				}
			}
			public ItemCategory ItemType {
				get {
					return model.itemCategory;
				}
			}
		}
	}
}
