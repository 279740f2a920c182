/*
 * Runs the flow for sending a store item (rhythm points, headphones or a card pack) as a gift to
 * another player, paid for in diamonds. Open stores the values for one send on a single static
 * instance and calls Start. Start either shows a diamond shortage popup or opens the send popup,
 * which checks the recipient nickname and masks filtered words in the message. On confirm,
 * RequestUserInfo looks up the recipient and keeps the result in otherUser. OnSendClicked then
 * sends the gift request for that recipient, and DoSendResult shows the outcome. The completion
 * callback fires at most once per Open.
 */
using System;
using System.Linq;
using System.Text;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using UnityEngine;
using static Ext.Unity3D.Cdn.WWWFile;
using Ext.String;

namespace com.quaretra.project.app.scene
{
	public class StoreSendAssist
	{
		/// <summary>
		/// isShortage is true only when the price check in Start fails; closing the send popup
		/// reports false.
		/// </summary>
		public delegate void CompleteCallback(bool isShortage);

		private CompleteCallback completeCallback = null;

		/// <summary>
		/// Stays -1 until Open sets it; passed as the item code to every gift request.
		/// </summary>
		private short code = (short)-1;
		/// <summary>
		/// Used only in the success message shown by DoSendResult.
		/// </summary>
		private int quantity = 0;
		/// <summary>
		/// DoSendResult maps "1" to the "event" analytics label; any other value gives "normal".
		/// </summary>
		private string eventCode = string.Empty;
		private string analyticsData = string.Empty;

		/// <summary>
		/// Last recipient found by RequestUserInfo. OnSendClicked reads its id and nickname, and a
		/// repeated confirm with the same nickname reuses it instead of asking the server again.
		/// </summary>
		private com.quaretra.project.client.model.account.User otherUser = null;

		static private StoreSendAssist Instance = null;
		/// <summary>
		/// Reuses the existing instance and overwrites the per-send fields. otherUser is not reset
		/// here, so a recipient looked up in an earlier Open stays cached until Close.
		/// </summary>
		static public void Open(StoreSendPopup.TYPE type, DownloadPath imagePath, short code, int price, int packIndex, int quantity, string eventCode, string analyticsData, CompleteCallback callback = null)
		{
			if (Instance == null)
			{
				Instance = new StoreSendAssist();
			}

			Instance.code = code;
			Instance.quantity = quantity;
			Instance.eventCode = eventCode;
			Instance.analyticsData = analyticsData;
			Instance.completeCallback = callback;

			Instance.Start(type, imagePath, price, packIndex);
		}

		/// <summary>
		/// Drops the cached recipient and the instance, so the next Open starts from a new object.
		/// </summary>
		static public void Close()
		{
			Instance.otherUser = null;

			Instance = null;
		}

		/// <summary>
		/// The callback is cleared after it runs, so any later Complete call does nothing until
		/// Open supplies a new callback.
		/// </summary>
		private void Complete(bool isShortage)
		{
			if (completeCallback != null)
			{
				completeCallback(isShortage);
			}
			completeCallback = null;
		}

