/*
 * Store entry for recommended items that can show a purchase count, a time-limit header, a detail
 * button and a sold-out state. Remaining-time text is written separately through
 * RefreshRemainingTime.
 */
namespace com.quaretra.project.app.view.sub
{
	using Ext.Unity3D.UI;
	using UnityEngine;
	using UnityEngine.UI;
	
	public class RecommendStoreItem : StoreItem
	{
		public enum EVENT
		{
			Detail,
		}
		
		[SerializeField]
		private GameObject objTimeLimit;
		[SerializeField]
		private Text headerTimeLimit;
		[SerializeField]
		private Text textTimeLimit;
		[SerializeField]
		private GameObject objCount;
		[SerializeField]
		private Text textCount;
		[SerializeField]
		private ButtonCache btnDetail;
		[SerializeField]
		private GameObject objSoldOut;
		
		public new class Param : StoreItem.Param
		{
			public bool isCount;
			public string count;
			public bool isSoldout;
			public bool isTimeLimit;
			public string timeLimitHeader;
			/// <summary>
			/// When set, OnRefresh returns at once and leaves the item's previous display
			/// unchanged.
			/// </summary>
			public bool igonre = false;
		}
		
		public ButtonCache BtnDetail { get { return btnDetail; } }
		
		protected override void OnRefresh()
		{
			Param p = (Param)paramBuffer;
			if(p.igonre) return;

			// Everything is reset to the available look first, so a reused item drops any dimming
			// or overlays from an earlier refresh.
			Interactable(true);
			rawImageBox.SetAlpha(1);
			rawImageBox.gameObject.SetActive (true);
			textPrice.SetAlpha(1);
			textPrice.gameObject.SetActive (true);
			objSoldOut.SetActive (false);
			objTimeLimit.SetActive (false);
			objCount.SetActive (false);
			if(p.isCount)
			{
				objCount.SetActive (true);
				textCount.text = p.count;
			}
			headerTimeLimit.SetAlpha(1);
			textTimeLimit.gameObject.SetActive (true);
			if(p.isTimeLimit)
			{
				objTimeLimit.SetActive (true);
				headerTimeLimit.text = p.timeLimitHeader;
			}
			btnDetail.gameObject.SetActive (true);

			// Sold out is applied last and overrides the rest. The grandparent Button is disabled,
			// the image, price and header are dimmed to 0.6 alpha, and the count is hidden even
			// when isCount is set.
			if(p.isSoldout)
			{
				Interactable(false);
				rawImageBox.SetAlpha(0.6f);
				textPrice.SetAlpha(0.6f);
				headerTimeLimit.SetAlpha(0.6f);
				objSoldOut.SetActive (true);
				objCount.SetActive (false);
			}
		}

		/// <summary>
		/// Reaches the Button two transform levels up, so the item must sit under a parent whose
		/// parent has a Button component.
		/// </summary>
		private void Interactable(bool value)
		{
			(base.transform.parent.parent.GetComponent<Button>()).interactable = value;
		}

		public void RefreshRemainingTime(string text)
		{
			textTimeLimit.text = text;
		}
		
		public void OnClick(GameObject go)
		{
			DoEvent<EVENT>(EVENT.Detail, go);
		}
	}
}
