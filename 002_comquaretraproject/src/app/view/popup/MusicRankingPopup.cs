/*
 * Shows a ranking popup. OnBuild fills the album view from musicParam, then fills one row per
 * itemParams entry from the template and hides the rows past the list's end. A row click reaches
 * OnItemClicked, which passes the clicked GameObject to itemClickedCallback only while the popup
 * is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// 楽曲のランキング. 曲のアルバムと、順位ごとの行(行の名前は一覧での番号). 行を押すと itemClickedCallback に行を渡す.
	/// </summary>
	public class MusicRankingPopup : Popup
	{
		public class Params : Popup.Params
		{
			public AlbumItemView.Params musicParam;
			/// <summary>
			/// null の項目は行を隠す(番号は一覧の位置のまま).
			/// </summary>
			public RankingItem.Params[] itemParams;
			public Action<MusicRankingPopup, GameObject> itemClickedCallback;
		}

		[SerializeField] private AlbumItemView album;
		[SerializeField] private MusicRankingItem itemTemplate;
		[SerializeField] private float itemHeight = 120;

		private List<MusicRankingItem> items = new List<MusicRankingItem>();

		protected override void OnBuild()
		{
			base.OnBuild();

			Params p = (Params)paramBuffer;

			album.Refresh(p.musicParam, false);

			int count = (null != p.itemParams ? p.itemParams.Length : 0);
			for (int i = 0; i < count; i++)
			{
				MusicRankingItem item = ListRows.Row(itemTemplate, items, i, itemHeight);
				// A null entry still takes its row index, so the rows after it keep their
				// positions in the list.
				if (null == p.itemParams[i])
				{
					item.gameObject.SetActive(false);
					continue;
				}
				item.SetItem(p.itemParams[i], OnItemClicked);
			}
			ListRows.HideFrom(items, count);
		}

		private void OnItemClicked(GameObject go)
		{
			Params p = (Params)paramBuffer;
			// Checking IsOpened drops clicks that arrive after the popup has closed.
			if (IsOpened && null != p.itemClickedCallback)
			{
				p.itemClickedCallback(this, go);
			}
		}
	}
}
