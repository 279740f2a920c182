/*
 * Shows the card intensify panel: a header, a fixed list of material slots, a probability, and
 * Recommend and Try buttons. Refresh picks the Try button's colors and sweep state from isRCard
 * and isMaxLevel, and tints the probability by isLow. Clicks on material slots, Recommend and Try
 * become EVENT values through DoEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Ext.String;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{
	public class InvenCardIntensifyView : View
	{
		#region refresh

		/// <summary>
		/// Pair of tints for the Try button's box and price box.
		/// </summary>
		[Serializable]
		private class ButtonColor
		{
			public Color32 boxColor;
			public Color32 priceBoxColor;
		}

		/// <summary>
		/// A struct, so Refresh gets a copy. The materialParams list is still shared by reference
		/// and is null in a default-constructed value.
		/// </summary>
		public struct Params
		{
			public string header;

			public string btnRecommendText;
			public string btnTryText;

			public int price;

			public List<InvenMaterialView.Params> materialParams;

			public bool isRCard;
			public bool isMaxLevel;
			public string probabilityHeader;
			public string probability;
			public bool isLow;
		}

		[SerializeField] private Text header;

		[SerializeField] private List<InvenMaterialView> materialList;

		[SerializeField] private Text probabilityHeader;
		[SerializeField] private Text probability;

		[SerializeField] private ButtonCache btnRecommend;
		[SerializeField] private ButtonCache btnTry;

		[SerializeField] private Color32 probabilityLow;
		[SerializeField] private Color32 probabilityHigh;

		[SerializeField] private ButtonColor ratiningColor;
		[SerializeField] private ButtonColor upgradeColor;
		[SerializeField] private ButtonColor powerupColor;

		public List<InvenMaterialView> MaterialList { get { return materialList; } }

		public void Refresh(Params p)
		{
			header.text = p.header;

			// Indexes p.materialParams by slot, so it needs at least materialList.Count entries.
			for (int i = 0; i < materialList.Count; ++i)
			{
				materialList[i].Refresh(p.materialParams[i]);
			}

			// R cards use the ratiningColor tints and sweep on, with the probability tinted by
			// isLow.
			if (p.isRCard)
			{
				probabilityHeader.text = p.probabilityHeader;
				probability.color = p.isLow ? probabilityLow : probabilityHigh;

				btnTry.Box.color = ratiningColor.boxColor;
				btnTry.PriceBox.color = ratiningColor.priceBoxColor;
				btnTry.IsSweep = true;
			}
			else
			{
				// Other cards get a trailing space after the header, so "X" becomes "X ".
				probabilityHeader.text = string.Format("{0} ", p.probabilityHeader);

				// Below max level the button uses powerupColor and the probability follows isLow.
				// At max level it uses upgradeColor and the probability is always probabilityHigh.
				if (p.isMaxLevel == false)
				{
					btnTry.Box.color = powerupColor.boxColor;
					btnTry.PriceBox.color = powerupColor.priceBoxColor;
					probability.color = p.isLow ? probabilityLow : probabilityHigh;
				}
				else
				{
					btnTry.Box.color = upgradeColor.boxColor;
					btnTry.PriceBox.color = upgradeColor.priceBoxColor;
					probability.color = probabilityHigh;
				}

				btnTry.IsSweep = false;
			}

			probability.text = p.probability;
			btnRecommend.Text = p.btnRecommendText;
			btnTry.Text = p.btnTryText;

			// The price is formatted through ToCommaSeparatedStringI after the labels are set.
			btnTry.Price = p.price.ToCommaSeparatedStringI();
		}

		#endregion

		#region event

		public enum EVENT
		{
			Material,
			Recommend,
			Try,
		}

		#endregion

		#region event button listener

		public void OnMaterial(GameObject go)
		{
			DoEvent<EVENT>(EVENT.Material, go);
		}

		public void OnRecommend()
		{
			DoEvent<EVENT>(EVENT.Recommend);
		}

		public void OnTry()
		{
			DoEvent<EVENT>(EVENT.Try);
		}

		#endregion
	}
}
