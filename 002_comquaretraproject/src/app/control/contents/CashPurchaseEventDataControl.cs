/*
 * Caches cash purchase event rows from the storage file as Data wrappers keyed by code. Callers
 * can fetch one event by code, or every event tied to one diamond store code. Each Data registers
 * its product image for download as soon as it is built. It also carries a PaymentCount that
 * IsValid compares with the row's buy limit while inside the display term.
 */
using System;
using System.Collections.Generic;
using Ext.Unity3D.Cdn;
using UnityEngine;
using com.quaretra.project.app.util;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;
using CashPurchaseEventDataFile = com.quaretra.project.client.storage.Storage<short, com.quaretra.project.client.model.asset.CashPurchaseEventData>;

namespace com.quaretra.project.app.control.contents {

	public class CashPurchaseEventDataControl {
		const string CLASSNAME = "CashPurchaseEventDataControl";

		public static bool IsOpened { get; private set; }
		public static Dictionary<Int16, Data> Map { get; private set; }

		public static void Open() {
			Close();

			IsOpened = true;
			Map = new Dictionary<Int16, Data>(CashPurchaseEventDataFile.Count);

			var node = CashPurchaseEventDataFile.First;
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

		public static Data GetData(Int16 code) {
			Data data;
			// Codes of zero or below are rejected here even if storage holds them.
			return IsOpened && 0 < code && Map.TryGetValue(code, out data) ? data : null;
		}

		/// <summary>
		/// Scans every event linearly. It returns an empty array when nothing matches, and null
		/// when the control is closed or diamondCode is negative.
		/// </summary>
		public static Data[] GetDataWithDiamondCode(Int16 diamondCode) {
			if (IsOpened && 0 <= diamondCode) {
				var dataList = new List<Data>();
				var e = Map.GetEnumerator();
				while (e.MoveNext()) {
					// An entry that throws is logged and skipped so that one bad row does not stop
					// the scan.
					try {
						var data = e.Current.Value;
						if (data.DiamondStoreCode == diamondCode) dataList.Add(data);
					} catch (Exception ex) {
						Debug.LogWarning(ex);
					}
				}
				return dataList.ToArray();
			}
			return null;
		}

		public class Data {
			CashPurchaseEventData model;

			WWWFile.DownloadPath productImagePath;

			public Data(CashPurchaseEventData model) {
				this.model = model;
				PaymentCount = 0;
				// Reading ProductImagePath here builds and caches the path before it is registered
				// with AssetControl.
				AssetControl.AddDownloadPath(ProductImagePath);
			}

			public Int16 Code { get { return model.code; } }
			public ItemCategory PaymentType { get { return model.paymentCategory; } }
			public Int16 DiamondStoreCode { get { return model.diamondStoreCode; } }
			public Int16 BuyCount { get { return model.buyCount; } }
			public Term DisplayTerm { get { return TypeUtility.ToTerm(model, (Int32)EventTermType.Display, -60); } }

			public WWWFile.DownloadPath ProductImagePath {
				get {
					if (productImagePath == null) productImagePath = AssetPathControl.ToImagePath(model.productImage, AssetPathControl.PATH_FOLDER_IMAGE_CASH_PURCHASE_EVENT, Code.ToString());
					return productImagePath;
				}
			}

			public int PaymentCount { get; set; }

			/// <summary>
			/// For example, with BuyCount 3 an event stays valid inside its term while PaymentCount
			/// is 0 to 2, and stops being valid at 3.
			/// </summary>
			public bool IsValid(DateTime time) { return DisplayTerm.Contains(time) && PaymentCount < BuyCount; }
		}
	}
}
