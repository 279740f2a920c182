using System;

namespace com.quaretra.project.app.view.ingame
{
	/// <summary>
	/// The gems (special notes) of the coming play, as the loading filled them: one item per slot,
	/// slot 0 normal, 1 special, 2 and 3 the two event gems. Instance is never null; with nothing
	/// loaded it holds no items.
	/// </summary>
	[Serializable]
	public class IngameLoadingGemData
	{
		private static IngameLoadingGemData instance;

		public static IngameLoadingGemData Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new IngameLoadingGemData();
				}
				return instance;
			}
		}

		[Serializable]
		public class Item
		{
			public bool isActive;
			public int slot;
			/// <summary>
			/// The animation number (from 0) of each of the twelve note animations of the gem.
			/// </summary>
			public int[] animation;
			public int iconEffectType;
		}

		public Item[] Items = new Item[0];

		/// <summary>
		/// The active item of a gem type (its slot), or null.
		/// </summary>
		public Item Find(int type)
		{
			for (int i = 0; i < Items.Length; i++)
			{
				if (Items[i].isActive && Items[i].slot == type)
				{
					return Items[i];
				}
			}
			return null;
		}
	}
}
