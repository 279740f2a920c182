/*
 * Shows the final weekly league standing: the class trophy and name, the player's own rank, the
 * promote and degrade counts, and one RankingItem row per entry in itemParams. The rows are laid
 * out through ListRows with itemHeight spacing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D.UI;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// 週間リーグの最終順位. クラスのトロフィーと名前、自分の順位、昇格・降格の人数と順位の行.
	/// </summary>
	public class LeagueRankingPopup : Popup
	{
		public class Params : Popup.Params
		{
			public int trophyIndex;
			public string className;
			/// <summary>
			/// 0 から数えた自分の順位.
			/// </summary>
			public int myRank;
			public short promote;
			public short degrade;
			public List<RankingItem.Params> itemParams;
		}

		[SerializeField] private SpritesComponent trophySprites;
		[SerializeField] private Image trophy;
		[SerializeField] private Text className;
		[SerializeField] private Text myRank;
		[SerializeField] private Text promote;
		[SerializeField] private Text degrade;
		[SerializeField] private RankingItem itemTemplate;
		[SerializeField] private float itemHeight = 120;

		/// <summary>
		/// Rows that ListRows creates stay in this list across builds and are reused rather than
		/// recreated.
		/// </summary>
		private List<RankingItem> items = new List<RankingItem>();

		protected override void OnBuild()
		{
			base.OnBuild();

			Params p = (Params)paramBuffer;

			trophy.sprite = trophySprites.GetSprite(p.trophyIndex);
			className.text = p.className;
			// myRank counts from 0, so a value of 0 is shown as "1".
			myRank.text = (p.myRank + 1).ToString();
			promote.text = p.promote.ToString();
			degrade.text = p.degrade.ToString();

			// A null list counts as zero rows. Rows left from a longer earlier build are hidden;
			// for example, 10 rows before and 4 now hides rows 4 to 9.
			int count = (null != p.itemParams ? p.itemParams.Count : 0);
			for (int i = 0; i < count; i++)
			{
				ListRows.Row(itemTemplate, items, i, itemHeight).Refresh(p.itemParams[i]);
			}
			ListRows.HideFrom(items, count);
		}
	}
}
