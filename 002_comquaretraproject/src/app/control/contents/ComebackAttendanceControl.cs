/*
 * Loads comeback attendance rows from the storage file into Data objects keyed by code, each
 * holding the reward items of its row. Data turns the seven icon type, icon, quantity and locale
 * name column groups into PackageItem objects. It keeps only those that PackageItem reports as
 * valid, so Item can hold fewer than seven entries, still in column order.
 */
using System;
using System.Collections.Generic;
using com.quaretra.project.app.control.contents.model;
using com.quaretra.project.app.util;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.storage;
using ComebackAttendanceDataFile = com.quaretra.project.client.storage.Storage<short, com.quaretra.project.client.model.asset.ComebackAttendanceData>;

namespace com.quaretra.project.app.control.contents {

	public class ComebackAttendanceControl {
		const string CLASSNAME = "ComebackAttendanceControl";

		public static bool IsOpened { get; private set; }
		public static Dictionary<Int16, Data> Map { get; private set; }

		public static void Open() {
			Close();

			// 데이터 구조를 불러온다.
			IsOpened = true;
			// Capacity is sized from the storage count. A duplicate storage key makes Map.Add
			// throw after IsOpened is already true.
			Map = new Dictionary<Int16, Data>(ComebackAttendanceDataFile.Count);

			var node = ComebackAttendanceDataFile.First;
			while (node != null) {
				var kv = node.Value;
				node = node.Next;

				var data = new Data(kv.Value);
				Map.Add(kv.Key, data);
			}
		}

		public static void Close() {
			if (IsOpened) {
				IsOpened = false;
				Map = null;
			}
		}

		/// <summary>
		/// Returns null when the control is closed or the code is unknown.
		/// </summary>
		public static Data Find(Int16 code) {
			Data data;
			return IsOpened && Map.TryGetValue(code, out data) ? data : null;
		}

		public class Data {
			ComebackAttendanceData model;

			public Data(ComebackAttendanceData model) {
				this.model = model;

				Item = new List<PackageItem>();
				AddItem(this.model.iconType1, this.model.icon1, this.model.quantity1, this.model.localeName1);
				AddItem(this.model.iconType2, this.model.icon2, this.model.quantity2, this.model.localeName2);
				AddItem(this.model.iconType3, this.model.icon3, this.model.quantity3, this.model.localeName3);
				AddItem(this.model.iconType4, this.model.icon4, this.model.quantity4, this.model.localeName4);
				AddItem(this.model.iconType5, this.model.icon5, this.model.quantity5, this.model.localeName5);
				AddItem(this.model.iconType6, this.model.icon6, this.model.quantity6, this.model.localeName6);
				AddItem(this.model.iconType7, this.model.icon7, this.model.quantity7, this.model.localeName7);
			}

			public List<PackageItem> Item { get; private set; }

			/// <summary>
			/// Nullable columns are passed to PackageItem unchanged, so the rule for which slots
			/// count as empty is decided by PackageItem.IsValid.
			/// </summary>
			void AddItem(Int16? iconType, Int16? icon, Int32? quantity, Int32 localeName) {
				var item = new PackageItem(iconType, icon, quantity, localeName);
				if (item.IsValid) Item.Add(item);
			}
		}
	}
}
