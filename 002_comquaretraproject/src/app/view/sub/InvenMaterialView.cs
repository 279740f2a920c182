/*
 * Shows one material slot. When card data is present, it shows the card with its score and energy.
 * When it is absent, it shows an empty frame whose tint and marker follow the enabled flag, plus
 * an optional effect.
 */
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D;

namespace com.quaretra.project.app.view.sub
{
	public class InvenMaterialView : View
	{
		public struct Params
		{
			public bool isEffect;
			public bool isEnabled;
			public int score;
			public int energy;
			public CardSmallView.Params cardParams;
		}

		[SerializeField]
		private Image empty;

		[SerializeField]
		private GameObject effect;

		[SerializeField]
		private GameObject enabled;

		[SerializeField]
		private GameObject scoreBase;
		[SerializeField]
		private Text score;

		[SerializeField]
		private GameObject energyBase;
		[SerializeField]
		private Text energy;

		[SerializeField]
		private CardSmallView card;

		[SerializeField]
		private Color32 enabledColor;

		[SerializeField]
		private Color32 disabledColor;

		public void Refresh(Params p)
		{
			// A null cardParams means an empty slot. In the filled branch the effect object is not
			// touched, so it keeps whatever the last empty-slot call set.
			if (p.cardParams != null)
			{
				empty.gameObject.SetActive(false);
				enabled.SetActive(false);

				scoreBase.SetActive(true);
				score.text = p.score.ToString();

				energyBase.SetActive(true);
				energy.text = p.energy.ToString();

				card.gameObject.SetActive(true);
				card.Refresh(p.cardParams);
			}
			else
			{
				empty.gameObject.SetActive(true);
				effect.SetActive(p.isEffect);
				if (p.isEnabled)
				{
					enabled.SetActive(true);
					// The empty frame's tint comes from the inspector colors for the enabled and
					// disabled states.
					empty.color = enabledColor;
				}
				else
				{
					enabled.SetActive(false);
					empty.color = disabledColor;
				}

				scoreBase.SetActive(false);
				energyBase.SetActive(false);

				card.gameObject.SetActive(false);
			}
		}
	}
}
