/*
 * Tells the player how many headphones they receive, shows the promote and degrade counts, and
 * lists ranking rows built from itemParams.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ext.String;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// 追い越した人数分のヘッドホンの知らせ. もらう数と、昇格・降格の人数と週間順位の行.
	/// </summary>
	public class GiveHeadphonePopup : Popup
	{
		public class Params : Popup.Params
		{
			public int headphone;
			public short promote;
			public short degrade;
			/// <summary>
			/// null の項目は行を隠す.
			/// </summary>
			public RankingItem.Params[] itemParams;
		}

		[SerializeField] private Text headphone;
		[SerializeField] private Text promote;
		[SerializeField] private Text degrade;
		[SerializeField] private RankingItem itemTemplate;
		[SerializeField] private float itemHeight = 120;

		private List<RankingItem> items = new List<RankingItem>();

		protected override void OnBuild()
		{
			base.OnBuild();

			Params p = (Params)paramBuffer;

			headphone.text = string.Format("+{0}", p.headphone.ToCommaSeparatedStringI());
			promote.text = p.promote.ToString();
			degrade.text = p.degrade.ToString();

			// A null itemParams array counts as 0 rows.
			int count = (null != p.itemParams ? p.itemParams.Length : 0);
			for (int i = 0; i < count; i++)
			{
				RankingItem item = ListRows.Row(itemTemplate, items, i, itemHeight);
				// A null entry still takes row i and hides it, so later entries keep their own
				// indices.
				if (null == p.itemParams[i])
				{
					item.gameObject.SetActive(false);
					continue;
				}
				item.Refresh(p.itemParams[i]);
			}
			// Rows kept from an earlier, longer build are passed to HideFrom from index count.
			ListRows.HideFrom(items, count);
		}
	}
}
