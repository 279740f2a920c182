/*
 * Shows a leader card change for a player: face, nickname, score, and the previous and new leader
 * cards. All of these are copied from Params once in OnBuild, and the popup has no controls of its
 * own.
 */
using UnityEngine;
using UnityEngine.UI;
using Ext.String;
using Ext.Unity3D.Cdn;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// 週間リーグの代表カードが替わった知らせ. 顔とニックネーム、スコア、前と新しい代表カード.
	/// </summary>
	public class LeagueLeaderCardPopup : Popup
	{
		public class Params : Popup.Params
		{
			public WWWFile.DownloadPath profilePath;
			public string nickname;
			public int score;
			public CardSmallView.Params prevCardParams;
			public CardSmallView.Params nextCardParams;
		}

		[SerializeField] private Profile profile;
		[SerializeField] private Text nickname;
		[SerializeField] private Text score;
		[SerializeField] private CardSmallView prevCard;
		[SerializeField] private CardSmallView nextCard;

		protected override void OnBuild()
		{
			base.OnBuild();

			Params p = (Params)paramBuffer;

			profile.UpdateFace(p.profilePath);
			nickname.text = p.nickname;
			score.text = p.score.ToCommaSeparatedStringI(3);
			prevCard.Refresh(p.prevCardParams);
			nextCard.Refresh(p.nextCardParams);
		}
	}
}
