/*
 * Serves as the EnhancedScroller delegate for a list of inventory group cells. SetData stores the
 * cell count and listener and reloads the scroller. The scroller then calls GetNumberOfCells,
 * GetCellViewSize and GetCellView, which recycles a cell from the prefab. Each cell's group item
 * has its Item event bound so that card clicks surface as this view's EVENT.Item. JumpToDataIndex
 * wraps out-of-range indexes and reports finished tweened jumps through PageJumpComplete.
 */
using Ext.Unity3D;
using System;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

namespace com.quaretra.project.app.view.sub
{
	public class InvenGroupView : View, EnhancedUI.EnhancedScroller.IEnhancedScrollerDelegate
	{
		[SerializeField]
		private Text count;

		[SerializeField]
		private EnhancedUI.EnhancedScroller.EnhancedScroller scroller;

		[SerializeField]
		private EnhancedUI.EnhancedScroller.EnhancedScrollerCellView cellViewPrefab;

		[SerializeField]
		private float space;

		/// <summary>
		/// Handed to every cell in GetCellView, so SetData has to run before cells are requested
		/// for it to be in place.
		/// </summary>
		private InvenGroupCellView.OnEventListener onEventListener;

		private int maxCount;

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

		public EnhancedScroller Scroller { get { return scroller; } }

		void Awake ()
		{
			this.scroller.Delegate = this;
			// Page snaps that the scroller finishes by itself are forwarded with their data index.
			this.scroller.pageJumpComplete = (EnhancedScroller scroller, int cellIndex, int dataIndex) =>
			{
				if (PageJumpComplete != null)
				{
					PageJumpComplete(dataIndex);
				}
			};
		}

		public void SetData(int maxCount, InvenGroupCellView.OnEventListener eventListener)
		{
			this.maxCount = maxCount;
			this.onEventListener = eventListener;
			this.scroller.ReloadData();
		}

		public void Refresh()
		{
			this.scroller.RefreshActiveCellViews();
		}

		public delegate void PageJumpDelegate (int pageIndex);
		public PageJumpDelegate PageJumpComplete;

		public void JumpToDataIndex(int dataIndex, bool isTween)
		{
			// Out-of-range indexes wrap around. With 5 cells, -1 becomes 4 and 5 becomes 0.
			if (dataIndex < 0)
			{
				dataIndex = scroller.NumberOfCells - 1;
			}
			else if (scroller.NumberOfCells <= dataIndex)
			{
				dataIndex = 0;
			}

			float pageJumpToOffset = this.scroller.pageJumpToOffset;
			float pageCellCenterOffset = this.scroller.pageCellCenterOffset;
			EnhancedScroller.TweenType snapTweenType = this.scroller.snapTweenType;
			// A non-tweened jump uses a duration of 0, and its completion callback does not raise
			// PageJumpComplete.
			this.scroller.JumpToDataIndex(dataIndex, pageJumpToOffset, pageCellCenterOffset, true, snapTweenType, (isTween) ? this.scroller.pageTime : 0f, delegate(){
				if (isTween && PageJumpComplete != null)
				{
					PageJumpComplete(dataIndex);
				}
			});
		}

		public enum EVENT
		{
			Item = 0,
			Left = 1,
			Right = 2,
		}
		public void OnLeft(GameObject go) { this.DoEvent<EVENT>(EVENT.Left, go); }
		public void OnRight(GameObject go) { this.DoEvent<EVENT>(EVENT.Right, go); }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
			return maxCount;
        }

		public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
		{
			// Every cell has the same size, space.
			return space;
		}

		public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
		{
			EnhancedScrollerCellView cellview = this.scroller.GetCellView(cellViewPrefab);
			// If the prefab's cell view is not an InvenGroupCellView, this returns null to the
			// scroller.
			InvenGroupCellView view = cellview as InvenGroupCellView;

			if (view != null)
			{
				view.name = dataIndex.ToString();
				view.dataIndex = dataIndex;
				view.cellIndex = cellIndex;
				view.SetItem(onEventListener, delegate(InvenGroupItemView groupView)
				{
					// Each recycled cell gets this binding again through SetItem, which forwards
					// the inner item's click object as the argument.
					groupView.BindEvent<InvenGroupItemView.EVENT>(InvenGroupItemView.EVENT.Item, delegate(int evt, object arg)
					{
						this.DoEvent<EVENT>(EVENT.Item, arg);
					});
				});
			}

			return view;
		}
	}
}
