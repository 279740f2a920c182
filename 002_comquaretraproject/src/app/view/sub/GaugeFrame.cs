/*
 * Draws a gauge frame made of a bar, an optional tail marker at the bar's end and an optional
 * decoration that stretches with the bar. Value, from 0 to 1, and width are tied through maxWidth.
 * Setting Value clamps it and redraws the bar, the tail and the decoration. Setting Width only
 * recomputes value and does not redraw. The tail and decoration flags redraw only their own part
 * when they change.
 */
namespace com.quaretra.project.app.view.sub {
	using System;
	using UnityEngine;
	using UnityEngine.UI;
	using Ext.Unity3D;
	using Ext.Unity3D.UI;

	/// <summary>
	/// ゲージの枠
	/// ゲージは伸び縮みするのみで画像が変わることはない
	/// </summary>
	[AddComponentMenu ( "UI/Ext/Gauge Frame" )]
	public class GaugeFrame : ManagedComponent {

		// reference
		[SerializeField] protected Image background;
		[SerializeField] protected Image bar;
		[SerializeField] protected UICache tail;
		[SerializeField] protected UICache decorationCache;
		[SerializeField] protected Graphic decoration;

		/// <summary>
		/// Extra width added before the filled width, and after it only when the gauge is full; see
		/// UpdateDeco.
		/// </summary>
		[SerializeField] protected float decorationPaddingStart;
		[SerializeField] protected float decorationPaddingLast;

		[SerializeField] protected bool isActiveTail;
		[SerializeField] protected bool isActiveDecoration;
		[SerializeField] protected bool isAutoWidth = true;

		[SerializeField] protected float maxWidth = 100f;

		// properties
		[SerializeField] protected float   width = 100f;
		[SerializeField] protected float   value = 1.0f;

		public Image Background { get { return background; } 		}
		public Image Bar { get { return bar; } 						}
		public UICache Tail { get { return tail; } 					}
		public UICache DecorationCache { get { return decorationCache; } }
		public Graphic Decoration { get { return decoration; } 		}
		public float DecorationPaddingStart { get { return decorationPaddingStart; } }
		public float DecorationPaddingLast { get { return decorationPaddingLast; } 	}
		public bool IsAutoWidth { get { return isAutoWidth; } 		}
		public float MaxWidth { get { return maxWidth; } 			}
		public float Width { 
			get { return width; }
			set {
				if ( this.width != value ) {
					this.width = value;
					// Width 50 with maxWidth 100 gives value 0.5; UpdateGauge is not called here,
					// so the display changes only on the next redraw.
					this.value = this.width / this.maxWidth;
				}
			}
		}

		public float Value {
			get { return value; }
			set {
				// Mathf.Clamp01 returns NaN unchanged, so NaN is then mapped to 0 on its own.
				value = Mathf.Clamp01 ( value );
				if ( float.IsNaN ( value ) ) {
					value = 0.0f;
				}
				// Redraws only when the clamped value differs; width becomes maxWidth * value, for
				// example 200 * 0.25 = 50.
				if ( this.value != value ) {
					this.value = value;
					this.width = this.maxWidth * value;
					this.UpdateGauge ( );
				}
			}
		}
		public bool IsActiveTail {
			get { return this.isActiveTail; }
			set {
				if ( this.isActiveTail != value ) {
					this.isActiveTail = value;
					this.UpdateTail ( );
				}
			}
		}
		public bool IsActiveDecoration {
			get { return this.isActiveDecoration; }
			set {
				if ( this.isActiveDecoration != value ) {
					this.isActiveDecoration = value;
					this.UpdateDeco ( );
				}
			}
		}

		/// <summary>
		/// ゲージの更新
		/// </summary>
		public void UpdateGauge() {
			if ( this.bar is Image ) {
				var v = ( Image ) this.bar;
				// The fill is applied only to a Filled image; other image types are left as they
				// are.
				if ( v.type == Image.Type.Filled ) {
					v.fillAmount = this.value;
				}
			}
			this.UpdateTail ( );
			this.UpdateDeco ( );
		}

		/// <summary>
		/// ゲージ末尾の画像の更新
		/// </summary>
		private void UpdateTail ( ) {
			if ( this.tail && this.tail.gameObject ) {
				// The tail shows only strictly between empty and full, and is placed at the bar's
				// x plus width; width 50 puts it 50 units right of the bar.
				if ( this.isActiveTail  && 0 < this.value && this.value < 1.0f ) {
					var v = this.tail.transform.localPosition;
					v.x = this.bar.rectTransform.localPosition.x + this.width;
					this.tail.transform.localPosition = v;
					if ( ! this.tail.gameObject.activeSelf ) {
						this.tail.gameObject.SetActive ( true );
					}
				} else if ( this.tail.gameObject.activeSelf ) {
					this.tail.gameObject.SetActive ( false );
				}
			}
		}

		/// <summary>
		/// 装飾の更新
		/// </summary>
		private void UpdateDeco ( ) {
			// The decoration gates this update, while width and activation are applied to
			// decorationCache.
			if ( this.decoration ) {
				if ( this.isActiveDecoration && 0 < this.value ) {
					// The width is start padding plus bar width, plus end padding only at exactly
					// 1: 10 + 80 + 6 = 96 when full, 10 + 40 = 50 at half of maxWidth 80.
					var v = this.decorationPaddingStart + this.width 
						+ ( ( this.value == 1.0f ) ? this.decorationPaddingLast : 0f );
					if ( this.decoration is Image ) {
						var img = ( Image ) this.decoration;
						if ( img.type == Image.Type.Filled ) {
							img.fillAmount = this.value;
						}
					}
					var r = this.decorationCache.rectTransform;
					r.SetWidth(v);
					if ( ! this.decorationCache.gameObject.activeSelf ) {
						this.decorationCache.gameObject.SetActive ( true );
					}
				} else if ( this.decorationCache.gameObject.activeSelf ) {
					this.decorationCache.gameObject.SetActive ( false );
				}
			}
		}
	}
}
