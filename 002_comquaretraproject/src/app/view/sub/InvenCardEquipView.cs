/*
 * Shows the confirmation screen for equipping a card: the large card, group and artist names,
 * stats, theme info, and Equip and Cancel buttons. Their clicks become EVENT values through
 * DoEvent. Refresh hands each nested Params to its sub-view unchanged, so those sub-views decide
 * how null or empty values display.
 */
using UnityEngine;
using UnityEngine.UI;
using Ext.String;
using Ext.Unity3D;
using Ext.Unity3D.UI;
using Ext.Unity3D.Cdn;

namespace com.quaretra.project.app.view.sub
{
	public class InvenCardEquipView : View
	{
		#region refresh

		[SerializeField] private CardLargeView card;

		[SerializeField] private Text groupName;
		[SerializeField] private Text artistName;

		[SerializeField] private CardStatInfoView stat;

		[SerializeField] private Text themeHeader;
		[SerializeField] private Text themeName;
		[SerializeField] private CardThemeInfoView theme;

		[SerializeField] private ButtonCache btnEquip;
		[SerializeField] private ButtonCache btnCancel;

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

			public string btnEquipText;
			public string btnCancelText;
		}

		public void Refresh(Params p)
		{
			card.Refresh(p.cardParams);

			groupName.text = p.groupName;
			artistName.text = p.artistName;

			// deltaScore and deltaEnergy go to the stat view together with statParams.
			stat.Refresh(p.statParams, p.deltaScore, p.deltaEnergy);

			themeHeader.text = p.themeHeader;
			themeName.text = p.themeName;
			theme.Refresh(p.themeParams);

			// Only the button labels are set here; the buttons stay as they are.
			btnEquip.Text = p.btnEquipText;
			btnCancel.Text = p.btnCancelText;
		}

		#endregion

		#region event

		public enum EVENT
		{
			Cancel,
			Equip,
		}

		#endregion

		#region event button listener

		public void OnCancel()
		{
			DoEvent<EVENT>(EVENT.Cancel);
		}

		public void OnEquip()
		{
			DoEvent<EVENT>(EVENT.Equip);
		}

		#endregion
	}
}
