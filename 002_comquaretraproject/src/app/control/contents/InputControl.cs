/*
 * Registers allowed input character ranges with InputFieldExt from InputCharRangeData rows, whose
 * min and max are hex strings. Open calls Close first, so ranges are cleared rather than added
 * twice.
 */
using System;
using System.Collections.Generic;
using Ext.Collection.AntiGC;
using Ext.Unity3D.UI.Input;
using com.quaretra.project.app.util;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.storage;

namespace com.quaretra.project.app.control.contents {

	public static class InputControl {
		private const string CLASSNAME = "InputControl";
		//---
		public static bool IsOpened { get; private set; }
		//---
		public static void Open () {
			Close ();
			IsOpened = true;
			//---
			if (Storage<short, InputCharRangeData>.IsOpened) {
				var node = Storage<short, InputCharRangeData>.First;
				while (node != null) {
					KeyValuePair<short, InputCharRangeData> pair = node.Value;
					node = node.Next;
					// Base-16 parse, e.g. "AC00" gives 44032; text that is not hex throws.
					var min = Convert.ToInt32(pair.Value.min, 16);
					var max = Convert.ToInt32(pair.Value.max, 16);
					// Rows with a zero bound or with min above max are skipped.
					if(min == 0 || max == 0 || min > max)
						continue;
					InputFieldExt.AddVaildDataRange(min, max);
				}
			}
		}
		//---
		public static void Close () {
			if (IsOpened) {
				IsOpened = false;
				// Only clears ranges when Open has run.
				InputFieldExt.ClearVaildData();
			}
		}
	}

}
