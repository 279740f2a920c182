/*
 * Shows one league panel: trophy sprite, class name, header, a countdown and a scroller of ranking
 * cells. SetData stores the cell count and listener and reloads. The scroller then asks
 * GetNumberOfCells, GetCellViewSize and GetCellView. Each cell's click is re-raised as EVENT.Item
 * with the cell's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D.UI;
using EnhancedUI.EnhancedScroller;
using System;

namespace com.quaretra.project.app.view.sub
{
    public class LobbyLeagueView : View, EnhancedUI.EnhancedScroller.IEnhancedScrollerDelegate
    {
		public enum EVENT
		{
			Item = 0,
		}

		[SerializeField]
		private SpritesComponent trophySprits;

		[SerializeField]
		private Image trophy;

        /// <summary>
        /// -1 until a trophy is assigned through TrophyIndex.
        /// </summary>
        [SerializeField]
        private int trophyIndex = -1;

		[SerializeField]
		private Text className;

		[SerializeField]
		private Text header;

		[SerializeField]
		private Text remainingTime;


		[SerializeField]
        private EnhancedScroller scroller;

        [SerializeField]
        private EnhancedScrollerCellView cellViewPrefab;

        [SerializeField]
        private float space;


        private LobbyLeagueCellView.OnEventListener onEventListener;

        private int maxCount;

        public int TrophyIndex
        {
            get
            {
                return trophyIndex;
            }
            set
            {
				// Without trophySprits the setter does nothing, and not even the index is stored.
				if (trophySprits != null)
				{
					trophy.sprite = trophySprits.GetSprite(value);
					trophyIndex = value;
				}
            }
        }

		public string ClassName
		{
			get
			{
				return className.text;
			}
			set
			{
				className.text = value;
			}
		}

		public string Header
		{
			get
			{
				return header.text;
			}
			set
			{
				header.text = value;
			}
		}

        public EnhancedScroller Scroller { get { return scroller; } }


        void Start ()
        {
            this.scroller.Delegate = this;
        }

		public void UpdateRemainingTime(TimeSpan time)
		{
            // Each part is zero-padded to two digits: 1 day, 2 hours, 3 minutes and 4 seconds
            // become "01:02:03:04". Days above 99 print more digits.
            this.remainingTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", time.Days, time.Hours, time.Minutes, time.Seconds);
		}

        public void SetData(int maxCount, LobbyLeagueCellView.OnEventListener eventListener)
        {
            this.maxCount = maxCount;
            this.onEventListener = eventListener;
            this.scroller.ReloadData();
        }

        public void Refresh()
        {
            this.scroller.RefreshActiveCellViews();
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return maxCount;
        }

		public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
		{
			// Every ranking cell has the same size, space.
			return space;
		}

		public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
		{
			EnhancedScrollerCellView cellview = this.scroller.GetCellView(cellViewPrefab);
			// If the prefab's cell view is not a LobbyLeagueCellView, this returns null to the
			// scroller.
			LobbyLeagueCellView view = cellview as LobbyLeagueCellView;

			if (view != null)
			{
				view.name = dataIndex.ToString();
				view.dataIndex = dataIndex;
				view.cellIndex = cellIndex;
				view.SetItem(onEventListener, delegate(GameObject go)
                {
                    this.DoEvent<EVENT>(EVENT.Item, go);
				});
			}

			return view;
		}
    }
}
