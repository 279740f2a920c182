/*
 * Shows a purchase confirmation popup for one store item. OnBuild reads the Params held in
 * paramBuffer and hides all seven item views. It then fills and shows only the view that matches
 * Params.type, copying the image path, the price and any type-specific fields into that view's own
 * param. It also places the message block, and either shows a gift button beside the OK button or
 * hides it. Clicks on the gift button, and on the detail button of the Recommend and Special
 * views, go to callbacks in Params, and each callback receives this popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D;
using Ext.Unity3D.UI;
using Ext.Unity3D.Cdn;
using Ext.Collection.AntiGC;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	public class StoreBuyPopup : Popup
	{
		// serialize
		[SerializeField] private DiamondStoreItem diamondStoreItem;
		[SerializeField] private StoreItem rhythmPointStoreItem;
		[SerializeField] private StoreItem headphoneStoreItem;
		[SerializeField] private CardPackStoreItem cardPackStoreItem;
		[SerializeField] private InvenExpandStoreItem invenExpandStoreItem;
		[SerializeField] private RecommendStoreItem recommendStoreItem;
		[SerializeField] private SpecialStoreItem specialStoreItem;
		[SerializeField] private ButtonCache btnGift;

		/// <summary>
		/// The order differs from StorePopup.TYPE: here Diamond is 0, while there Recommend is 0.
		/// The two enums therefore do not map to each other by integer value.
		/// </summary>
		public enum TYPE
		{
			Diamond,
			RhythmPoint,
			Headphone,
			CardPack,
			InvenExpand,
			Recommend,
			Special,
		}

		/// <summary>
		/// paramBuffer must hold this concrete type, because OnBuild and OnClickOverride both cast
		/// it. OnBuild reads only the fields for the chosen type: isPriceMax for InvenExpand,
		/// isNormal, isReflection and packIndex for CardPack, and priceSymbol for Diamond and
		/// Special.
		/// </summary>
		public class Params : Popup.Params
		{
			/// <summary>
			/// OnBuild assigns this anchored Y to the message block before it fills any item view.
			/// </summary>
			public int messageHeight;
			public TYPE type;

			public bool isGift;
			public string btnGiftText;
			public WWWFile.DownloadPath itemPath;
			public bool isPriceMax;
			public string price;
            public string priceSymbol = string.Empty;
			public bool isNormal;
			public bool isReflection;
			public int packIndex;

			/// <summary>
			/// Both callbacks are optional, and when one is null the matching click does nothing.
			/// </summary>
			public Action<StoreBuyPopup> giftClickedCallback;
			public Action<StoreBuyPopup> detailClickedCallback;
		}

        protected override void OnBuild()
        {
            base.OnBuild();

            Params p = (Params)paramBuffer;

            messageBase.rectTransform.SetAnchoredPositionY(p.messageHeight);

            // Every view is hidden first, so a popup rebuilt with a different type never leaves
            // the previous view visible.
            diamondStoreItem.Inactive();
            rhythmPointStoreItem.Inactive();
            headphoneStoreItem.Inactive();
            cardPackStoreItem.Inactive();
            invenExpandStoreItem.Inactive();
            recommendStoreItem.Inactive();
            specialStoreItem.Inactive();

            switch (p.type)
            {
                case TYPE.Diamond:
                    {
                        var param = new DiamondStoreItem.Param();

                        param.itemPath = p.itemPath;
                        param.price = p.price;
                        param.priceSymbol = p.priceSymbol;

                        diamondStoreItem.Active();
                        diamondStoreItem.Refresh(param);
                    }
                    break;

                case TYPE.RhythmPoint:
                    {
                        // The rhythm point and headphone views start from the object their own
                        // GetParam returns rather than a new Param. Any field not set here keeps
                        // the value that object already holds.
                        StoreItem.Param param = rhythmPointStoreItem.GetParam();

                        param.itemPath = p.itemPath;
                        param.price = p.price;

                        rhythmPointStoreItem.Active();
                        rhythmPointStoreItem.Refresh(param);
                    }
                    break;

                case TYPE.Headphone:
                    {
                        StoreItem.Param param = headphoneStoreItem.GetParam();

                        param.itemPath = p.itemPath;
                        param.price = p.price;

                        headphoneStoreItem.Active();
                        headphoneStoreItem.Refresh(param);
                    }
                    break;

                case TYPE.CardPack:
                    {
                        var param = new CardPackStoreItem.Param();

                        param.itemPath = p.itemPath;
                        param.price = p.price;
                        param.isNormal = p.isNormal;
                        param.isReflection = p.isReflection;
                        param.packIndex = p.packIndex;

                        cardPackStoreItem.Active();
                        cardPackStoreItem.Refresh(param);
                    }
                    break;

                case TYPE.InvenExpand:
                    {
                        var param = new InvenExpandStoreItem.Param();

                        param.itemPath = p.itemPath;
                        param.price = p.price;
                        param.isPriceMax = p.isPriceMax;
                        // priceMax receives the same price string as price.
                        param.priceMax = p.price;

                        invenExpandStoreItem.Active();
                        invenExpandStoreItem.Refresh(param);
                    }
                    break;

                case TYPE.Recommend:
                    {
                        var param = new RecommendStoreItem.Param();

                        param.itemPath = p.itemPath;
                        param.price = p.price;
                        param.igonre = true;

                        recommendStoreItem.Active();
                        recommendStoreItem.Refresh(param);
                        // The lambda captures p from this build, so a detail click reports through
                        // the callback of the Params in use when OnBuild ran.
                        recommendStoreItem.BindEvent(RecommendStoreItem.EVENT.Detail, (evt, arg) =>
                        {
                            if (null != p.detailClickedCallback)
                            {
                                p.detailClickedCallback.Invoke(this);
                            }
                        });
                    }
                    break;

                case TYPE.Special:
                    {
                        // Special also starts from its GetParam object, and the item path goes
                        // into imagePath rather than itemPath.
                        SpecialStoreItem.Param param = specialStoreItem.GetParam();

                        param.imagePath = p.itemPath;
                        param.price = p.price;
                        param.priceSymbol = p.priceSymbol;

                        specialStoreItem.Active();
                        specialStoreItem.Refresh(param);
                        specialStoreItem.BindEvent(SpecialStoreItem.EVENT.Detail, (evt, arg) =>
                        {
                            if (null != p.detailClickedCallback)
                            {
                                p.detailClickedCallback.Invoke(this);
                            }
                        });
                    }
                    break;
            }

            // With a gift button, OK moves 132 units right so the two buttons share the row.
            // Without one, OK goes back to x 0, so a reused popup does not keep the earlier
            // offset.
            if (p.isGift)
            {
                btnOk.rectTransform.SetAnchoredPositionX(132.0f);
                btnGift.Text = p.btnGiftText;
                btnGift.gameObject.SetActive(true);
                btnGift.IsSweep = true;
            }
            else
            {
                btnOk.rectTransform.SetAnchoredPositionX(0.0f);
                btnGift.gameObject.SetActive(false);
            }
        }

        protected override bool OnClickOverride(GameObject go)
        {
            // A gift click is handled here and returns false without reaching the base handler.
            // Clicks on every other object go to the base handler.
            if (go == btnGift.gameObject)
            {
                var p = (Params)paramBuffer;

                if (null != p.giftClickedCallback)
                {
                    p.giftClickedCallback.Invoke(this);
                }

                return false;
            }

            return base.OnClickOverride(go);
        }
	}
}
