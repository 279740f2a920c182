/*
 * Hosts a scrolling list of inventory cards and acts as its EnhancedScroller delegate. SetData
 * sets the cell count and the listener that supplies each cell's Params, then reloads the
 * scroller. Cells come from cellViewPrefab, and a clicked cell raises EVENT.Item with its
 * GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Ext.Unity3D.Cdn;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{
	public class InvenCardView : View, EnhancedUI.EnhancedScroller.IEnhancedScrollerDelegate
	{
		[SerializeField] private Text count;
		[SerializeField] private EnhancedUI.EnhancedScroller.EnhancedScroller scroller;
		[SerializeField] private EnhancedUI.EnhancedScroller.EnhancedScrollerCellView cellViewPrefab;

		/// <summary>
		/// With no label assigned, reads return an empty string and writes are ignored.
		/// </summary>
		public string Count
		{
			get
			{
				if (count != null)
				{
					return count.text;
				}

				return string.Empty;
			}
			set
			{
				if (count != null)
				{
					count.text = value;
				}
			}
		}

		public EnhancedUI.EnhancedScroller.EnhancedScroller Scroller { get { return scroller; } }

		[SerializeField] private float space;

		private InvenCardCellView.OnEventListener onEventListener;
		private int maxCount;

		private void Awake()
		{
			// Must be set before any reload, because the scroller asks this delegate for counts,
			// sizes and cells.
			scroller.Delegate = this;
		}

		/// <summary>
		/// Both values are stored before ReloadData because the reload calls GetNumberOfCells and
		/// GetCellView, which read them.
		/// </summary>
		public void SetData(int maxCount, InvenCardCellView.OnEventListener eventListener)
		{
			this.maxCount = maxCount;
			onEventListener = eventListener;
			scroller.ReloadData();
		}

		/// <summary>
		/// Re-runs RefreshCellView on the visible cells, so changed data shows without rebuilding
		/// the list.
		/// </summary>
		public void Refresh()
		{
			scroller.RefreshActiveCellViews();
		}

		#region enhancedUI

		public int GetNumberOfCells(EnhancedUI.EnhancedScroller.EnhancedScroller scroller)
		{
			return maxCount;
		}

		public float GetCellViewSize(EnhancedUI.EnhancedScroller.EnhancedScroller scroller, int dataIndex)
		{
			// Every cell has the same size, the serialized space.
			return space;
		}

		public EnhancedUI.EnhancedScroller.EnhancedScrollerCellView GetCellView(EnhancedUI.EnhancedScroller.EnhancedScroller scroller, int dataIndex, int cellIndex)
		{
			// Cells are taken from the scroller by prefab and may be reused, so each one is
			// renamed and re-indexed. For example, data index 5 lands in a cell named "5".
			InvenCardCellView cellView = this.scroller.GetCellView(cellViewPrefab) as InvenCardCellView;

			if (cellView != null)
			{
				cellView.name = dataIndex.ToString();
				cellView.dataIndex = dataIndex;
				cellView.cellIndex = cellIndex;
				// The cell is scaled to 0.8 here, and the cell scales its card clone again by its
				// own itemScale.
				cellView.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
				cellView.SetItem(onEventListener, (go) => 
				{
					DoEvent<EVENT>(EVENT.Item, go);
				});
			}

			return cellView;
		}

		#endregion

		#region event button listener

		public enum EVENT
		{
			Item,
		}

		#endregion
	}
}
