/*
 * Shows the card being sold, with its reflection, and the sale price as text with a leading plus
 * sign. The number is formatted by the ToCommaSeparatedStringI extension.
 */
using com.quaretra.project.app.view.sub;
using Ext.String;
using UnityEngine;
using UnityEngine.UI;

namespace com.quaretra.project.app.view.popup {
	public class CardSellPopup : Popup {

		public class Params : Popup.Params {
			public CardLargeView.Params cardParam;
			public int price;
		}

		[SerializeField] private CardLargeView card;
		[SerializeField] private Text price;

		protected override void OnBuild() {
			base.OnBuild();

			Params param = (Params) paramBuffer;

			card.Refresh(param.cardParam);
			card.ShowReflection();
			price.text = string.Format("+{0}", param.price.ToCommaSeparatedStringI());
		}
	}
}
