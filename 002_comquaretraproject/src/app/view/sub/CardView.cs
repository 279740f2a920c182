/*
 * Shows one card: a photo, a tier badge, a level as a number or a star sprite, a glow effect and
 * an optional reflection. Refresh stores the params and calls OnRefresh, which first hides every
 * part and then shows only what the params ask for. Photo and tier textures load from the CDN, and
 * they become visible in the success callbacks. Without a photoPath, only the default photo is
 * shown. The visibility properties do nothing when their reference is unassigned or destroyed, and
 * they report false in that case.
 */
namespace com.quaretra.project.app.view.sub {
	using System;
	using UnityEngine;
	using UnityEngine.UI;
	using Ext.Unity3D.UI;
	using Ext.Unity3D.Cdn;
	using WWWFile = Ext.Unity3D.Cdn.WWWFile;

	/// <summary>
	/// card を表示するための view
	///	・デフォルト値が指定されていた場合は、デフォルト画像を表示
	///	・cdn の画像が指定されていた場合は、cdn の画像を表示する
	///	・レベルは R カードなら数値、それ以外は星の画像で表示する
	/// </summary>
	public class CardView : View {

		/// <summary>
		/// card 情報を保存するクラス
		/// </summary>
		public class Params : IDisposable {

			public WWWFile.DownloadPath photoPath;
			public WWWFile.DownloadPath tierPath;
			public int tier;
			public bool isRCard;
			public bool useReflection;

			public int maxLevel;
			public int level;

			public virtual void Dispose() {
				this.photoPath = null;
				this.tierPath = null;
				this.tier = 0;
				this.isRCard = false;
				this.useReflection = false;
				this.maxLevel = 0;
				this.level = 0;
			}

		}

		// reference
		[SerializeField] 
		protected Texture2D photoTexture;								// デフォルト photoTexture
		[SerializeField] 
		protected RawImage photo;										// 写真

		[SerializeField] 
		protected Texture2D tierTexture;								// デフォルト tierTexture
		[SerializeField] 
		protected RawImage tier;										// 階級

		[SerializeField] 
		protected Ext.Unity3D.UI.SpritesComponent starSprites;			// 星の画像
		[SerializeField] 
		protected Image starLevel;										// レベル --> イメージ
		[SerializeField] 
		protected NumberBox numberLevel;								// レベル --> 数値

		[SerializeField] 
		protected AnimationClips effect;								// 輝くエフェクト
		[SerializeField]
		protected AnimationClips reflection;							// 反射の輝き

		/// <summary>
		/// Returns the cached Params cleared by Dispose on every call after the first, so one
		/// object is shared between calls.
		/// </summary>
		public CardView.Params GetParam ( ) {
			if ( this.paramBuffer != null ) {
				this.paramBuffer.Dispose ( );
				return this.paramBuffer;
			}
			return this.paramBuffer = new CardView.Params ( );
		}

		protected CardView.Params paramBuffer;

		public bool PhotoVisible {
			get {
				// Unity's bool conversion on objects is false for unassigned or destroyed
				// references, which keeps these getters and setters from throwing.
				return ( this.photo && this.photo.gameObject )
					? this.photo.gameObject.activeSelf
					: false;
			}
			set {
				if ( this.photo && this.photo.gameObject ) {
					this.photo.gameObject.SetActive ( value );
				}
			}
		}
		public bool TierVisible {
			get {
				return ( this.tier && this.tier.gameObject )
					? this.tier.gameObject.activeSelf
					: false;
			}
			set {
				if ( this.tier && this.tier.gameObject ) {
					this.tier.gameObject.SetActive ( value );
				}
			}
		}
		public bool StarLevelVisible {
			get {
				return ( this.starLevel && this.starLevel.gameObject )
					? this.starLevel.gameObject.activeSelf
					: false;
			}
			set {
				if ( this.starLevel && this.starLevel.gameObject ) {
					this.starLevel.gameObject.SetActive ( value );
				}
			}
		}
		public bool NumberLevelVisible {
			get {
				return ( this.numberLevel && this.numberLevel.gameObject )
					? this.numberLevel.gameObject.activeSelf
					: false;
			}
			set {
				if ( this.numberLevel && this.numberLevel.gameObject ) {
					this.numberLevel.gameObject.SetActive ( value );
				}
			}
		}
		public bool EffectVisible {
			get {
				return ( this.effect && this.effect.gameObject )
					? this.effect.gameObject.activeSelf
					: false;
			}
			set {
				if ( this.effect && this.effect.gameObject ) {
					this.effect.gameObject.SetActive ( value );
				}
			}
		}

		public bool UseReflection { get; private set; }
		public void ShowReflection ( ) {
			// The reflection appears only if the last refresh set UseReflection; Hide clears that
			// flag.
			if ( this.reflection && this.reflection.gameObject && this.UseReflection ) {
				this.reflection.gameObject.SetActive ( true );
			} 
		}
		public void HideReflection ( ) {
			if ( this.reflection && this.reflection.gameObject ) {
				this.reflection.gameObject.SetActive ( false );
			}
		}

		public void Refresh ( CardView.Params p ) {
			this.paramBuffer = p;
			this.OnRefresh ( );
		}
		protected virtual void OnRefresh  ( ) {
			// Everything is hidden first so no part of a previously shown card is left visible.
			this.Hide ( );
			var p = this.paramBuffer;
			if ( p.photoPath != null ) {
				// photo
				this.photo.SetCdnTexture ( photoPath   : p.photoPath, 
				                           defaultTexture : this.photoTexture, 
				                           succeed   : ( bool succeed ) => { this.PhotoVisible = true; }, 
				                           completed : false );
				// tier
				if ( p.tierPath != null ) {
					this.tier.SetCdnTexture ( photoPath : p.tierPath, 
					                          defaultTexture : null, 
					                          succeed   : ( bool succeed ) => { this.TierVisible = true; }, 
					                          completed : true );
				} else {
					// With no tierPath, the default tier texture is shown at its native size.
					this.tier.texture = this.tierTexture;
					this.tier.SetNativeSize ( );
					this.TierVisible = true;
				}
				// star/number
				this.SetLevel ( p );
				// effect
				this.EffectVisible = p.isRCard;
				// UseReflection is set only in this branch; without a photo it stays false from
				// Hide.
				this.UseReflection = p.useReflection;
			} else {
				this.photo.texture = this.photoTexture;
				this.PhotoVisible = true;
			}
		}
		public override void Hide ( ) {
			this.PhotoVisible = false;
			this.TierVisible = false;
			this.StarLevelVisible = false;
			this.NumberLevelVisible = false;
			this.EffectVisible = false;
			this.UseReflection = false;
			this.HideReflection ( );
		}

		private void SetLevel ( CardView.Params p ) {
			// A level of 0 or below shows neither the number nor the stars.
			if ( 0 < p.level ) {
				if ( p.isRCard ) {
					this.numberLevel.Value = ( uint ) p.level;
					this.NumberLevelVisible = true;
				} else {
					// Star sprites are grouped by tier in blocks of maxLevel: tier 2, maxLevel 5,
					// level 3 gives sprite 2*5 + (3-1) = 12.
					var offset = p.tier * p.maxLevel;
					var n = p.level - 1;
					this.starLevel.sprite = this.starSprites.GetSprite ( offset + n );
					this.StarLevelVisible = true;
				}
			}
		}

	}
}
