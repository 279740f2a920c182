/*
 * Shows one card-book group in detail. OnBuild sets the emblem, name, grade and level status,
 * next-grade image and point text once. An EnhancedScroller then lists one row per theme through
 * this delegate. Each row's card slots come from eventCallback. A card click goes to
 * onClickEventHandler and a row's receive button to onClickReciptCallback, both only while the
 * popup is open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D.Cdn;
using Ext.Unity3D.UI;
using EnhancedUI.EnhancedScroller;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// カードブックのグループ詳細. エンブレムと名前、グレードとレベル、次のグレード、ポイントとテーマごとの行
	/// (CardBookDetailCellView). カードを押すと onClickEventHandler、行の受け取りボタンで onClickReciptCallback.
	/// </summary>
	public class CardBookDetailPopup : Popup, IEnhancedScrollerDelegate
	{
		public class Params : Popup.Params
		{
			public WWWFile.DownloadPath emblemPath;
			public string groupName;
			public float gauge;
			public int grade;
			public bool isRGrade;
			public int gradeNext;
			public int level;
			public bool isMaxLevel;
			/// <summary>
			/// 「ポイント / 次のポイント」
			/// </summary>
			public string count;
			public int themeCount;
			public int memberCount;
			public CardBookDetailCellView.EventCallback eventCallback;
			public Action<CardBookDetailPopup, CardCollectionView> onClickEventHandler;
			public Action<CardBookDetailPopup> onClickReciptCallback;
		}

		[SerializeField] private Emblem emblem;
		[SerializeField] private Text groupName;
		[SerializeField] private CardBookStatusView status;
		[SerializeField] private SpritesComponent gradeSprites;
		[SerializeField] private Image gradeNext;
		[SerializeField] private Text count;
		[SerializeField] private EnhancedScroller themeScroller;
		[SerializeField] private CardBookDetailCellView cellViewPrefab;
		[SerializeField] private float cellHeaderSize = 80;
		[SerializeField] private float cardRowSize = 142;
		[SerializeField] private int cardColumnCount = 6;

		protected override void OnBuild()
		{
			base.OnBuild();

			Params p = (Params)paramBuffer;

			emblem.UpdateEmblem(p.emblemPath, Emblem.DIRECTION.Center);
			groupName.text = p.groupName;

			// A new status Param is built on each build and filled from the popup's Params before
			// the status view redraws.
			CardBookStatusView.Param statusParam = new CardBookStatusView.Param();
			statusParam.grade = p.grade;
			statusParam.gauge = p.gauge;
			statusParam.isRGrade = p.isRGrade;
			statusParam.level = p.level;
			statusParam.isMaxLevel = p.isMaxLevel;
			status.Refresh(statusParam);

			// gradeNext picks a sprite from gradeSprites by index.
			gradeNext.sprite = gradeSprites.GetSprite(p.gradeNext);
			count.text = p.count;

			themeScroller.Delegate = this;
			themeScroller.ReloadData(0f);
		}

		/// <summary>
		/// 見えている行を描き直す(カードが増えたとき).
		/// </summary>
		protected override void OnRefresh()
		{
			themeScroller.RefreshActiveCellViews();
		}

		#region IEnhancedScrollerDelegate

		public int GetNumberOfCells(EnhancedScroller scroller)
		{
			return ((Params)paramBuffer).themeCount;
		}

		public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
		{
			// Every row gets the same height from memberCount, whatever its index. For example, 7
			// members in 6 columns give 2 card rows, so the height is 80 + 2 × 142 = 364.
			return cellHeaderSize + Mathf.Ceil(((Params)paramBuffer).memberCount / (float)cardColumnCount) * cardRowSize;
		}

		public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
		{
			CardBookDetailCellView cell = (CardBookDetailCellView)scroller.GetCellView(cellViewPrefab);
			cell.name = dataIndex.ToString();
			// eventCallback is called here once to count the row's cards, then handed to SetItem
			// as well.
			cell.dataIndex = dataIndex;
			// テーマのカードごとに一枠 (一人のメンバーのカードが複数のこともある)
			cell.SetItem(((Params)paramBuffer).eventCallback(cell, dataIndex).cardParam.Count, ((Params)paramBuffer).eventCallback, (card) =>
			{
				// Params are read at click time, so the callbacks of the latest build are used.
				Params p = (Params)paramBuffer;
				if (IsOpened && null != p.onClickEventHandler)
				{
					p.onClickEventHandler(this, card);
				}
			}, () =>
			{
				Params p = (Params)paramBuffer;
				if (IsOpened && null != p.onClickReciptCallback)
				{
					p.onClickReciptCallback(this);
				}
			});
			return cell;
		}

		#endregion
	}
}
