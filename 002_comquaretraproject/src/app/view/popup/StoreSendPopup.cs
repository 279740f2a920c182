/*
 * Runs a store send popup through three panels: input, confirm and result. OnBuild fills the
 * header, item image, price and optional card pack view from Params, then enters the input state.
 * Outside code calls RefreshConfirm and RefreshResult to advance the popup. OnClickOverride routes
 * each button press by the current state. Each Refresh method sets the state, shows exactly one of
 * the three panel roots, and applies that stage's button labels and OK-button position.
 */
using Ext.String;
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D;
using Ext.Unity3D.Cdn;
using Ext.Unity3D.UI;
using System;
using StringBuilder = System.Text.StringBuilder;

using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	public class StoreSendPopup : InputPopup
	{
		[SerializeField] private Text headerNickname;
		[SerializeField] private Text headerMessage;
		[SerializeField] private UICache confirmBase;
		[SerializeField] private Text nickname;
		[SerializeField] private Text guide;
		[SerializeField] private Profile profile;
		[SerializeField] private UICache confirmMessageBase;
		[SerializeField] private Text confirmMessage;
		[SerializeField] private RawImage itemImage;
		[SerializeField] private Text price;
		[SerializeField] private CardPackView premiumCardPack;
		[SerializeField] private UICache resultBase;
		[SerializeField] private Text resultDetailed;
		[SerializeField] private Text resultMessage;

		public enum TYPE
		{
			RhythmPoint,
			Headphone,
			CardPack
		}

		public enum STATE
		{
			Input,
			Confirm,
			Result
		}

		public class Params : InputPopup.Params
		{
			public Action<StoreSendPopup> onSendClicked;

			// Header
			public TYPE itemType;
			public string headerNickname;
			public string headerMessage;
			// Item
			public WWWFile.DownloadPath imagePath;
			public int price;
			public int packIndex;
			// Target
			public WWWFile.DownloadPath profilePath;
			public string guide;
			// Button
			public string btnOkTextInput;
			public string btnCancelTextInput;
			public string btnOkTextConfirm;
			public string btnCancelTextConfirm;
			public string btnOkTextResult;
		}

		/// <summary>
		/// Set only by the three Refresh methods, and read by OnClickOverride to decide what a
		/// click means.
		/// </summary>
		private STATE state;

		protected override void OnBuild()
		{
			base.OnBuild();

			Params param = (Params)this.paramBuffer;

			headerNickname.text = param.headerNickname;
			headerMessage.text = param.headerMessage;
			guide.text = param.guide;

			WWWManaged.SetCdnTexture(itemImage, param.imagePath);
			price.text = param.price.ToCommaSeparatedStringI();
			// Only the card pack type shows the pack view, refreshed with packIndex; the other two
			// types hide it.
			switch (param.itemType)
			{
				case TYPE.RhythmPoint:
					premiumCardPack.Inactive();
					break;
				case TYPE.Headphone:
					premiumCardPack.Inactive();
					break;				
				case TYPE.CardPack:
					premiumCardPack.Active();
					premiumCardPack.Refresh(param.packIndex , true);
					break;
			}
			// Building always ends in the input stage, which also resets the button texts.
			RefreshInput();
		}

		protected override bool OnClickOverride(GameObject go)
		{
			switch (this.state)
			{
				// Input-stage clicks get the base InputPopup handling unchanged.
				case STATE.Input:
					// Input return original
					return base.OnClickOverride(go);

				case STATE.Confirm:
					// On OK, nothing changes here and the state stays Confirm until something
					// calls a Refresh method. The onSendClicked callback receives this popup so it
					// can do that. On cancel, the popup goes back to the input panel.
					if (this.retBuffer.isOk)
					{
						Params param = (Params)this.paramBuffer;

						if (param.onSendClicked != null)
						{
							param.onSendClicked(this);
						}
					}
					else
					{
						RefreshInput();
					}
					// Confirm returns false whichever button was pressed, unlike Result, which
					// returns true.
					return false;


				case STATE.Result:
					return true;

				default:
					return false;
			}
		}

		private void RefreshInput()
		{
			Params param = (Params)this.paramBuffer;

			this.state = STATE.Input;

			this.inputBase.gameObject.SetActive(true);
			this.confirmBase.gameObject.SetActive(false);
			this.resultBase.gameObject.SetActive(false);

			this.BtnOkString = param.btnOkTextInput;
			// OK sits at x 132 while cancel is visible; RefreshResult moves it to 0 when cancel is
			// hidden.
			btnOk.transform.SetLocalPositionX((float)132);
			this.BtnCancelVisible = true;
			this.BtnCancelString = param.btnCancelTextInput;
		}

		/// <summary>
		/// Called from outside with the chosen target's face, nickname and optional message.
		/// </summary>
		public void RefreshConfirm(WWWFile.DownloadPath profilePath, string nickname, string message)
		{
			Params param = (Params)this.paramBuffer;

			this.state = STATE.Confirm;

			this.inputBase.gameObject.SetActive(false);
			this.confirmBase.gameObject.SetActive(true);
			this.resultBase.gameObject.SetActive(false);

			this.profile.UpdateFace(profilePath);
			this.nickname.text = nickname;
			// A null or empty message hides the whole message box rather than showing it blank.
			if (string.IsNullOrEmpty(message) == false)
			{
				this.confirmMessageBase.gameObject.SetActive(true);
				this.confirmMessage.text = message;
			}
			else
			{
				this.confirmMessageBase.gameObject.SetActive(false);
			}

			this.BtnOkString = param.btnOkTextConfirm;
			btnOk.transform.SetLocalPositionX((float)132);
			this.BtnCancelVisible = true;
			this.BtnCancelString = param.btnCancelTextConfirm;
		}

		/// <summary>
		/// The final stage shows only an OK button, so it leaves the cancel text unchanged.
		/// </summary>
		public void RefreshResult(string detailed, string message)
		{
			Params param = (Params)this.paramBuffer;

			this.state = STATE.Result;

			this.inputBase.gameObject.SetActive(false);
			this.confirmBase.gameObject.SetActive(false);
			this.resultBase.gameObject.SetActive(true);

			resultDetailed.text = detailed;
			resultMessage.text = message;

			this.BtnOkString = param.btnOkTextResult;
			btnOk.transform.SetLocalPositionX((float)0);
			this.BtnCancelVisible = false;
		}
	}
}
