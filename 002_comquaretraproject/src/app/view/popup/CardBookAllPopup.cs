/*
 * Lists every card-book group as one scroller row. EnhancedScroller asks this popup for the row
 * count, each row's height and its cell view. Row heights and card slots come from
 * cardCountByGroupList by row index, and a card click is passed on with the row's data index while
 * the popup is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// カードブックの全カード. グループごとの行(CardBookAllCellView)にそのグループのカードを並べる. カードを押すと
	/// onClickEventHandler にカードと行の番号を渡す.
	/// </summary>
	public class CardBookAllPopup : Popup, IEnhancedScrollerDelegate
	{
		public class Params : Popup.Params
		{
			public int allCount;
			/// <summary>
			/// グループごとのカード数(行の番号順).
			/// </summary>
			public List<int> cardCountByGroupList;
			public CardBookAllCellView.EventCallback eventCallback;
			public Action<CardBookAllPopup, CardCollectionView, int> onClickEventHandler;
		}

		[SerializeField] private EnhancedScroller groupScroller;
		[SerializeField] private CardBookAllCellView cellViewPrefab;
		[SerializeField] private float cellHeaderSize = 100;
		[SerializeField] private float cardRowSize = 137;
		[SerializeField] private int cardColumnCount = 9;

		protected override void OnBuild()
		{
			base.OnBuild();

			groupScroller.Delegate = this;
			// Gives the scroller this delegate and rebuilds every row with the scroll at its
			// start.
			groupScroller.ReloadData(0f);
		}

		/// <summary>
		/// 見えている行を描き直す(カードが増えたとき).
		/// </summary>
		protected override void OnRefresh()
		{
			groupScroller.RefreshActiveCellViews();
		}

		private int CardCount(int dataIndex)
		{
			List<int> list = ((Params)paramBuffer).cardCountByGroupList;
			// A missing list, or a row past its end, counts as 0 cards, which gives a header-only
			// row.
			return (null != list && dataIndex < list.Count ? list[dataIndex] : 0);
		}

		#region IEnhancedScrollerDelegate

		public int GetNumberOfCells(EnhancedScroller scroller)
		{
			return ((Params)paramBuffer).allCount;
		}

		public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
		{
			// For example, 10 cards in 9 columns need Ceil(10/9) = 2 card rows, so the height is
			// 100 + 2 × 137 = 374.
			return cellHeaderSize + Mathf.Ceil(CardCount(dataIndex) / (float)cardColumnCount) * cardRowSize;
		}

		public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
		{
			CardBookAllCellView cell = (CardBookAllCellView)scroller.GetCellView(cellViewPrefab);
			cell.name = dataIndex.ToString();
			cell.dataIndex = dataIndex;
			// The card callback is bound once per cell, so it reads the cell's data index at the click.
			cell.SetItem(CardCount(dataIndex), ((Params)paramBuffer).eventCallback, (card) =>
			{
				Params p = (Params)paramBuffer;
				if (IsOpened && null != p.onClickEventHandler)
				{
					p.onClickEventHandler(this, card, cell.dataIndex);
				}
			});
			return cell;
		}

		#endregion
	}
}