		private void Start(StoreSendPopup.TYPE itemType, DownloadPath imagePath, int price, int packIndex)
		{
			// Checked before any popup opens. When diamonds are short, only the shortage popup
			// appears, and closing it completes with true.
			if (UserControl.Diamond < price)
			{
				ViewControl.OpenDiamondShortagePopup(new Action(() =>
				{
					Complete(true);

					return;
				}));
				return;
			}

			StoreSendPopup.Params param = new StoreSendPopup.Params();
			param.icon = LocaleControl.GetString(61701001);
			param.title = LocaleControl.GetString(61702001);

			param.btnOkTextInput = LocaleControl.GetString(61704001);
			param.btnCancelTextInput = LocaleControl.GetString(61704002);

			param.btnOkTextConfirm = LocaleControl.GetString(61904001);
			param.btnCancelTextConfirm = LocaleControl.GetString(61904002);

			param.btnOkTextResult = LocaleControl.GetString(62004001);

			param.headerNickname = LocaleControl.GetString(61703001);
			param.headerMessage = LocaleControl.GetString(61703003);

            param.guide = LocaleControl.GetString(61903001);

			{
                param.isAutoDisableIfEmpty = true;

				param.itemType = itemType;
				param.imagePath = imagePath;
				param.price = price;
                param.packIndex = packIndex;

                // Hook for the final send step, which runs after the recipient has been confirmed.
                param.onSendClicked = OnSendClicked;
			}

			int minLength = LoginControl.NicknameMinLength;
			int maxLength = LoginControl.NicknameMaxLength;

			// Index 0 is the recipient nickname, limited to the maximum nickname length. Index 1
			// is the message, limited to 50 characters. These indices match GetInputField(0) and
			// GetInputField(1) used below.
			param.defaultInputValues = new InputPopup.DefaultInput[]{
				new InputPopup.DefaultInput(){characterLimit = maxLength, text = string.Empty, placeHolder = LocaleControl.GetString(61703002)},
				new InputPopup.DefaultInput(){characterLimit = 50, text = string.Empty, placeHolder = LocaleControl.GetString(61703004)},
			};

			// Shared by the closures below. The nickname update callback writes it and
			// tryConfirmCallback reads it.
			bool isValid = true;
			param.updateCallback = new Action<InputPopup, string>[] {
				(pop, str) =>
				{
					var inputField1 = pop.GetInputField(0);
					
					// A nickname is valid only when it is non-empty, has a length between the
					// login minimum and maximum, and contains no space. For example, "ab c" fails
					// on the space check even when its length is in range.
					isValid = true;
					if (string.IsNullOrEmpty(inputField1.text))
					{
						isValid = false;
					}
					else if (!inputField1.text.IsValidLength(minLength, maxLength))
					{
						isValid = false;
					}
					else if (inputField1.text.Contains(" "))
					{
						isValid = false;
					}

					// The OK button stays enabled only while the nickname passes every check.
					pop.BtnOkEnable = isValid;

					return;
				},
				(pop, str) =>
				{
					var inputField2 = pop.GetInputField(1);

                    // Each filtered word found in the message is replaced by as many asterisks as
                    // it has characters. For example, a filtered "bad" turns "so bad" into "so
                    // ***". Words are checked one after another against the text masked so far,
                    // and the field is rewritten only when a word matches.
                    string edit = "*";
                    string txt = inputField2.text;
                    for (int i = 0; i < WordFilterControl.liWordFilter.Count; i++)
                    {
                        string filterTxt = WordFilterControl.liWordFilter[i];

                        string check = filterTxt;
                        string change = string.Empty;

                        if (txt.Contains(check))
                        {
                            for (int j = 0; j < check.Length; j++)
                            {
                                change += edit;
                            }

                            txt = txt.Replace(check, change);
                            inputField2.text = txt;
                        }
                    }

					return;
				},
			};

			// When the nickname is valid, this starts the recipient lookup and returns false.
			// Otherwise it returns true.
			param.tryConfirmCallback = (pop) =>
			{
				if (isValid)
				{
					RequestUserInfo(pop);
					return (false);
				}

				return (true);
			};
			
			// Closing the send popup, by any button, completes the flow with false.
			Popup.Open("Custom/Popup_Store_Send", param, (pop, button) =>
			{
				Complete(false);

				return;
			});
		}

