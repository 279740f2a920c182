/*
 * Store entry that shows either a normal or a premium card pack. It uses pack index and reflection
 * values from its own Param subtype.
 */
namespace com.quaretra.project.app.view.sub
{
	using Ext.Unity3D.Cdn;
	using Ext.Unity3D.UI;
	using UnityEngine;
	using UnityEngine.UI;

	public class CardPackStoreItem : StoreItem
	{
		[SerializeField]
		private CardPackView normalPack;
		[SerializeField]
		private CardPackView premiumPack;

		public new class Param : StoreItem.Param
		{
			public bool isNormal;
			public bool isReflection;
			/// <summary>
			/// Dispose resets this to -1 rather than 0.
			/// </summary>
			public int packIndex;

			public override void Dispose()
			{
				base.Dispose();

				this.isNormal = false;
				this.isReflection = false;
				this.packIndex = -1;
			}
		}

		public override StoreItem.Param GetParam()
		{
			return base.GetParam();
		}

		/// <summary>
		/// paramBuffer is cast to this class's Param, so Refresh must be given a
		/// CardPackStoreItem.Param. Both pack views are hidden first, so a reused item shows only
		/// the pack chosen this time.
		/// </summary>
		protected override void OnRefresh()
		{
			Param p = (Param)paramBuffer;
			normalPack.gameObject.SetActive (false);
			premiumPack.gameObject.SetActive (false);
			if(p.isNormal)
			{
				normalPack.gameObject.SetActive (true);
				normalPack.Refresh(p.packIndex, p.isReflection);
			}
			else 
			{
				premiumPack.gameObject.SetActive (true);
				premiumPack.Refresh(p.packIndex, p.isReflection);
			}
		}
	}
}
