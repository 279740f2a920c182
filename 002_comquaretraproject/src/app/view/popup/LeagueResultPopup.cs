/*
 * Shows a weekly league promotion or demotion: face, nickname, rank, and the old and new class,
 * each as a trophy and a name. All of it is set once in OnBuild, with the isPromote flag choosing
 * which banner appears.
 */
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D.Cdn;
using Ext.Unity3D.UI;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// 週間リーグの昇格・降格. 顔とニックネーム、順位、前と新しいクラス(トロフィーと名前).
	/// </summary>
	public class LeagueResultPopup : Popup
	{
		public class Params : Popup.Params
		{
			public WWWFile.DownloadPath profilePath;
			public string nickname;
			/// <summary>
			/// 1 から数えた順位.
			/// </summary>
			public int rank;
			public bool isPromote;
			public int leagueTrophyIndex;
			public string leagueClassName;
			public int updateTrophyIndex;
			public string updateClassName;
		}

		[SerializeField] private Profile profile;
		[SerializeField] private Text nickname;
		[SerializeField] private Text rank;
		[SerializeField] private UICache promoteBase;
		[SerializeField] private UICache degradeBase;
		[SerializeField] private SpritesComponent trophySprites;
		[SerializeField] private Image leagueTrophy;
		[SerializeField] private Text leagueClassName;
		[SerializeField] private Image updateTrophy;
		[SerializeField] private Text updateClassName;

		protected override void OnBuild()
		{
			base.OnBuild();

			Params p = (Params)paramBuffer;

			profile.UpdateFace(p.profilePath);
			nickname.text = p.nickname;
			// rank already counts from 1 and is shown as is, unlike LeagueRankingPopup's myRank.
			rank.text = p.rank.ToString();
			// Exactly one of the two bases is shown, chosen by isPromote.
			promoteBase.gameObject.SetActive(p.isPromote);
			degradeBase.gameObject.SetActive(!p.isPromote);
			// Both trophies index the same sprite set, so the two indices refer to the same list.
			leagueTrophy.sprite = trophySprites.GetSprite(p.leagueTrophyIndex);
			leagueClassName.text = p.leagueClassName;
			updateTrophy.sprite = trophySprites.GetSprite(p.updateTrophyIndex);
			updateClassName.text = p.updateClassName;
		}
	}
}
