/*
 * Wraps each LeagueWeeklyInfoData row from storage in a Data object and keeps them in a map keyed
 * by the storage key. Open rebuilds the map from scratch by calling Close first. Find returns null
 * both when the control is closed and when the code is unknown.
 */
using System.Collections.Generic;
using UnityEngine;
using Ext.Unity3D;
using com.quaretra.project.app.util;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.storage;

namespace com.quaretra.project.app.control.contents {
	public class LeagueWeeklyInfoControl {

		private const string CLASSNAME	= "LeagueWeeklyInfoControl";

		//----------------------------------------------------------------------
		public static bool IsOpened { get; private set; }
		public static Dictionary<short, Data> Map { get; private set; }
		
		public static void Open () {
			Close ();
			IsOpened = true;
			Map = new Dictionary<short, Data> (Storage<short, LeagueWeeklyInfoData>.Count);
			var node = Storage<short, LeagueWeeklyInfoData>.First;
			while (node != null) {
				KeyValuePair<short, LeagueWeeklyInfoData> pair = node.Value;
				node = node.Next;
				Data data = new Data (pair.Value);
				// Add throws if the storage yields the same key twice.
				Map.Add (pair.Key, data);
			}
		}
		
		public static void Close () {
			if (IsOpened) {
				IsOpened = false;
				Map = null;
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

		//-----------------------------------------------------------------------------
		public class Data {
			public Data (LeagueWeeklyInfoData model) {
				this.model = model;
			}
			//---
			private LeagueWeeklyInfoData model;
			public short Code {
				get {
					return model.code;
				}
			}
			public string ClassName {
				get {
					// The stored value is a locale key, resolved again on each read so it follows
					// the current language.
					return LocaleControl.GetString (model.className);
				}
			}
			public Color32 ClassColor {
				get {
					// Converted from the stored value on each read.
					return model.classColor.ToColor32 ();
				}
			}
			public string TipImageUrl {
				get {
					return model.tipImage;
				}
			}
			public short Degrade {
				get {
					return model.degrade;
				}
			}
			public short Promote {
				get {
					return model.promote;
				}
			}
		}
	}
}