		private void RequestUserInfo(InputPopup inputPopup)
		{
			StoreSendPopup popup = (StoreSendPopup)inputPopup;

			var input_User = popup.GetInputField(0);
			var input_Message = popup.GetInputField(1);

			// A player cannot pick their own nickname. The send popup is hidden while the notice
			// is shown and reappears after it closes.
			if (input_User.text == UserControl.Nickname)
			{
				popup.Hide();
				NoticeNotisMe(() =>
				{
					popup.Show();
				});
			}
			else if (otherUser == null || otherUser.nickname != input_User.text)
			{
				popup.Hide();

				LoadingIndicator.Active();
				UserControl.GetUserInfo(input_User.text, (result, user) =>
				{
					LoadingIndicator.Complete();

					// Cleared before the result is checked, so a failed lookup does not leave an
					// earlier recipient cached.
					otherUser = null;

                    switch (result)
                    {
                        case API_RESULT.Ok:
                            {
                                if (user != null)
                                {
                                    otherUser = user;

                                    // -1 is used when the recipient has no profile image.
                                    short profile = otherUser.profileImage.HasValue ? otherUser.profileImage.Value : (short)-1;
                                    DownloadPath path = ViewControl.ToProfilePath(profile);
                                    string nickname = otherUser.nickname;

                                    popup.Show();
                                    // Switches the popup to its confirm view with the recipient's
                                    // profile, nickname and the typed message.
                                    popup.RefreshConfirm(path, nickname, input_Message.text);
                                }
                                else
                                {
                                    NoticeErrorResult(() =>
                                    {
                                        popup.Show();
                                    });
                                }
                            }
                            break;
                        default:
                            {
                                NoticeErrorResult(() =>
                                {
                                    popup.Show();
                                });
                            }
                            break;
                    }

					return;
				});
			}
			else
			{
				// Same nickname as the cached recipient: no server call, and the popup is not
				// hidden before the confirm view is refreshed.
				short profile = otherUser.profileImage.HasValue ? otherUser.profileImage.Value : (short)-1;
				DownloadPath path = ViewControl.ToProfilePath(profile);
				string nickname = otherUser.nickname;

				popup.RefreshConfirm(path, nickname, input_Message.text);
			}
		}

		private void NoticeNotisMe(Action callback = null)
		{
			// 알림
			Popup.Params p = new Popup.Params();
			p.icon = LocaleControl.GetString(61801001);
			p.title = LocaleControl.GetString(61802001);
			p.message = LocaleControl.GetString(61803002);
			p.btnOkText = LocaleControl.GetString(61804001);

			Popup.Open("System/Popup_Notice_1Btn", p, (pop, btn) =>
			{
				if (callback != null)
				{
					callback();
				}
			});
		}

		private void NoticeErrorResult(Action callback = null)
		{
			// 알림
			Popup.Params p = new Popup.Params();
			p.icon = LocaleControl.GetString(61801001);
			p.title = LocaleControl.GetString(61802001);
			p.message = LocaleControl.GetString(61803001);
			p.btnOkText = LocaleControl.GetString(61804001);

			Popup.Open("System/Popup_Notice_1Btn", p, (pop, btn) =>
			{
				if (callback != null)
				{
					callback();
				}
			});
		}

		/// <summary>
		/// Depends on otherUser having been set by RequestUserInfo. Each item type follows the same
		/// steps: hide the popup, show loading, and send code, price, recipient id and message. The
		/// response goes to DoSendResult with a callback that closes the popup. An item type
		/// outside the three cases sends nothing.
		/// </summary>
		private void OnSendClicked(StoreSendPopup popup)
		{
			StoreSendPopup.Params param = (StoreSendPopup.Params)popup.GetParam();

			long otherUser_ObjectID = otherUser.objectID;
			string otherUser_Nickname = otherUser.nickname;

			var input_Message = popup.GetInputField(1);

			switch (param.itemType)
			{
				case StoreSendPopup.TYPE.RhythmPoint:
					popup.Hide();

					LoadingIndicator.Active();
					StoreControl.SendGiftRhythmPoint(code, param.price, otherUser_ObjectID, input_Message.text, (result) =>
					{
						LoadingIndicator.Complete();

						DoSendResult(result, popup, otherUser_Nickname, param.price, () =>
						{
							popup.Close();
						});

						return;
					});


					break;
				case StoreSendPopup.TYPE.Headphone:
					popup.Hide();

					LoadingIndicator.Active();
					StoreControl.SendGiftHeadPhone(code, param.price, otherUser_ObjectID, input_Message.text, (result) =>
					{
						LoadingIndicator.Complete();

						DoSendResult(result, popup, otherUser_Nickname, param.price, () =>
						{
							popup.Close();
						});

						return;
					});


					break;
				case StoreSendPopup.TYPE.CardPack:
					popup.Hide();

					LoadingIndicator.Active();
					StoreControl.SendGiftCardPack(code, param.price, otherUser_ObjectID, input_Message.text, (result) =>
					{
						LoadingIndicator.Complete();

						DoSendResult(result, popup, otherUser_Nickname, param.price, () =>
						{
							popup.Close();
						});
						
						return;
					});


					break;
			}
		}

