/*
 * Runs an auto-scrolling strip of emblem images downloaded from CDN paths, with each image
 * soft-masked to this view's rectangle. SetEmblem loads the path list into the scroller, hides the
 * view and arms the scroll. Update then shows the view and advances the scroll position every
 * frame. The cell type holds the RawImage that each emblem is drawn into.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using Ext.Unity3D.Cdn;

using RandomchaosLtd.SAUIM;


namespace com.quaretra.project.app.view.sub
{
    /// <summary>
    /// タイトルエンブレムセルビュー
    /// </summary>
    public class TitleEmblemCellView : EnhancedScrollerCellView
    {
        #region UnityEngine.Inspector

        [SerializeField]
        private RawImage image = default;

        public RawImage Image => this.image;

        #endregion // UnityEngine.Inspector
    }

    /// <summary>
    /// タイトルエンブレムビュー
    /// </summary>
    public class TitleEmblemView : View, IEnhancedScrollerDelegate
    {
        #region UnityEngine.Inspector

        [SerializeField]
        private Texture2D maskTexture = default;

        [SerializeField]
        private EnhancedScroller scroller = default;
        [SerializeField]
        private EnhancedScrollerCellView cellViewPrefab = default;

        [SerializeField]
        private float space = default;

        /// <summary>
        /// The scroll distance added each frame once scrolling runs, in scroller position units.
        /// </summary>
        [SerializeField]
        private float scrollX = 1.5f;

        #endregion // UnityEngine.Inspector

        /// <summary>
        /// Setup完了フラグ
        /// </summary>
        public bool IsSetup { get; private set; }

        /// <summary>
        /// データリスト
        /// </summary>
        private SmallList<WWWFile.DownloadPath> dataList;

        /// <summary>
        /// The amount added to the scroll position in the next Update. The first step uses the
        /// position saved by SetEmblem, and later steps use scrollX.
        /// </summary>
        private float posX;
        /// <summary>
        /// Counts frames since SetEmblem; scrolling starts once it reaches 1, which is the second
        /// Update after setup.
        /// </summary>
        private float waitTime;

        // ============================================================
        // Initialize
        // ============================================================
        private void Awake()
        {
            // Starting with an empty list means the scroller sees zero cells before any SetEmblem.
            this.dataList = new SmallList<WWWFile.DownloadPath>();
            this.scroller.Delegate = this;
            IsSetup = false;
        }

        // ============================================================
        // MonoBehaviour
        // ============================================================
        private void Update()
        {
            if (IsSetup && this.waitTime >= 1)
            {
                if(!IsShown)
                {
                    Show();
                }
                // If SetEmblem saw position 0, the first step adds 0. After that each frame adds
                // 1.5 with the default scrollX, giving 1.5, 3.0, 4.5.
                this.scroller.ScrollPosition += posX;
                posX = scrollX;
            }
            this.waitTime ++;
        }
        // ============================================================
        // Emblem
        // ============================================================

        /// <summary>
        /// エンブレムの設定
        /// </summary>
        public void SetEmblem(List<WWWFile.DownloadPath> pathArray)
        {
            // A null or empty list is ignored, and the current emblems and scrolling are kept.
            if(pathArray == null || pathArray.Count <= 0)
            {
                return;
            }

            // A new list replaces the old one, and ReloadData then rebuilds the cells from it.
            this.dataList = new SmallList<WWWFile.DownloadPath>();
            for( int i = 0; i <  pathArray.Count; i++)
            {
                this.dataList.Add(pathArray[i]);
            }

            scroller.ReloadData();

            Hide();
            this.waitTime = 0;
            this.posX = this.scroller.ScrollPosition;
            this.IsSetup = true;
        }

        // ============================================================
        // IEnhancedScrollerDelegate
        // ============================================================
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return this.dataList.Count;
        }
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return this.space;
        }
        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            var view = this.scroller.GetCellView(cellViewPrefab) as TitleEmblemCellView;
            if (view != null)
            {
                view.name = dataIndex.ToString();
                WWWManaged.SetCdnTexture(view.Image, dataList[dataIndex]);
                view.Image.rectTransform.localScale = new Vector3( 0.7f, 0.7f, 1f );
                // The soft mask is added once per image object. A recycled cell keeps the mask
                // from its first use, which points at this view's RectTransform with maskTexture
                // as its alpha.
                SoftMaskScript mask = view.Image.GetComponent<SoftMaskScript>();
                if (mask == null)
                {
                    mask = view.Image.gameObject.AddComponent<SoftMaskScript>();
                    mask.MaskArea = gameObject.GetComponent<RectTransform>();
                    mask.AlphaMask = maskTexture;
                }
            }
            return view;
        }
    }
}
