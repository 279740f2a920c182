/*
 * A card book scene view that exposes its parts to a controller and fills its texts. SetOthers
 * shows another user's face, header and name. SetBest sets the best entry's texts and refreshes
 * its status bar. SetCollection formats the collected count. The three button handlers pass their
 * GameObject to DoEvent with the matching EVENT value, so a press wired to OnAllCard raises
 * EVENT.AllCard.
 */
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D.UI;
using Ext.Unity3D.Cdn;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.scene
{
	/// <summary>
	/// 図鑑のシーン
	/// ・自分の図鑑ならヘッダー、他人の図鑑ならその人のプロフィール (OthersBase)
	/// ・ベスト図鑑 (状態バー付き)、収集数、グループの一覧
	/// ・インベントリ、全カード、ベスト図鑑のボタン
	/// </summary>
	public class CardBookView : SceneView
	{
		public enum EVENT
		{
			Inventory,
			AllCard,
			BestCardBook,
		}

		[SerializeField] private Animation anim;
		[SerializeField] private CardBookGroupView groupView;
		[SerializeField] private ButtonCache btnAllCard;
		[SerializeField] private ButtonCache btnInventory;
		[SerializeField] private UICache header;
		[SerializeField] private UICache othersBase;
		[SerializeField] private Profile othersProfile;
		[SerializeField] private Text othersHeader;
		[SerializeField] private Text othersName;
		[SerializeField] private Text bestMessage;
		[SerializeField] private Text bestName;
		[SerializeField] private CardBookStatusView bestStatus;
		[SerializeField] private Text collectionMessage;
		[SerializeField] private Text collectionCount;

		/// <summary>
		/// The view never switches between Header and OthersBase itself; whoever holds these
		/// accessors chooses which to show.
		/// </summary>
		public Animation Anim { get { return anim; } }
		public CardBookGroupView GroupView { get { return groupView; } }
		public ButtonCache BtnAllCard { get { return btnAllCard; } }
		public ButtonCache BtnInventory { get { return btnInventory; } }
		public UICache Header { get { return header; } }
		public UICache OthersBase { get { return othersBase; } }

		public void SetOthers(WWWFile.DownloadPath profilePath, string header, string name)
		{
			othersProfile.UpdateFace(profilePath);
			othersHeader.text = header;
			othersName.text = name;
		}

		public void SetBest(string message, string name, CardBookStatusView.Param status)
		{
			bestMessage.text = message;
			bestName.text = name;
			bestStatus.Refresh(status);
		}

		/// <summary>
		/// countFormat は {0} に集めた数、{1} に全部の数を入れる
		/// </summary>
		public void SetCollection(string message, string countFormat, int count, int maxCount)
		{
			collectionMessage.text = message;
			// With the format "{0}/{1}", a count of 12 and 40 in total gives "12/40"; a format
			// without {1} simply leaves maxCount out.
			collectionCount.text = string.Format(countFormat, count, maxCount);
		}

		public void OnInventory(GameObject go) { DoEvent(EVENT.Inventory, go); }
		public void OnAllCard(GameObject go) { DoEvent(EVENT.AllCard, go); }
		public void OnBestCardBook(GameObject go) { DoEvent(EVENT.BestCardBook, go); }
	}
}