		/// <summary>
		/// On Ok the popup is shown again with the result and the callback is not run, so the popup
		/// stays open until the player closes it. Every other result shows a notice whose close
		/// runs the callback, which closes the send popup.
		/// </summary>
		private void DoSendResult(API_RESULT result, StoreSendPopup popup, string nickname, int price, Action callback)
		{
			StoreSendPopup.Params param = (StoreSendPopup.Params)popup.GetParam();

			switch (result)
			{
				case API_RESULT.Ok:
					{
						string eCode = "normal";
						switch (eventCode)
						{
							case "0": eCode = "normal"; break;
							case "1": eCode = "event"; break;
						}
						
						// analyticsData is added after "gift_". The price is reported both as the
						// quantity value and as the action value.
						string actionid = string.Format("gift_{0}", analyticsData);
						TapjoyControl.TrackEvent("01_economy", "05_useDiamond", eCode, null, "quantity", (long)price, actionid, (long)price, null, 0);


						// quantity is formatted with ToCommaSeparatedStringI(3) and inserted into
						// the text string for the item type.
						string text = string.Empty;
						switch (param.itemType)
						{
							case StoreSendPopup.TYPE.RhythmPoint:
								text = string.Format(LocaleControl.GetString(10700119), quantity.ToCommaSeparatedStringI(3));
								break;
							case StoreSendPopup.TYPE.Headphone:
								text = string.Format(LocaleControl.GetString(10700125), quantity.ToCommaSeparatedStringI(3));
								break;
							case StoreSendPopup.TYPE.CardPack:
								text = string.Format(LocaleControl.GetString(10700134), quantity.ToCommaSeparatedStringI(3));
								break;
						}


						// Arguments are the sender's nickname, the recipient's nickname and the
						// item text built above.
						string message = string.Format(LocaleControl.GetString(62003001), UserControl.Nickname, nickname, text);

						var input_Message = popup.GetInputField(1);

						popup.Show();
						popup.RefreshResult(message, input_Message.text);
					}
					break;
				case API_RESULT.CashShortageExcept:
                    // 보석부족
                    OpenDiamondShortagePopup(com.quaretra.project.client.Client.diamondPaid, com.quaretra.project.client.Client.diamondFree, callback);
					break;
				case API_RESULT.GoldShortageExcept:
                    // 골드(리듬포인트)부족
                    ViewControl.OpenRhythmPointShortagePopup(() =>
                    {
                        if (callback != null)
                        {
                            callback();
                        }
                    });
					break;
				case API_RESULT.ItemUpdateExcept:
                    // 업데이트
                    ViewControl.OpenItemUpdatePopup(() =>
                    {
                        if (callback != null)
                        {
                            callback();
                        }
                    });
					break;
				default:
					NoticeErrorResult(callback);
					break;
			}
		}

        /// <summary>
        /// Formats the paid and free diamond balances with ToCommaSeparatedStringI(3), places them
        /// into one localized message, and runs the callback when the notice closes.
        /// </summary>
        private void OpenDiamondShortagePopup(int diamondPaid, int diamondFree, Action callback = null)
		{
            string paid = diamondPaid.ToCommaSeparatedStringI(3);
			string free = diamondFree.ToCommaSeparatedStringI(3);

            Popup.Params p = new Popup.Params();
            p.icon = LocaleControl.GetString(61801001);
            p.title = LocaleControl.GetString(61802001);
            p.message = string.Format(LocaleControl.GetString(64103001), paid, free);
            p.btnOkText = LocaleControl.GetString(61804001);

			Popup.Open("System/Popup_Notice_1Btn", p, (pop, btn) =>
			{
                if (callback != null)
                {
                    callback();
                }
			});
		}
	}
}
