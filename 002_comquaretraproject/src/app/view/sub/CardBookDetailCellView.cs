/*
 * A scroller cell for one detail row: a theme image loaded from the CDN, a grid of marked card
 * views, a separator line and a receipt button. SetItem follows the same create-or-reuse scheme as
 * the all-cards cell. It creates card views from the prefab only past the existing list and wires
 * the receipt button once. RefreshCellView then pulls a Param from the stored handler and applies
 * the theme, the card marks and the visibility of the line and the button. GetParam reuses one
 * cached Param, whose Dispose resets the two visibility flags to true instead of false.
 */
namespace com.quaretra.project.app.view.sub {
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using EnhancedUI.EnhancedScroller;
	using Ext.Unity3D;
	using Ext.Unity3D.Cdn;
	using Ext.Unity3D.UI;
	using WWWFile = Ext.Unity3D.Cdn.WWWFile;

	public class CardBookDetailCellView : EnhancedScrollerCellView {

		public class Param : IDisposable {
			public WWWFile.DownloadPath	themePath;
			public bool isUpdated;
			public List<CardCollectionView.Params> cardParam;
			public bool isLineVisible;

			public bool isMe;
			/// <summary>
			/// These reset values mean an unfilled Param shows both the line and the receipt
			/// button.
			/// </summary>
			public void Dispose() {
				themePath = null;
				isUpdated = false;
				cardParam = null;
				isLineVisible = true;
				isMe = true;
			}
		}

		protected CardBookDetailCellView.Param paramBuffer;	// キャッシュ

		[SerializeField] 
		private Animation themeUpdatedAni;		// テーマ 更新時の ani
		[SerializeField] 
		private RawImage	theme;

		/// <summary>
		/// Returns the cached Param cleared by Dispose, so a caller holding an earlier result sees
		/// it reset.
		/// </summary>
		public CardBookDetailCellView.Param GetParam() {
			if (paramBuffer != null) {
				paramBuffer.Dispose ();
				return paramBuffer;
			} else {
				return paramBuffer = new CardBookDetailCellView.Param();
			}
		}

		// カードのスタートポジション
		[SerializeField]
		private UnityEngine.Vector2 startPosition = new Vector2(-215.0f, -20.0f);
		[SerializeField]
		private UnityEngine.Vector2 cardInterval  = new Vector2(104.0f, -142.0f);
		[SerializeField]
		private int maxColumn = 6;

		[SerializeField]
		private ButtonCache btnReceipt;

		[SerializeField]
		private Image		line;

		[SerializeField]
		private CardCollectionView itemPrefab;

		[SerializeField]
		private List<CardCollectionView> itemList;
		public List<CardCollectionView> ItemList { get { return itemList; } }
		[SerializeField]
		private bool 		isInstantiate;

		private bool 		isAlreadyUpdated;

		private void Awake() {
			this.isInstantiate = false;
			this.isAlreadyUpdated = false;
		}

		public override void RefreshCellView ( ) {
			if ( this.eventCallback != null ) {
				var p = this.eventCallback ( this, this.dataIndex );
				// theme
				this.theme.SetCdnTexture( photoPath : p.themePath, 
				                          defaultTexture : null, 
				                          succeed : null, 
				                          completed : true );
				// The update animation plays on every refresh while isUpdated is true; nothing in
				// this class limits it to a single play.
				if ( p.isUpdated ) {
					this.themeUpdatedAni.ForcePlay( true );
				}
				// cards --->
				for ( var i=0; i < this.itemList.Count; ++i ) {
					var item = this.itemList[i];
					if ( item != null && item.gameObject.activeSelf )	{
						item.RefreshWithMark( p.cardParam[i] );
					}
				} // <--- cards
				// Line and receipt button visibility are set on every refresh, so a reused cell
				// takes on the flags of its new row.
				this.line.gameObject.SetActive(p.isLineVisible);
				this.btnReceipt.gameObject.SetActive(p.isMe);
			}
		}

		public delegate CardBookDetailCellView.Param EventCallback ( CardBookDetailCellView view, int dataIndex );

		private CardBookDetailCellView.EventCallback eventCallback;

		public void SetItem(int memberCount
			, CardBookDetailCellView.EventCallback handler
			,System.Action<CardCollectionView> callback = null
			,System.Action receiptCallback = null) {

			if ( this.itemPrefab == null ) {
				return;
			}
			// The handler and the receipt listener are bound only on the first call after Awake;
			// receiptCallback from later calls is never attached.
			if ( ! this.isInstantiate ) {
				this.itemList = new List<CardCollectionView> ( );
				this.eventCallback = handler;
				this.isInstantiate = true;
				this.btnReceipt.Button.onClick.RemoveAllListeners();
				this.btnReceipt.Button.onClick.AddListener( () => {
					if ( receiptCallback != null ) {
						receiptCallback ( );
					} // end of if
				} );
			} // end of if
			if ( this.itemList != null ) {
				// All items are hidden first and only the first memberCount are shown again, which
				// covers rows with fewer cards than a recycled cell had before.
				for ( int i=0 ; i<this.itemList.Count ; ++i ) {
					var item = this.itemList[i];
					if ( item != null ) {
						item.gameObject.SetActive(false);
					}
				}
				for ( int i=0 ; i<memberCount ; ++i ) {
					if ( i < this.itemList.Count ) {
						var item = this.itemList[i];
						if ( item != null ) {
							item.gameObject.SetActive(true);
						}
					} else {
						// New card views are made only for indexes past the existing list, and
						// they keep the callback given at creation.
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
				// With maxColumn 6, index 7 sits in column 1 of row 1, giving x = -215 + 104 =
				// -111 and y = -20 - 142 = -162.
				var x = startPosition.x + cardInterval.x * (index % maxColumn); 
				var y = startPosition.y + cardInterval.y * (index / maxColumn); 
				go.transform.localPosition = new Vector2 ( x , y );
				// card
				var comp = go.GetComponent<CardCollectionView>();
				if ( comp == null ) {
					return ;
				}
				// button -->
				var b = comp.Button;
				if ( b != null ) {
					b.Button.onClick.RemoveAllListeners();
					b.Button.onClick.AddListener( () => {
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
