/*
 * Implements one recyclable cell of the song-select scroller, which can show a group header (open
 * or closed) or a song item. On its first SetSlot the cell clones its three template child views
 * under itself, points its references at the clones, stores the data listener and wires its
 * button. Each RefreshCellView then asks the listener for a Param for its dataIndex, hides all
 * three views, and shows and fills the one the Param selects. GetParam offers a single reusable
 * Param per cell that is reset on each call.
 */
using System;
using EnhancedUI.EnhancedScroller;
using Ext.String;
using UnityEngine;
using UnityEngine.Events;

namespace com.quaretra.project.app.view.sub
{
    /// <summary>
    /// 楽曲選択スロットセルビュー
    /// </summary>
    public class SelectMusicSlotCellView : EnhancedScrollerCellView
    {
        #region UnityEngine.Inspector

        [SerializeField]
        private Ext.Unity3D.UI.ButtonCache button = default;
        [SerializeField]
        private SelectMusicFoldingView foldingOpen = default;
        [SerializeField]
        private SelectMusicFoldingView foldingClose = default;
        [SerializeField]
        private SelectMusicItemView item = default;

        /// <summary>
        /// True once the template views have been cloned and the listener stored. Awake clears it
        /// so that each new instance clones its own views.
        /// </summary>
        [SerializeField]
        private bool isInstantiate = default;

        #endregion // UnityEngine.Inspector

        #region Parameter

        /// <summary>
        /// コールバック
        /// </summary>
        public delegate Param OnEventListener(SelectMusicSlotCellView view, int dataIndex);
        /// <summary>
        /// Set only by the first SetSlot that gets past the template check; until then
        /// RefreshCellView does nothing.
        /// </summary>
        private OnEventListener onEventListener;

        public enum TYPE
        {
            Header,
            Music,
        }

        public class Param : IDisposable
        {
            public TYPE type;

            public bool isOpened;

            public SelectMusicFoldingView.Param headerParams;
            public SelectMusicItemView.Params itemParams;

            public void Dispose()
            {
                this.type = TYPE.Header;

                this.isOpened = false;

                this.headerParams = null;
                this.itemParams = null;
            }
        }

        protected Param paramBuffer = null;

        /// <summary>
        /// Returns the same object on every call after the first, cleared through Dispose, so a
        /// Param obtained earlier is wiped by the next call.
        /// </summary>
        public Param GetParam()
        {
            if (this.paramBuffer == null)
            {
                this.paramBuffer = new Param();
            }
            else
            {
                paramBuffer.Dispose();
            }
            return this.paramBuffer;
        }

        #endregion // Parameter

        #region Initialize

        private void Awake()
        {
            this.isInstantiate = false;
        }

        #endregion // Initialize

        #region Refresh

        public override void RefreshCellView()
        {
            if (onEventListener != null)
            {
                // The listener decides what this cell shows for dataIndex, and the returned Param
                // is kept in paramBuffer afterwards.
                var p = onEventListener(this, this.dataIndex);

                // All three views are hidden before one is shown again, so a recycled cell that
                // switches between header and song shows only the new one.
                foldingOpen.gameObject.SetActive(false);
                foldingClose.gameObject.SetActive(false);
                item.gameObject.SetActive(false);

                switch (p.type)
                {
                    case TYPE.Header:
                        if (p.isOpened)
                        {
                            this.foldingOpen.gameObject.SetActive(true);
                            foldingOpen.Refresh( p.headerParams );
                        }
                        else
                        {                            
                            this.foldingClose.gameObject.SetActive(true);
                            foldingClose.Refresh( p.headerParams );
                        }
                        break;
                    case TYPE.Music:
                        item.gameObject.SetActive(true);
                        item.Refresh( p.itemParams );
                        break;
                }

                this.paramBuffer = p;
            }
        }

        public void SetSlot(
            OnEventListener handler,
            Action<GameObject> callback = null )
        {
            // If any of the three templates is missing the cell cannot be built, so it is left
            // untouched.
            if (foldingOpen == null ||
               foldingClose == null ||
               item == null)
            {
                return;
            }

            // Once the views are cloned, later calls only refresh. The handler and click callback
            // from the first call stay in place, and the ones passed later are ignored.
            if (this.isInstantiate)
            {
                this.RefreshCellView();
                return;
            }

            SetFoldingOpen();
            SetFoldingClose();
            SetItem();

            this.onEventListener = handler;
            this.isInstantiate = true;
            this.RefreshCellView();

            // Existing listeners are cleared before the new one is added, so each click fires the
            // callback once with this cell's GameObject. A null callback makes the click do
            // nothing.
            button.Button.onClick.RemoveAllListeners();
            button.Button.onClick.AddListener( () =>
            {
                callback?.Invoke( gameObject );
            } );
        }
        
        void SetFoldingOpen()
        {
            // The clone is placed under this cell at unit scale and zero local position, keeps the
            // template's name, and replaces the foldingOpen reference. SetFoldingClose and SetItem
            // follow the same steps for their views.
            GameObject instance = GameObject.Instantiate( foldingOpen.gameObject );
            if (instance == null)
            {
                return;
            }
            instance.name = foldingOpen.name;
            instance.transform.SetParent( this.transform );
            instance.transform.localScale = Vector3.one;
            instance.transform.localPosition = Vector3.zero;

            var folding = instance.GetComponent<SelectMusicFoldingView>();
            if (folding == null)
            {
                return;
            }
            foldingOpen = folding;
        }
        
        void SetFoldingClose()
        {
            GameObject instance = GameObject.Instantiate( foldingClose.gameObject );
            if (instance == null)
            {
                return;
            }
            instance.name = foldingClose.name;
            instance.transform.SetParent( this.transform );
            instance.transform.localScale = Vector3.one;
            instance.transform.localPosition = Vector3.zero;

            var folding = instance.GetComponent<SelectMusicFoldingView>();
            if (folding == null)
            {
                return;
            }
            foldingClose = folding;
        }

        void SetItem()
        {
            GameObject instance = GameObject.Instantiate( item.gameObject );
            if (instance == null)
            {
                return;
            }
            instance.name = item.name;
            instance.transform.SetParent( this.transform );
            instance.transform.localScale = Vector3.one;
            instance.transform.localPosition = Vector3.zero;

            var view = instance.GetComponent<SelectMusicItemView>();
            if (view == null)
            {
                return;
            }
            this.item = view;
        }

        #endregion // Refresh
    }
}
