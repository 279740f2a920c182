/*
 * Shows one message with an optional image, a gift icon and a receipt button. OnAwake binds both
 * buttons to read Params at click time, so they act on the latest build. The receipt handler runs
 * only while isReceipt is true, and the image handler only when there is a URI. OnBuild shows or
 * hides each piece from Params, and ReceiptComplete clears isReceipt and hides the button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D.Cdn;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// One message: its text, an optional image (a link when it has a URI), the gift it carries and
	/// the receipt button while it can be received.
	/// </summary>
	public class MessageContentsPopup : Popup
	{
		public enum GiftType
		{
			RHYTHM_POINT,
			HEADPHONE,
			CARD_PACK_PREMIUM,
		}

		public class Params : Popup.Params
		{
			public long objectID;
			public DateTime expiredTime;
			public bool isReceipt;
			public string receiptText;

			public WWWFile.DownloadPath imageDownloadPath;
			public Uri imageURI;

			public bool isGift;
			public GiftType giftType;
			public int quantity;

			public Action<long, MessageContentsPopup> OnClickedReceiptHandler;
			public Action<Uri, MessageContentsPopup> OnClickedImageHandler;
		}

		[SerializeField] private RawImage contentsImage;
		[SerializeField] private Button btnImage;
		[SerializeField] private UICache giftBase;
		[SerializeField] private SpritesComponent giftSprites;
		[SerializeField] private Image giftIcon;
		[SerializeField] private ButtonCache btnReceipt;

		protected override void OnAwake()
		{
			if (btnReceipt.Button)
			{
				btnReceipt.Button.onClick.AddListener(() =>
				{
					Params p = (Params)paramBuffer;
					// Checking isReceipt here means that after ReceiptComplete a further click
					// calls nothing, even before the button is hidden.
					if (IsOpened && p.isReceipt && null != p.OnClickedReceiptHandler)
					{
						p.OnClickedReceiptHandler(p.objectID, this);
					}
				});
			}
			if (btnImage)
			{
				btnImage.onClick.AddListener(() =>
				{
					Params p = (Params)paramBuffer;
					if (IsOpened && null != p.imageURI && null != p.OnClickedImageHandler)
					{
						p.OnClickedImageHandler(p.imageURI, this);
					}
				});
			}
		}

		protected override void OnBuild()
		{
			base.OnBuild();

			Params p = (Params)paramBuffer;

			contentsImage.gameObject.SetActive(null != p.imageDownloadPath);
			if (null != p.imageDownloadPath)
			{
				contentsImage.SetCdnTexture(p.imageDownloadPath);
			}
			// The image button's interactable state is set apart from the image, so an image
			// without a URI is shown but cannot be clicked.
			btnImage.interactable = (null != p.imageURI);

			giftBase.gameObject.SetActive(p.isGift);
			if (p.isGift)
			{
				// The sprite index is the enum value (RHYTHM_POINT 0, HEADPHONE 1,
				// CARD_PACK_PREMIUM 2), so the sprite set must be in that order.
				giftIcon.sprite = giftSprites.GetSprite((int)p.giftType);
			}

			// The text is set even when the button is hidden.
			btnReceipt.Text = p.receiptText;
			btnReceipt.gameObject.SetActive(p.isReceipt);
		}

		/// <summary>
		/// The message was received: the receipt button goes.
		/// </summary>
		public void ReceiptComplete()
		{
			Params p = (Params)paramBuffer;
			// The null check lets this run when no buffer is present; the button is hidden either
			// way.
			if (null != p)
			{
				p.isReceipt = false;
			}
			btnReceipt.gameObject.SetActive(false);
		}
	}
}
