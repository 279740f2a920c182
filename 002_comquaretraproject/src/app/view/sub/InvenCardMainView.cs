/*
 * Shows a card's main info page: birthday, debut and debut-album rows, plus Change and Intensify
 * buttons. Refresh sets the Intensify button's color, label, clickability and sweep from isRCard
 * and isMaxLevel, and the Change label from isEquip. Clicks become EVENT values through DoEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{
	public class InvenCardMainView : View
	{
		#region refresh

		[SerializeField] private Text birthdayHeader;
		[SerializeField] private Text birthday;

		[SerializeField] private Text debutHeader;
		[SerializeField] private Text debut;

		[SerializeField] private Text debutAlbumHeader;
		[SerializeField] private Text debutAlbum;

		[SerializeField] private ButtonCache btnChange;
		[SerializeField] private ButtonCache btnIntensify;

		[SerializeField] private Color32 ratingUpColor;
		[SerializeField] private Color32 upgradeColor;
		[SerializeField] private Color32 powerUpColor;

		public class Params
		{
			public string birthdayHeader;
			public string birthday;
			public string debutHeader;
			public string debut;
			public string debutAlbumHeader;
			public string debutAlbum;

			public bool isRCard;
			public bool isMaxLevel;

			public bool isEquip;

			public string btnMaxLevelText;
			public string btnRatingUpText;
			public string btnUpgradeText;
			public string btnPowerUpText;

			public string btnEquipText;
			public string btnUnequipText;
		}

		public void Refresh(Params p)
		{
			birthdayHeader.text = p.birthdayHeader;
			birthday.text = p.birthday;

			debutHeader.text = p.debutHeader;
			debut.text = p.debut;

			debutAlbumHeader.text = p.debutAlbumHeader;
			debutAlbum.text = p.debutAlbum;

			// R cards always use ratingUpColor with sweep. At max level they show btnMaxLevelText
			// and the button is disabled; otherwise they show btnRatingUpText and it is enabled.
			if (p.isRCard)
			{
				btnIntensify.Box.color = ratingUpColor;
				btnIntensify.Text = p.isMaxLevel ? p.btnMaxLevelText : p.btnRatingUpText;
				btnIntensify.Interactable = !p.isMaxLevel;
				btnIntensify.IsSweep = true;
			}
			else
			{
				// Other cards stay clickable. Max level shows the upgrade color and text; below
				// max level shows the power-up ones.
				if (p.isMaxLevel)
				{
					btnIntensify.Box.color = upgradeColor;
					btnIntensify.Text = p.btnUpgradeText;
				}
				else
				{
					btnIntensify.Box.color = powerUpColor;
					btnIntensify.Text = p.btnPowerUpText;
				}
				btnIntensify.Interactable = true;
				btnIntensify.IsSweep = false;
			}

			// An equipped card gets the unequip label and an unequipped card gets the equip label.
			btnChange.Text = p.isEquip ? p.btnUnequipText : p.btnEquipText; 
		}

		#endregion

		#region event

		public enum EVENT
		{
			Change,
			Intensify,
		}

		#endregion

		#region event button listener

		public void OnChange()
		{
			DoEvent<EVENT>(EVENT.Change);
		}

		public void OnIntensify()
		{
			DoEvent<EVENT>(EVENT.Intensify);
		}

		#endregion
	}
}
