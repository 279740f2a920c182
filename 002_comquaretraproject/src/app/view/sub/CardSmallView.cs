/*
 * Builds on CardView: RefreshWithMark runs the normal Refresh and may then turn on one mark,
 * OnRefresh picks the effect material from isStencil, and Hide turns the mark off. RefreshWithMark
 * only ever shows the mark, so a card whose flags are all cleared keeps a mark shown earlier until
 * Hide.
 */
namespace com.quaretra.project.app.view.sub {
	using UnityEngine;
	using UnityEngine.UI;
	using Ext.Unity3D.UI;

	/// <summary>
	/// 小さいカードの view
	///	・装備中 / 素材 / 新規 のマークを一つだけ付けられる (RefreshWithMark)
	///	・ステンシルで切り抜かれる場所では、エフェクトにステンシル用のマテリアルを使う
	/// </summary>
	public class CardSmallView : CardView {

		/// <summary>
		/// Indices into markSprites for the three marks.
		/// </summary>
		private const int SPRITE_EQUIP = 0;
		private const int SPRITE_MATERIAL = 1;
		private const int SPRITE_NEW = 2;

		public new class Params : CardView.Params {

			public bool isEquip;
			public bool isMaterial;
			public bool isNew;
			public bool isStencil;

			public override void Dispose ( ) {
				base.Dispose ( );
				this.isEquip = false;
				this.isMaterial = false;
				this.isNew = false;
				this.isStencil = false;
			}

		}

		[SerializeField]
		private SpritesComponent markSprites;							// マークの画像
		[SerializeField]
		private Image mark;												// マーク
		[SerializeField]
		private Image effectImage;										// 輝くエフェクトの画像
		[SerializeField]
		private Material materialAdd;
		[SerializeField]
		private Material materialAddStencil;

		public bool MarkVisible {
			get {
				// Both getter and setter tolerate a missing mark image; reading then gives false
				// and writing does nothing.
				return ( this.mark && this.mark.gameObject )
					? this.mark.gameObject.activeSelf
					: false;
			}
			set {
				if ( this.mark && this.mark.gameObject ) {
					this.mark.gameObject.SetActive ( value );
				}
			}
		}

		/// <summary>
		/// 装備中が素材より、素材が新規より優先される
		/// </summary>
		public void RefreshWithMark ( CardSmallView.Params p ) {
			this.Refresh ( p );
			if ( p == null || ! this.mark ) {
				return;
			}
			// -1 means no flag is set, and the mark is then left as it was; isMaterial and isNew
			// both true picks index 1.
			int index = -1;
			if ( p.isEquip )			{ index = SPRITE_EQUIP; }
			else if ( p.isMaterial )	{ index = SPRITE_MATERIAL; }
			else if ( p.isNew )			{ index = SPRITE_NEW; }
			if ( 0 <= index ) {
				this.mark.sprite = this.markSprites.GetSprite ( index );
				this.MarkVisible = true;
			}
		}

		protected override void OnRefresh ( ) {
			base.OnRefresh ( );
			var p = this.paramBuffer as CardSmallView.Params;
			if ( this.effectImage ) {
				// A null Params, or one that isn't CardSmallView.Params, falls back to the plain
				// additive material.
				this.effectImage.material = ( p != null && p.isStencil ) ? this.materialAddStencil : this.materialAdd;
			}
		}

		/// <summary>
		/// マークも消す (Refresh だけならマークは出ない)
		/// </summary>
		public override void Hide ( ) {
			base.Hide ( );
			this.MarkVisible = false;
		}

	}
}
