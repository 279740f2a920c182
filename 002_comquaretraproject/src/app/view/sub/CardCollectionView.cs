/*
 * Shows one owned card with an optional status mark and a look that depends on whether the card is
 * valid. RefreshWithMark refreshes the card and then picks at most one mark sprite. OnRefresh sets
 * the photo material, the tint and the button state from the extended parameters held in the base
 * class's paramBuffer.
 */
using SysDiag = System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

using Ext.Unity3D;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{
    /// <summary>
    /// 獲得済みカード表示
    /// </summary>
    public class CardCollectionView : CardView
    {
        /// <summary>
        /// マーク
        /// </summary>
        private const int SPRITE_EQUIP = 0;
        private const int SPRITE_MATERIAL = 1;
        private const int SPRITE_NEW = 2;

        /// <summary>
        /// パラメータ
        /// </summary>
        public new class Params : CardView.Params
        {
            public bool isEquip;
            public bool isMaterial;
            public bool isNew;
            public bool isStencil;
            public bool isValid;
            public bool interactable;

			/// <summary>
			/// 初期化
			/// </summary>
			public Params()
			{
			}

			/// <summary>
			/// 廃棄
			/// </summary>
			public override void Dispose()
			{
				base.Dispose();
				isEquip = false;
				isMaterial = false;
				isNew = false;
				isStencil = false;
				isValid = false;
				// Unlike the other flags, interactable is reset to true, so a reused Params allows
				// interaction unless a caller clears it.
				interactable = true;
			}
		}

#pragma warning disable 649
#pragma warning restore 649
		[SerializeField] ButtonCache button;
		[SerializeField] SpritesComponent markSprites;
		[SerializeField] Image mark;
        [SerializeField] Image ImageEfftect;
        [SerializeField] Material materialAdd;
        [SerializeField] Material materialAddStencil;
        [SerializeField] Material materialGray;
        [SerializeField] Material materialGrayStencil;

		/// <summary>
		/// ボタン
		/// </summary>
		public ButtonCache Button
		{
			get {
				return button;
			}
		}

		/// <summary>
		/// マーク
		/// </summary>
		public bool MarkVisible
		{
			get {
				return mark && mark.gameObject ? mark.gameObject.activeSelf : false;
			}

			set {
				if (mark && mark.gameObject)
				{
					mark.gameObject.SetActive(value);
				}
			}
		}

		/// <summary>
		/// 有効かどうか
		/// </summary>
		public bool IsValid
		{
			get;
			private set;
		}

		/// <summary>
		/// 獲得済みカード表示（マーク付き）
		/// </summary>
		/// <param name="p">パラメータ</param>
		public void RefreshWithMark(Params p)
		{
			Refresh(p);

			// The mark is hidden first so that a card with none of the three flags shows nothing.
			// The flags are checked in the order equip, material, new, so an equipped card that is
			// also new shows only the equip mark.
			MarkVisible = false;
			if (mark && mark.gameObject)
			{
				SpriteCache markSprite = null;
				if (p.isEquip)			{ markSprite = markSprites.GetSpriteCache(SPRITE_EQUIP);	}
				else if (p.isMaterial)	{ markSprite = markSprites.GetSpriteCache(SPRITE_MATERIAL); }
				else if (p.isNew)		{ markSprite = markSprites.GetSpriteCache(SPRITE_NEW); }

				if (markSprite != null)
				{
					mark.sprite = markSprite.sprite;
					MarkVisible = true;
				}
			}
		}

		/// <summary>
		/// 効果結果
		/// </summary>
		protected override void OnRefresh()
		{
			base.OnRefresh();

			// The cast requires paramBuffer to hold this subclass's Params; a plain
			// CardView.Params would throw InvalidCastException.
			Params p = (Params)paramBuffer;
            
            IsValid = p.isValid;

            // Stencil cards use the stencil variants of both materials. A valid card gets no
            // override material and full white; an invalid one gets the gray material at 50%
            // alpha.
            if (p.isStencil)
            {
                photo.material = p.isValid ? null : materialGrayStencil;
                photo.color = p.isValid ? Color.white : new Color(1f, 1f, 1f, 0.5f);
                if (ImageEfftect && ImageEfftect.gameObject) { ImageEfftect.material = materialAddStencil; }
            }
            else
            {
                photo.material = p.isValid ? null : materialGray;
                photo.color = p.isValid ? Color.white : new Color(1f, 1f, 1f, 0.5f);
                if (ImageEfftect && ImageEfftect.gameObject) { ImageEfftect.material = materialAdd; }
            }

			// The button is enabled only when interaction is allowed and the card is not valid.
			if (p.interactable && !p.isValid ) {

				button.Interactable = true;
			
			} else {
				
				button.Interactable = false;

			}
		}
	}
}
