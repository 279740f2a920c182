/*
 * Shows two ranking rows after a rank swap, the upper one from highItemParams and the lower one
 * from lowItemParams, each filled once in OnBuild.
 */
using UnityEngine;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// 順位が入れ替わった知らせ. 上に自分、下に追い越した相手.
	/// </summary>
	public class LeagueRankingReversalPopup : Popup
	{
		public class Params : Popup.Params
		{
			public RankingItem.Params highItemParams;
			public RankingItem.Params lowItemParams;
		}

		[SerializeField] private RankingItem highItem;
		[SerializeField] private RankingItem lowItem;

		protected override void OnBuild()
		{
			base.OnBuild();

			Params p = (Params)paramBuffer;

			highItem.Refresh(p.highItemParams);
			lowItem.Refresh(p.lowItemParams);
		}
	}
}
