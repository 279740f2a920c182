/*
 * Store entry for diamonds that adds a price-symbol text to the base image and price.
 */
namespace com.quaretra.project.app.view.sub
{
	using Ext.Unity3D.UI;
	using UnityEngine;
	using UnityEngine.UI;

	public class DiamondStoreItem : StoreItem
	{
		[SerializeField]
		private Text priceSymbol;

		public new class Param : StoreItem.Param
		{
			public string priceSymbol;
			public bool isTapjoy;

			public override void Dispose()
			{
				base.Dispose();

				this.priceSymbol = null;
			}
		}

		protected override void OnRefresh()
		{
			Param p = (Param)paramBuffer;
			// The symbol field is optional, so the text is written only when it is assigned.
			if(priceSymbol != null)
				priceSymbol.text = p.priceSymbol;
		}
	}
}
