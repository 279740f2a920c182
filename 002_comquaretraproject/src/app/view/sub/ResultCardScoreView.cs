/*
 * Hosts a list of ResultCardScoreItem rows in an EnhancedScroller and acts as its delegate.
 * SetData stores the per-row static data and the listener that supplies changing scores, then
 * reloads the scroller. The scroller calls back for the row count, a fixed row size and each row
 * view. Refresh re-pulls scores for the visible rows only.
 */
using System.Collections.Generic;

using UnityEngine;

using EnhancedUI.EnhancedScroller;

namespace com.quaretra.project.app.view.sub
{
    public class ResultCardScoreView : View, IEnhancedScrollerDelegate
    {
        public delegate ResultCardScoreItem.Params OnEventListener( ResultCardScoreItem view, int dataIndex);

        [SerializeField]
        private EnhancedScroller enhancedScroller = null;
        [SerializeField]
        private EnhancedScrollerCellView cellViewPrefab = null;
        [SerializeField]
        private float itemHeight = 0f;

        private OnEventListener onEventListener = null;
        private List< ResultCardScoreItem.StaticParams> staticParamsList = null;

        /// <summary>
        /// The delegate is set in Awake, so the scroller has its data source before SetData
        /// triggers a reload.
        /// </summary>
        private void Awake()
        {
            enhancedScroller.Delegate = this;
        }

        /// <summary>
        /// The list is kept by reference, so later changes to it show up on the next reload;
        /// ReloadData(0) starts from the beginning.
        /// </summary>
        public void SetData( List< ResultCardScoreItem.StaticParams> staticParamsList, OnEventListener eventListener)
        {
            this.staticParamsList = staticParamsList;
            this.onEventListener = eventListener;
            enhancedScroller.ReloadData(0);
        }

        public void Refresh()
        {
            enhancedScroller.RefreshActiveCellViews();
        }

        #region IEnhancedScrollerDelegate implementation
        /// <summary>
        /// Needs SetData to have run first, since the list starts out null.
        /// </summary>
        public int GetNumberOfCells( EnhancedScroller scroller)
        {
            return staticParamsList.Count;
        }
        
        public float GetCellViewSize( EnhancedScroller scroller, int dataIndex)
        {
            return itemHeight;
        }
        
        public EnhancedScrollerCellView GetCellView( EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // If the prefab is not a ResultCardScoreItem, the cast gives null and the row is
            // returned unbound.
            var cellView = enhancedScroller.GetCellView( cellViewPrefab) as ResultCardScoreItem;
            if( null != cellView)
            {
                cellView.name = dataIndex.ToString();
                cellView.dataIndex = dataIndex;
                cellView.cellIndex = cellIndex;
                cellView.SetItem( onEventListener, staticParamsList[ dataIndex]);
            }

            return cellView;
        }
        #endregion

    }
}
