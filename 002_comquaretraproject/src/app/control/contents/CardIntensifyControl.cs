/*
 * Builds an in-memory table of card intensify rates and prices from the storage file and answers
 * lookups either by raw codes or by grade and level pairs. Open walks the storage list and, for
 * each stored row, builds an inner dictionary of 30 Items keyed 0 to 29, one per grade-level
 * column. GetCode turns a grade and level into that same 0 to 29 number, and the grade-based Find
 * overloads use it for both the outer and the inner key. Every lookup returns null before Open and
 * after Close.
 */
using System;
using System.Collections.Generic;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;
using CardIntensifyDataFile = com.quaretra.project.client.storage.Storage<short, com.quaretra.project.client.model.asset.CardIntensifyData>;

namespace com.quaretra.project.app.control.contents {

	public class CardIntensifyControl {
		const string CLASSNAME = "CardIntensifyControl";

		public static bool IsOpened { get; private set; }
		public static Dictionary<Int16, Dictionary<Int16, Item>> Map { get; private set; }

		/// <summary>
		/// Open starts with Close, so a second Open rebuilds Map from the current storage instead
		/// of adding to it. IsOpened is already true while rows are added, so a duplicate storage
		/// key makes Map.Add throw with the control left half built.
		/// </summary>
		public static void Open() {
			Close();

			IsOpened = true;
			Map = new Dictionary<Int16, Dictionary<Int16, Item>>(CardIntensifyDataFile.Count);

			var node = CardIntensifyDataFile.First;
			while (node != null) {
				var kv = node.Value;
				node = node.Next;

				var items = new Dictionary<Int16, Item>();

				var model = kv.Value;
				// Inner keys run C1 to C5, then B, A and S with five levels each, then R1 to R10,
				// and they must stay in step with GetCode. For example, B3 is stored at 5 + 2 = 7.
				items.Add((Int16)0, new Item(model.C1, model.C1Price));
				items.Add((Int16)1, new Item(model.C2, model.C2Price));
				items.Add((Int16)2, new Item(model.C3, model.C3Price));
				items.Add((Int16)3, new Item(model.C4, model.C4Price));
				items.Add((Int16)4, new Item(model.C5, model.C5Price));

				items.Add((Int16)5, new Item(model.B1, model.B1Price));
				items.Add((Int16)6, new Item(model.B2, model.B2Price));
				items.Add((Int16)7, new Item(model.B3, model.B3Price));
				items.Add((Int16)8, new Item(model.B4, model.B4Price));
				items.Add((Int16)9, new Item(model.B5, model.B5Price));

				items.Add((Int16)10, new Item(model.A1, model.A1Price));
				items.Add((Int16)11, new Item(model.A2, model.A2Price));
				items.Add((Int16)12, new Item(model.A3, model.A3Price));
				items.Add((Int16)13, new Item(model.A4, model.A4Price));
				items.Add((Int16)14, new Item(model.A5, model.A5Price));

				items.Add((Int16)15, new Item(model.S1, model.S1Price));
				items.Add((Int16)16, new Item(model.S2, model.S2Price));
				items.Add((Int16)17, new Item(model.S3, model.S3Price));
				items.Add((Int16)18, new Item(model.S4, model.S4Price));
				items.Add((Int16)19, new Item(model.S5, model.S5Price));

				items.Add((Int16)20, new Item(model.R1, model.R1Price));
				items.Add((Int16)21, new Item(model.R2, model.R2Price));
				items.Add((Int16)22, new Item(model.R3, model.R3Price));
				items.Add((Int16)23, new Item(model.R4, model.R4Price));
				items.Add((Int16)24, new Item(model.R5, model.R5Price));
				items.Add((Int16)25, new Item(model.R6, model.R6Price));
				items.Add((Int16)26, new Item(model.R7, model.R7Price));
				items.Add((Int16)27, new Item(model.R8, model.R8Price));
				items.Add((Int16)28, new Item(model.R9, model.R9Price));
				items.Add((Int16)29, new Item(model.R10, model.R10Price));

				Map.Add(kv.Key, items);
			}
		}

		public static void Close() {
			if (IsOpened) {
				IsOpened = false;
				Map = null;
			}
		}

		/// <summary>
		/// Returns the whole 30-entry column dictionary for one stored row, or null when the
		/// control is closed or the code is absent.
		/// </summary>
		public static Dictionary<Int16, Item> Find(Int16 code) {
			Dictionary<Int16, Item> items;
			return IsOpened && Map.TryGetValue(code, out items) ? items : null;
		}

		/// <summary>
		/// This is a two-step lookup that returns null if either the row code or the column subCode
		/// is missing.
		/// </summary>
		public static Item Find(Int16 code, Int16 subCode) {
			if (IsOpened) {
				var items = Find(code);
				Item item;
				if (items != null && items.TryGetValue(subCode, out item)) return item;
			}
			return null;
		}

		public static Dictionary<Int16, Item> Find(CardGrade grade, Int16 level) {
			if (IsOpened) {
				var code = GetCode(grade, level);
				if (code != -1) return Find(code);
			}
			return null;
		}

		/// <summary>
		/// Both grade-level pairs are converted before the lookup. For example, (C, 1, B, 2) gives
		/// code 0 and subCode 6, so the result is Map[0][6].
		/// </summary>
		public static Item Find(CardGrade grade, Int16 level, CardGrade subGrade, Int16 subLevel) {
			if (IsOpened) {
				var code = GetCode(grade, level);
				if (code != -1) {
					var subCode = GetCode(subGrade, subLevel);
					if (subCode != -1) return Find(code, subCode);
				}
			}
			return null;
		}

		/// <summary>
		/// The switch key is the enum member name followed by the level, so it matches only when
		/// the CardGrade names are these single letters. For example, grade A with level 3 gives
		/// "A3", which maps to 12. Levels outside 1 to 5, or 1 to 10 for R, give -1, and the Find
		/// overloads treat -1 as not found.
		/// </summary>
		public static Int16 GetCode(CardGrade grade, Int16 level) {
			switch (string.Format("{0}{1}", grade, level)) {
				case "C1": return (Int16)0;
				case "C2": return (Int16)1;
				case "C3": return (Int16)2;
				case "C4": return (Int16)3;
				case "C5": return (Int16)4;
				case "B1": return (Int16)5;
				case "B2": return (Int16)6;
				case "B3": return (Int16)7;
				case "B4": return (Int16)8;
				case "B5": return (Int16)9;
				case "A1": return (Int16)10;
				case "A2": return (Int16)11;
				case "A3": return (Int16)12;
				case "A4": return (Int16)13;
				case "A5": return (Int16)14;
				case "S1": return (Int16)15;
				case "S2": return (Int16)16;
				case "S3": return (Int16)17;
				case "S4": return (Int16)18;
				case "S5": return (Int16)19;
				case "R1": return (Int16)20;
				case "R2": return (Int16)21;
				case "R3": return (Int16)22;
				case "R4": return (Int16)23;
				case "R5": return (Int16)24;
				case "R6": return (Int16)25;
				case "R7": return (Int16)26;
				case "R8": return (Int16)27;
				case "R9": return (Int16)28;
				case "R10": return (Int16)29;
				default: return (Int16)(-1);
			}
		}

		/// <summary>
		/// Find returns the same Item instance on every call, so a caller that changes Rate or
		/// Price changes it for all later lookups until the next Open.
		/// </summary>
		public class Item {
			public Item(double rate, int price) {
				Rate = rate;
				Price = price;
			}

			public double Rate { get; set; }
			public int Price { get; set; }
		}
	}
}
