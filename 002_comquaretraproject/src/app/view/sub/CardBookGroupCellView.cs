/*
 * A scroller cell that shows one group's cover: status, emblem, name, new mark, a looping line
 * animation at max level and a reflection animation for an updated theme. The first SetItem call
 * stores the listener and binds the click callback, and every call resets the scale and refreshes
 * the cell. RefreshCellView asks the listener for a Param by dataIndex and passes it to Refresh,
 * which applies each part. GetParam reuses one cached Param per cell.
 */
namespace com.quaretra.project.app.view.sub {
	using System;
	using EnhancedUI.EnhancedScroller;
	using UnityEngine;
	using UnityEngine.UI;
	using Ext.Unity3D;
	using Ext.Unity3D.Cdn;
	using Ext.Unity3D.UI;
	using WWWFile = Ext.Unity3D.Cdn.WWWFile;

	public class CardBookGroupCellView : EnhancedScrollerCellView {
		public class Param : IDisposable {
			public CardBookStatusView.Param statusParams;
			public WWWFile.DownloadPath emblemPath;
			public string groupName;
			public bool isNew;
			public bool isRGrade;
			public bool isMaxLevel;
			public bool isUpdatedTheme;
			public void Dispose() {
				this.statusParams = null;
				this.emblemPath = null;
				this.groupName = null;
				this.isNew = false;
				this.isRGrade = false;
				this.isMaxLevel = false;
			}
		}
		protected CardBookGroupCellView.Param paramBuffer;	// キャッシュ
		/// <summary>
		/// The same object comes back on every call after the first, cleared by Dispose.
		/// </summary>
		public CardBookGroupCellView.Param GetParam() {
			if (paramBuffer != null) {
				paramBuffer.Dispose ();
				return paramBuffer;
			} else {
				return paramBuffer = new CardBookGroupCellView.Param();
			}
		}

		/// <summary>
		/// The RectTransform lookup is done once and then kept in this field for the lifetime of
		/// the component.
		/// </summary>
		private RectTransform cachedRectTransform;
		public RectTransform CachedRectTransform { get {
				if ( this.cachedRectTransform == null ) {
					this.cachedRectTransform = this.GetComponent<RectTransform>();
				}
				return cachedRectTransform;
			}
		}
		// Item --->
		[SerializeField]
		private ButtonCache button;
		[SerializeField]
		private CardBookStatusView status;
		[SerializeField]
		private Emblem emblem;
		[SerializeField]
		private Text groupName;
		[SerializeField]
		private Image newMark;
		[SerializeField]
		private UICache reflection;							// 表紙の上で光の kirakira ani
		[SerializeField]
		private UICache line;

		[SerializeField]
		private ParticleEngine particle;
		// <--- Item


		[SerializeField]
		private bool 		isInstantiate;

		public delegate Param OnEventListener ( CardBookGroupCellView view, int dataIndex );
		private OnEventListener onEventListener;

		private bool isAlreadyUpdated;

		private void Awake() {
			this.isInstantiate = false;
			this.isAlreadyUpdated = false;
		}

		private void Refresh ( Param p ) {
			this.status.Refresh ( p.statusParams );
			this.emblem.UpdateEmblem ( p.emblemPath, Emblem.DIRECTION.LeftTop );
			this.groupName.text = p.groupName;
			this.newMark.gameObject.SetActive ( p.isNew );
			// At max level the line is shown before its animation is forced to play; otherwise the
			// animation is stopped before the object is hidden.
			if ( p.isMaxLevel ) {
				this.line.gameObject.SetActive ( true );
				this.line.animation.ForcePlay ( true );
			} else {
				this.line.animation.ForceStop ( true );
				this.line.gameObject.SetActive ( false );
			}

			// The reflection plays at most once for each cell instance between Awake calls, so a
			// recycled cell that has already played it does not play it again for another group.
			if ( p.isUpdatedTheme && ! isAlreadyUpdated ) {
				this.isAlreadyUpdated = true;
				this.reflection.animation.ForcePlay ( true );
			}
		}

		public override void RefreshCellView ( ) {
			if ( this.onEventListener != null ) {
				// Logs the data and cell index on every refresh.
				Debug.LogFormat ( "<color=lime>index: {0}, cell: {1}</color>", this.dataIndex, this.cellIndex );
				this.Refresh ( this.onEventListener ( this, this.dataIndex ) );
			}
		}

		public void SetItem(
			OnEventListener handler,
			System.Action<GameObject> callback = null) {
			// The listener and the click callback are bound only on the first call; later calls
			// just reset the scale and redraw with the listener stored then.
			if ( !this.isInstantiate ) {
				this.isInstantiate = true;
				this.onEventListener = handler;
				this.CachedRectTransform.localScale = Vector3.one;
				this.RefreshCellView ( );
				// button -->
				this.button.Button.onClick.RemoveAllListeners();
				this.button.Button.onClick.AddListener( () => {
					if ( callback != null ) {
						callback ( this.gameObject );
					} // end of if
				} );
				return;
 			} else {
				this.CachedRectTransform.localScale = Vector3.one;
 				this.RefreshCellView ( );
				return;
			}
		}
	}
}
