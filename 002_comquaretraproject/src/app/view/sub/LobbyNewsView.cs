/*
 * Shows a paged news carousel that advances on its own and has a row of page-indicator dots.
 * SetNews copies the download paths into dataList, reloads the EnhancedScroller, builds one dot
 * per item and starts the timer. The scroller then reads the cell count, cell size and cell views
 * back through the IEnhancedScrollerDelegate methods. pageIndex is the shared state: both jump
 * callbacks set it, and RefreshDots reads it to light one dot.
 */
namespace com.quaretra.project.app.view.sub
{
	using UnityEngine;
	using System.Collections.Generic;
	using EnhancedUI;
	using EnhancedUI.EnhancedScroller;
	using Ext.Unity3D;
	using Ext.Unity3D.Cdn;
	using Ext.Unity3D.UI;
	using com.quaretra.project.app.view.popup;
	public class LobbyNewsView : View, IEnhancedScrollerDelegate
	{
		public enum EVENT
		{
			Item,
		}

		/// <summary>
		/// Sprite indexes in dotSprites for an unselected dot and for the selected dot.
		/// </summary>
		private const int DOT_OFF = 0;
		private const int DOT_ON = 1;
		[SerializeField] private EnhancedScroller scroller;
		[SerializeField] private EnhancedScrollerCellView cellViewPrefab;
		[SerializeField] private float space;
		[SerializeField] private UICache pageIndicator;
		[SerializeField] private SpritesComponent dotSprites;
		[SerializeField] private GameObject dotPrefab;
		[SerializeField] private float dotIntervalWidth;
		[SerializeField] private Color32 dotOffColor;
		[SerializeField] private Color32 dotOnColor;
		[SerializeField] private List<UnityEngine.UI.Image> dots;
		/// <summary>
		/// Empty until SetNews runs, so the scroller sees zero cells before any news arrives.
		/// </summary>
		private SmallList<WWWFile.DownloadPath> dataList;
		public delegate void PageJumpDelegate(int pageIndex);
		public PageJumpDelegate PageJumpComplete;
		private bool isLoaded;
		private int pageIndex;
		private float refreshTime;
		private float newTime;

		public LobbyNewsView()
		{

		}

		private void Start()
		{
			this.dataList = new SmallList<WWWFile.DownloadPath>();
			this.scroller.Delegate = this;
			// Runs when the user swipes to a page. A repeated report for the current page is
			// ignored; otherwise the dots move and PageJumpComplete subscribers get the new data
			// index.
			this.scroller.pageJumpComplete = delegate(EnhancedScroller scroller, int cellIndex, int dataIndex)
			{
				if(this.pageIndex == dataIndex)
					return;
				this.pageIndex = dataIndex;
				this.RefreshDots();
				if(this.PageJumpComplete != null)
				{
					this.PageJumpComplete(dataIndex);
				}
			};
			this.isLoaded = false;
		}

		private void Update()
		{
			// Nothing advances until SetNews has run at least once.
			if(this.isLoaded == false)
			{
				return;
			}
			// While the scroller is held or any popup is open, the deadline keeps moving forward.
			// The next automatic page therefore comes a full refreshTime after release.
			if(this.scroller.IsPressed || 0 < Popup.OpenCount)
			{
				this.newTime = (Time.time + this.refreshTime);
			}
			if(this.newTime < Time.time)
			{
				this.newTime = (Time.time + this.refreshTime);
				// The index may pass the last cell; JumpToDataIndex wraps it.
				this.JumpToDataIndex(pageIndex + 1);
			}
		}

		private void JumpToDataIndex(int dataIndex)
		{
			// Wraps out-of-range indexes. Below zero goes to the last cell, and at or past
			// NumberOfCells goes to 0. With 3 cells, 3 becomes 0 and -1 becomes 2.
			dataIndex = dataIndex < 0 ? this.scroller.NumberOfCells - 1 : dataIndex < this.scroller.NumberOfCells ? dataIndex : 0;
			float cellOffset = this.scroller.pageJumpToOffset;
			float centerOffset = this.scroller.pageCellCenterOffset;
			EnhancedScroller.TweenType tweenType = this.scroller.snapTweenType;
			float tweenTime = this.scroller.pageTime;
			// Uses the scroller's own paging offsets and tween so the automatic jump moves like a
			// swipe. pageIndex and the dots change only when the tween ends.
			this.scroller.JumpToDataIndex(dataIndex, cellOffset, centerOffset, true, tweenType, tweenTime, delegate()
			{
				this.pageIndex = dataIndex;
				this.RefreshDots();
			});
		}

