/*
 * Shows details of a selected inventory card: the large card, names, stats, theme, and either an
 * equipped icon or a sell button. Refresh hides the stat panel when statParams is null. The sell
 * click becomes EVENT.Sell through DoEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using Ext.String;
using Ext.Unity3D;
using Ext.Unity3D.UI;
using Ext.Unity3D.Cdn;

namespace com.quaretra.project.app.view.sub
{
	public class InvenCardSelectView : View
	{
		#region refresh

		[SerializeField] private CardLargeView card;

		[SerializeField] private Text groupName;
		[SerializeField] private Text artistName;

		[SerializeField] private CardStatInfoView stat;

		[SerializeField] private Text themeHeader;
		[SerializeField] private Text themeName;
		[SerializeField] private CardThemeInfoView theme;

		[SerializeField] private Image equipIcon;
		[SerializeField] private ButtonCache btnSell;

		public class Params
		{
			public CardLargeView.Params cardParams;

			public string groupName;
			public string artistName;

			public CardStatInfoView.Params statParams;
			public int deltaScore;
			public int deltaEnergy;

			public string themeHeader;
			public string themeName;
			public CardThemeInfoView.Params themeParams;

			public bool isEquip;
			public bool isSell;
		}

		public void Refresh(Params p)
		{
			card.Refresh(p.cardParams);

			groupName.text = p.groupName;
			artistName.text = p.artistName;

			// A member with no card equipped has no stats (GetCardStatInfoViewData gives null), so the panel hides.
			stat.gameObject.SetActive(null != p.statParams);
			if (null != p.statParams)
				stat.Refresh(p.statParams, p.deltaScore, p.deltaEnergy);

			themeHeader.text = p.themeHeader;
			themeName.text = p.themeName;
			theme.Refresh(p.themeParams);

			// isEquip wins over isSell: an equipped card shows the icon and never the sell button,
			// even when isSell is set. With both false, both are hidden.
			if (p.isEquip)
			{
				equipIcon.gameObject.SetActive(true);
				btnSell.gameObject.SetActive(false);
			}
			else if (p.isSell)
			{
				equipIcon.gameObject.SetActive(false);
				btnSell.gameObject.SetActive(true);
			}
			else
			{
				equipIcon.gameObject.SetActive(false);
				btnSell.gameObject.SetActive(false);
			}
		}

		#endregion

		#region event

		public enum EVENT
		{
			Sell,
		}

		#endregion

		#region event button listener

		/// <summary>
		/// The given GameObject is passed on unchanged with the Sell event.
		/// </summary>
		public void OnSell(GameObject go)
		{
			DoEvent<EVENT>(EVENT.Sell, go);
		}

		#endregion
	}
}
