/*
 * Shows notices as a paged carousel in an EnhancedScroller, with this popup as its data delegate
 * and a row of page dots below. OnBuild wires the delegate and the scroller's page-jump handler,
 * reloads the cells, builds one dot per notice and starts the auto-advance timer. Update moves one
 * page forward whenever the timer runs out, and the timer restarts while the scroller is pressed
 * or a button jump is pending. Swipes, OnLeft/OnRight and auto-advance all funnel into pageIndex,
 * RefreshDots and the optional pageJumpComplete callback. JumpToDataIndex wraps indices at both
 * ends.
 */
using UnityEngine;

using Ext.Unity3D;
using Ext.Unity3D.UI;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

using EnhancedUI;
using EnhancedUI.EnhancedScroller;

using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
    public class UpdateNoticePopup : Popup, IEnhancedScrollerDelegate
	{
        public class Params : Popup.Params
        {
            public Action<int> pageJumpComplete;
            public List<UpdateNoticeCellView.Params> cellParams;
            public float refreshTime;
        }

        public enum EVENT
        {
            Link,
        }

        [SerializeField] private float space;
        [SerializeField] private EnhancedScroller enhancedScroller;
        [SerializeField] private EnhancedScrollerCellView cellViewPrefab;

        [SerializeField] private UICache pageIndicator;
        [SerializeField] private GameObject dotPrefab;
        [SerializeField] private float dotIntervalWidth;
        [SerializeField] private Color32 dotOffColor;
        [SerializeField] private Color32 dotOnColor;

        [SerializeField] private List<Image> dots;

        /// <summary>
        /// Keeps Update idle until OnBuild has loaded the data.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Set by OnLeft/OnRight and cleared when their tweened jump completes; while set, the
        /// auto-advance deadline keeps being pushed back.
        /// </summary>
        private bool isClicked;

        /// <summary>
        /// The current page, which also picks which dot is lit.
        /// </summary>
        private int pageIndex;

        /// <summary>
        /// The Time.time at which the next auto-advance fires.
        /// </summary>
        private float newTime;

        protected override void OnAwake()
        {
            base.OnAwake();

            isLoaded = false;
        }

        protected override void OnBuild()
		{
            base.OnBuild();

            Params param = (Params)this.paramBuffer;

            enhancedScroller.Delegate = this;
            // Handles jumps reported by the scroller itself. A report for the page already shown
            // is ignored, so the dots and callback update only on a real change.
            enhancedScroller.pageJumpComplete = (_scroller, cellIndex, dataIndex) =>
            {
                if (this.pageIndex == dataIndex)
                {
                    return;
                }

                this.pageIndex = dataIndex;
                RefreshDots();

                if (param.pageJumpComplete != null)
                {
                    param.pageJumpComplete(dataIndex);
                }
            };
            // Reloading asks this delegate for the cell count and views, and the pageIndex reset
            // keeps the dots aligned with the first cell.
            enhancedScroller.ReloadData(0f);
            this.pageIndex = 0;

            SetupDots(param.cellParams.Count);
            RefreshDots();

            this.isLoaded = true;
            this.isClicked = false;
            this.newTime = Time.time + param.refreshTime;
        }

        void Update()
        {
            if (isLoaded == false){ return; }

            Params param = (Params)this.paramBuffer;

            // The deadline moves forward every frame of interaction, so auto-advance waits a full
            // refreshTime after the last press or click.
            if (enhancedScroller.IsPressed || isClicked)
            {
                this.newTime = Time.time + param.refreshTime;
            }

            if (newTime < Time.time)
            {
                this.newTime = Time.time + param.refreshTime;

                // Moving past the last page wraps to the first inside JumpToDataIndex.
                JumpToDataIndex(this.pageIndex + 1, true);
            }
        }

        private void JumpToDataIndex(int dataIndex, bool isTween)
        {
            // The index wraps at both ends: with 3 cells, -1 becomes 2, 3 becomes 0, and 1 stays
            // 1.
            dataIndex = dataIndex < 0 ? this.enhancedScroller.NumberOfCells - 1 :
                        dataIndex < this.enhancedScroller.NumberOfCells ? dataIndex : 0;

            var scrollTo = enhancedScroller.pageJumpToOffset;
            var center = enhancedScroller.pageCellCenterOffset;
            var tweenType = enhancedScroller.snapTweenType;
            // A zero time makes the jump immediate.
            var time = isTween ? enhancedScroller.pageTime : 0.0f;
            enhancedScroller.JumpToDataIndex(dataIndex, scrollTo, center,
                //use the snap tween Type
                true,
                tweenType, time,
                // use the page tween
                () =>
                {
                    // Clearing isClicked lets the auto-advance timer run again once the jump
                    // settles.
                    this.isClicked = false;
                    this.pageIndex = dataIndex;
                    RefreshDots();

                    // Only tweened jumps notify the caller; immediate jumps just update the dots.
                    if (isTween)
                    {
                        Params param = (Params)this.paramBuffer;

                        if (param.pageJumpComplete != null)
                        {
                            param.pageJumpComplete(dataIndex);
                        }
                    }
                });
        }

        #region Dot

        private void SetupDots(int newsCount)
        {
            // The template is activated so its clones start active, and it is deactivated again at
            // the end so the template itself stays hidden.
            this.dotPrefab.SetActive(true);

            // ClearDots destroys earlier dots before the new set is built.
            if (dots == null) { dots = new List<Image>(); }
            ClearDots();

            // Dots are centred on zero. With 4 dots and interval 10, remain is 0 and half is 2,
            // giving -15, -5, 5, 15. With 3 dots, remain is 1 and half is 2, giving -10, 0, 10.
            var remain        = newsCount % 2;
            var halfDotsCount = (newsCount >> 1) + remain;

            var dot = default(GameObject);
            var dotImage = default(Image);
            var posX = 0f;

            for (var i = 0; i < newsCount; ++i)
            {
                if (remain == 0)
                {
                    posX = i * dotIntervalWidth
                        - dotIntervalWidth * halfDotsCount
                        + dotIntervalWidth / 2f;
                }
                else
                {
                    posX = i * dotIntervalWidth
                        - dotIntervalWidth * halfDotsCount
                        + dotIntervalWidth;
                }

                dot = GameObject.Instantiate(this.dotPrefab);
                dot.transform.SetParent(pageIndicator.transform);
                // Each clone is named by its index, matching its position in the dots list.
                dot.transform.name = i.ToString();
                dot.transform.localPosition = new Vector3(posX, 0f, 0f);

                dotImage = dot.GetComponent<Image>();
                
                this.dots.Add(dotImage);
            }

            this.dotPrefab.SetActive(false);
        }

        /// <summary>
		/// Clears the dots.
		/// </summary>
		private void ClearDots()
        {
            var dot = default(Image);
            for (var i = 0; i < this.dots.Count; ++i)
            {
                dot = this.dots[i];

                if (dot != null)
                {
                    GameObject.Destroy(dot.gameObject);
                }
            }

            // Destroyed entries stay in the list until this Clear, so the list is empty before
            // SetupDots adds the new set.
            this.dots.Clear();
        }

        private void RefreshDots()
        {
            // Nothing is done before SetupDots has created dots.
            if (this.dots == null || this.dots.Count <= 0) { return; }

            var dot = default(Image);
            for (var i = 0; i < this.dots.Count; ++i)
            {
                dot = this.dots[i];

                if (dot != null)
                {
                    // Only the dot at pageIndex gets the on colour. Every dot is resized to its
                    // sprite's native size after its colour is set.
                    if (this.pageIndex != i)
                    {
                        dot.color = this.dotOffColor;
                        dot.SetNativeSize();
                    }
                    else
                    {
                        dot.color = this.dotOnColor;
                        dot.SetNativeSize();
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Going left from the first page wraps to the last.
        /// </summary>
        public void OnLeft(GameObject go)
        {
            this.isClicked = true;
            JumpToDataIndex(this.pageIndex - 1, true);
        }

        /// <summary>
        /// Going right from the last page wraps to the first.
        /// </summary>
        public void OnRight(GameObject go)
        {
            this.isClicked = true;
            JumpToDataIndex(this.pageIndex + 1, true);
        }

        #region EnhancedScroller

        /// <summary>
        /// Uses the same count that SetupDots received, so there is one dot per cell.
        /// </summary>
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            Params param = (Params)this.paramBuffer;
            return param.cellParams.Count;
        }

        /// <summary>
        /// Every cell has the same size, space, which keeps pages uniform.
        /// </summary>
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return this.space;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // The scroller supplies a cell view from its cellViewPrefab instances; one that is not
            // an UpdateNoticeCellView comes back as null and is left unfilled.
            var cellView = enhancedScroller.GetCellView(cellViewPrefab) as UpdateNoticeCellView;

            if (cellView != null)
            {
                Params param = (Params)this.paramBuffer;

                // Naming the cell by its data index mirrors the dot naming.
                cellView.name = dataIndex.ToString();
                cellView.SetItem(param.cellParams[dataIndex]);
            }

            return cellView;
        }
        
        #endregion
    }
}