		public void SetNews(List<WWWFile.DownloadPath> pathArray, float refreshTime)
		{
			// A null or empty list leaves the current news and timer unchanged.
			if(null == pathArray || 0 >= pathArray.Count)
				return;
			this.dataList = new SmallList<WWWFile.DownloadPath>();
			for(int i = 0; i < pathArray.Count; i++)
			{
				this.dataList.Add(pathArray[i]);
			}
			this.scroller.ReloadData();
			this.pageIndex = 0;
			this.SetupDots(pathArray.Count);
			this.RefreshDots();
			this.isLoaded = true;
			this.refreshTime = refreshTime;
			this.newTime = (Time.time + this.refreshTime);
		}

		private void SetupDots(int newsCount)
		{
			// The template is active only while it is being cloned, so the copies start active; it
			// is hidden again at the end.
			this.dotPrefab.SetActive(true);
			// ClearDots destroys earlier dots before the new set is built.
			if(null == this.dots)
				this.dots = new List<UnityEngine.UI.Image>();
			this.ClearDots();
			// Positions are centred on the indicator. For 4 dots (mod 0, devide 2), x is -1.5,
			// -0.5, 0.5 and 1.5 times dotIntervalWidth. For 3 dots (mod 1, devide 2), x is -1, 0
			// and 1 times.
			var mod = newsCount % 2;
			var devide = ( newsCount >> 1 ) + mod;
			for(var i = 0; i < newsCount; i++)
			{
				var x = 0.0f;
				if(mod == 0)
				{
					x = i * dotIntervalWidth - (dotIntervalWidth * devide) + (dotIntervalWidth / 2.0f);
				}
				else
				{
					x = i * dotIntervalWidth - (dotIntervalWidth * devide) + (dotIntervalWidth);
				}
				var go = UnityEngine.Object.Instantiate(dotPrefab);
				go.transform.SetParent(this.pageIndicator.transform);
				go.transform.name = i.ToString();
				go.transform.localPosition = new Vector3(x, 0, 0);
				var image = go.GetComponent<UnityEngine.UI.Image>();
				this.dots.Add(image);
			}
			this.dotPrefab.SetActive(false);
		}

		private void ClearDots()
		{
			for(var i = 0; i < this.dots.Count; i++)
			{
				var dot = this.dots[i];
				if(null != dot)
				{
					UnityEngine.Object.Destroy(dot.gameObject);
				}
			}
			this.dots.Clear();
		}

		private void RefreshDots()
		{
			if(null == this.dots || 0 >= this.dots.Count)
				return;
			for(var i = 0; i < this.dots.Count; i++)
			{
				var dot = this.dots[i];
				if(null == dot)
				{
					continue;
				}
				if(this.pageIndex != i)
				{
					dot.sprite = this.dotSprites.GetSprite(DOT_OFF);
					dot.color = dotOffColor;
					dot.SetNativeSize();
				}
				else
				{
					dot.sprite = this.dotSprites.GetSprite(DOT_ON);
					dot.color = dotOnColor;
					dot.SetNativeSize();
				}
			}
		}

		public int GetNumberOfCells(EnhancedScroller scroller)
		{
			return this.dataList.Count;
		}

		public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
		{
			// Every page has the same size, the serialized space value.
			return this.space;
		}

		public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
		{
			// The scroller hands back a reused view, so its name and item are reset for the data
			// index it now shows.
			var cellview = this.scroller.GetCellView(this.cellViewPrefab) as LobbyNewsCellView;
			if(null != cellview)
			{
				cellview.name = dataIndex.ToString();
				cellview.SetItem(dataList[dataIndex], delegate(GameObject go) { DoEvent(EVENT.Item, go); });
			}
			return cellview;
		}
	}
}
