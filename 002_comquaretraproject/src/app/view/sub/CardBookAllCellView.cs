/*
 * A scroller cell that shows a group name, a card count and a grid of card views laid out in rows.
 * SetItem makes card views from the prefab when more are needed and reuses earlier ones by
 * switching them on and off. It then calls RefreshCellView, which asks the handler stored by the
 * first SetItem call for a Param and passes each card's params to the active views. GetParam hands
 * out one reused Param per cell, so a caller fills it just before returning it from the handler.
 */
namespace com.quaretra.project.app.view.sub {
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using EnhancedUI.EnhancedScroller;

	public class CardBookAllCellView : EnhancedScrollerCellView {

		public class Param : IDisposable {
			public string			groupName;
			public string 			cardCount;
			public List<CardCollectionView.Params> cardParam;
			public void Dispose() {
				groupName = null;
				cardCount = null;
				cardParam = null;
			}
		}
		protected CardBookAllCellView.Param paramBuffer;	// キャッシュ
		/// <summary>
		/// After the first call this returns the same cached object each time, cleared by Dispose,
		/// so an earlier result is wiped by the next call.
		/// </summary>
		public CardBookAllCellView.Param GetParam() {
			if (paramBuffer != null) {
				paramBuffer.Dispose ();
				return paramBuffer;
			} else {
				return paramBuffer = new CardBookAllCellView.Param();
			}
		}

		// カードのスタートポジション
		[SerializeField]
		private 
		UnityEngine.Vector2 startPosition = new Vector2(-400.0f, -50.0f);
		/// <summary>
		/// x is the gap between columns and y the step between rows; the negative y places each new
		/// row below the one before.
		/// </summary>
		[SerializeField]
		private 
		UnityEngine.Vector2 cardInterval  = new Vector2(100.0f, -137.0f);
		/// <summary>
		/// Number of cards per row before the layout wraps to the next row.
		/// </summary>
		[SerializeField]
		private 
		int maxColumn = 9;

		[SerializeField]
		private Text		name;
		[SerializeField]
		private Text		count;
		[SerializeField]
		private Image		line;

		[SerializeField]
		private CardCollectionView itemPrefab;

		[SerializeField]
		private List<CardCollectionView> itemList;
		public List<CardCollectionView> ItemList { get { return itemList; } }
		[SerializeField]
		private bool 		isInstantiate;

		private void Awake() {
			this.isInstantiate = false;
		}

		public override void RefreshCellView ( ) {
			if ( this.eventCallback != null ) {
				// cardParam needs at least as many entries as there are active items, since item i
				// is filled from cardParam[i].
				var p = this.eventCallback ( this, this.dataIndex );
				this.name.text = p.groupName;
				this.count.text = p.cardCount;
				for ( var i=0; i < this.itemList.Count; ++i ) {
					var item = this.itemList[i];
					if ( item != null && item.gameObject.activeSelf )	{
						item.Refresh ( p.cardParam[i] );
					}
				}
			}
		}

		public delegate CardBookAllCellView.Param EventCallback ( CardBookAllCellView view, int dataIndex );

		private CardBookAllCellView.EventCallback eventCallback;

		public void SetItem(int cardCount
			, CardBookAllCellView.EventCallback handler
			, System.Action<CardCollectionView> callback = null) {

			if ( this.itemPrefab == null ) {
				return;
			}
			// The handler is stored only on the first call after Awake; later calls keep that
			// first handler even if they pass another.
			if ( ! this.isInstantiate ) {
				this.itemList = new List<CardCollectionView> ( );
				this.eventCallback = handler;
				this.isInstantiate = true;
			}
			if ( this.itemList != null ) {
				// All items are hidden first and only the first cardCount are shown again; with 5
				// existing items and cardCount 3, items 3 and 4 stay hidden.
				for ( int i=0 ; i<this.itemList.Count ; ++i ) {
					var item = this.itemList[i];
					if ( item != null ) {
						item.gameObject.SetActive(false);
					}
				}
				for ( int i=0 ; i<cardCount ; ++i ) {
					if ( i < this.itemList.Count ) {
						var item = this.itemList[i];
						if ( item != null ) {
							item.gameObject.SetActive(true);
						}
					} else {
						// Indexes beyond the current list get a new card view, so the list grows
						// only up to the largest count requested so far.
						this.CreateItem(i,callback);
					}
				}
			}
			this.RefreshCellView ( );
		}
		private void CreateItem(int index
			,System.Action<CardCollectionView> callback = null) {
			var go = GameObject.Instantiate( this.itemPrefab.gameObject) as GameObject;
			if ( go != null ) {
				go.name = index.ToString();
				go.transform.SetParent ( this.transform );
				go.transform.localScale = Vector3.one;
				// With maxColumn 9, index 10 falls in column 1 of row 1, giving x = -400 + 100 =
				// -300 and y = -50 - 137 = -187.
				var x = startPosition.x + cardInterval.x * (index % maxColumn); 
				var y = startPosition.y + cardInterval.y * (index / maxColumn); 
				go.transform.localPosition = new Vector2 ( x , y );
				// card
				var comp = go.GetComponent<CardCollectionView>();
				if ( comp == null ) {
					return ;
				}
				// button -->
				var b = go.GetComponent<Button> ( );
				if ( b != null ) {
					// Clearing the listeners first leaves exactly one click handler, which keeps
					// the callback passed in when this item was created.
					b.onClick.RemoveAllListeners();
					b.onClick.AddListener( () => {
						if ( callback != null ) {
							callback ( comp );
						} // end of if
					} );
				} // end of if
				this.itemList.Add ( comp );
			} // end of if
		}
	}
}
