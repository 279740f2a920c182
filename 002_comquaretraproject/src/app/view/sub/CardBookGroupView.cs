/*
 * A list of group cells backed by an EnhancedScroller, with this view acting as the scroller's
 * delegate. SetItemSetting sets the row count and the listener, then reloads. The scroller asks
 * for a count, a fixed row size and a cell view for each index. Each cell is set up through
 * SetItem, and its clicks are forwarded as EVENT.Item with the cell's GameObject.
 */
namespace com.quaretra.project.app.view.sub {
	using EnhancedUI.EnhancedScroller;
	using UnityEngine;

	public class CardBookGroupView : View, IEnhancedScrollerDelegate {
		
		[SerializeField]
		private EnhancedScroller scroller;
		[SerializeField]
		private EnhancedScrollerCellView cellViewPrefab;
		[SerializeField]
		private float space;

		public enum EVENT {
			Item,
		}

		private CardBookGroupCellView.OnEventListener onEventListener;

		public EnhancedScroller Scroller { get { return this.scroller; } }

		private int maxCount;

		private void Start() {
			// The delegate is assigned in Start, so the scroller has no data source before this
			// runs.
			this.scroller.Delegate = this;
		}

		public void SetItemSetting ( int maxCount,
									 CardBookGroupCellView.OnEventListener eventListener ) {
			this.maxCount = maxCount;
			this.onEventListener = eventListener;
			// Reloads every row and scrolls back to the start; 0 is the scroll position factor.
			this.scroller.ReloadData ( 0f );
		}
		public void Refresh ( ) {
			// Redraws only the cells already visible, without changing the row count.
			this.scroller.RefreshActiveCellViews ( );
		}

		public int GetNumberOfCells ( EnhancedScroller scroller) {
			return this.maxCount;
		}
		
		public float GetCellViewSize ( EnhancedScroller scroller , int dataIndex ) {
			return this.space;
		}
		
		public EnhancedScrollerCellView GetCellView ( EnhancedScroller scroller , int dataIndex , int cellIndex ) {
			// The cell is recycled or made from the prefab; if the prefab is not a
			// CardBookGroupCellView, the cast yields null and null is returned.
			var cellView = this.scroller.GetCellView ( this.cellViewPrefab ) as CardBookGroupCellView;
			if ( cellView != null ) {
				cellView.name = dataIndex.ToString();
				cellView.dataIndex = dataIndex;
				cellView.cellIndex = cellIndex;
				// The listener is passed on each call, but a recycled cell keeps the one it stored
				// on its first SetItem.
				cellView.SetItem ( this.onEventListener,
								   ( GameObject go ) => {
					this.DoEvent(EVENT.Item, go);
				} );
			}
			return cellView;
		}

	}
}
