/*
 * Drives the song-select scroller as its delegate, reporting a fixed number of equal-size cells
 * built from SelectMusicSlotCellView. SetSlot stores the cell count and data listener and reloads
 * the scroller, so cells have content only after it is called. Refresh redraws the visible cells
 * using the same listener. A click on any cell is raised as EVENT.Slot with that cell's
 * GameObject, and JumpToDataIndex scrolls to a given cell.
 */
using System;
using Ext.Unity3D;
using UnityEngine;
using UnityEngine.UI;

using EnhancedUI.EnhancedScroller;

namespace com.quaretra.project.app.view.sub
{
    /// <summary>
    /// 楽曲選択スロットビュー
    /// </summary>
    public class SelectMusicSlotView : View, IEnhancedScrollerDelegate
    {
        #region UnityEngine.Inspector

        [SerializeField]
        private EnhancedScroller scroller = default;
        [SerializeField]
        private EnhancedScrollerCellView cellViewPrefab = default;

        /// <summary>
        /// The length of every cell along the scroll axis. JumpToDataIndex also uses it to work out
        /// the end position.
        /// </summary>
        [SerializeField]
        private float space = default;

        public EnhancedScroller Scroller => this.scroller;
        public float Space => this.space;

        #endregion // UnityEngine.Inspector

        #region Event

        public enum EVENT
        {
            Slot,
        }

        #endregion // Event

        #region UnityEngine.MonoBehaviour

        private void Awake()
        {
            // The delegate is set in Awake so the scroller can ask for the cell count and views;
            // before SetSlot the count is 0.
            scroller.Delegate = this;            
        }

        #endregion // UnityEngine.MonoBehaviour

        #region Initialize

        private SelectMusicSlotCellView.OnEventListener onEventListener;
        private int maxCount;

        public void SetSlot(
            int maxCount,
            SelectMusicSlotCellView.OnEventListener eventListener
            )
        {
            this.maxCount = maxCount;
            this.onEventListener = eventListener;

            scroller.ReloadData();
        }

        public void Refresh()
        {
            scroller.RefreshActiveCellViews();
        }

        #endregion // Initialize

        #region Scroll

        /// <summary>
        /// JumpToDataIndex
        /// </summary>
        /// <param name="dataIndex"></param>
        /// <param name="isTween"></param>
        public void JumpToDataIndex( int dataIndex, bool isTween )
        {
            if ( dataIndex < 0 )
            {
                return;
            }
            // Indices before the last two use the scroller's own snap offsets and tween type, with
            // a tween time of 0 when isTween is false.
            if ( dataIndex < ( maxCount - 2 ) )
            {
                float jumpOffset = scroller.snapJumpToOffset;
                float cellOffset = scroller.snapCellCenterOffset;
                EnhancedScroller.TweenType tweenType = scroller.snapTweenType;
                float tweenTime = isTween ? scroller.snapTweenTime : 0.0f;
                scroller.JumpToDataIndex(
                    dataIndex,
                    jumpOffset,
                    cellOffset,
                    true,
                    tweenType,
                    tweenTime );
            }
            else
            {
                float scrollArea = scroller.ScrollRectSize;
                RectOffset padding = scroller.padding;
                // The last two indices instead jump straight to the end with no tween, whatever
                // isTween is. The end is the content length minus the viewport: 10 cells of 200
                // with padding 20 and 20 and a viewport of 800 give 2040 - 800 = 1240.
                this.scroller.ScrollPosition = (( maxCount * this.space ) + padding.left + padding.right) - scrollArea;
            }
        }

        #endregion // Scroll

        #region Action

        public float ScrollPosition
        {
            get
            {
                return scroller.ScrollPosition;
            }
        }

        #endregion // Action

        #region IEnhancedScrollerDelegate

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return maxCount;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return space;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // Cells are taken from the scroller's pool, so a returned cell may already be built,
            // in which case SetSlot only refreshes it.
            var view = this.scroller.GetCellView(cellViewPrefab) as SelectMusicSlotCellView;
            if (view != null)
            {
                view.name = dataIndex.ToString();
                view.dataIndex = dataIndex;
                view.cellIndex = cellIndex;
                view.SetSlot( onEventListener, (GameObject go) =>
                 {
                     this.DoEvent<EVENT>( EVENT.Slot, go );
                 } );
            }
            return view;
        }

        #endregion // IEnhancedScrollerDelegate
    }
}
