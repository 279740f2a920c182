/*
 * Store entry for inventory expansion that shows either the normal price block or a maximum-price
 * label.
 */
namespace com.quaretra.project.app.view.sub
{
	using Ext.Unity3D.UI;
	using UnityEngine;
	using UnityEngine.UI;

	public class InvenExpandStoreItem : StoreItem
	{
		[SerializeField]
		private GameObject objPrice;
		[SerializeField]
		private GameObject objPriceMax;
		[SerializeField]
		private Text textPriceMax;

		public new class Param : StoreItem.Param
		{
			public bool isPriceMax;
			public string priceMax;

			public override void Dispose()
			{
				base.Dispose();

				isPriceMax = false;
				priceMax = null;
			}
		}

		protected override void OnRefresh()
		{
			Param p = (Param)paramBuffer;
			objPrice.SetActive (false);
			objPriceMax.SetActive (false);
			// In the max case the max label is shown and the Button on this item's grandparent
			// transform is made non-interactable. Only this branch changes that button.
			if (p.isPriceMax) 
			{
				objPriceMax.SetActive (true);
				textPriceMax.text = p.priceMax;
				(base.transform.parent.parent.GetComponent<Button>()).interactable = false;
			} 
			else
			{
				objPrice.SetActive (true);
			}
		}
	}
}
