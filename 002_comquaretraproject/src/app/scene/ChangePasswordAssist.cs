/*
 * Drives the change-password dialog. Open creates or reuses one shared instance, and Start fills a
 * ChangePasswordPopup with localized labels and three empty fields limited to
 * LoginControl.PasswordMaxLength. A single handler, attached to all three fields, strips
 * disallowed characters, checks the fields in order and enables OK only when every check passes.
 * The captured isValid flag then lets the confirm callback start the server request.
 * RequestChangePassword hides the input popup while LoginControl.ChangePassword runs, then shows a
 * success or failure notice or brings the input popup back. The popup's close callback passes its
 * OK state to Complete, which calls the caller's callback and then drops it.
 */
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using Ext.String;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace com.quaretra.project.app.scene
{
	public class ChangePasswordAssist
	{
		public delegate void CompleteCallback(bool isOk);

		private ChangePasswordAssist.CompleteCallback completeCallback;
		/// <summary>
		/// Set while the change handler rewrites the field texts, so that if those writes raise the
		/// update callback again, the nested call returns at once instead of validating
		/// half-cleaned input.
		/// </summary>
		private bool callBackUsed;

		/// <summary>
		/// One shared instance; Open reuses it until Close clears it, and each Open replaces the
		/// pending callback.
		/// </summary>
		private static ChangePasswordAssist Instance = null;

		public static void Open(ChangePasswordAssist.CompleteCallback callback = null)
		{
			if (ChangePasswordAssist.Instance == null)
			{
				ChangePasswordAssist.Instance = new ChangePasswordAssist();
			}
			ChangePasswordAssist.Instance.Start(callback);
		}

		public static void Close()
		{
			ChangePasswordAssist.Instance = null;
		}

		/// <summary>
		/// Copies the callback before invoking it and clears it afterwards, so one Start reports
		/// through it at most once.
		/// </summary>
		private void Complete(bool isOk)
		{
			ChangePasswordAssist.CompleteCallback completeCallback = this.completeCallback;
			if (completeCallback != null)
			{
				completeCallback(isOk);
			}
			this.completeCallback = null;
		}

		private void Start(ChangePasswordAssist.CompleteCallback callback)
		{
			this.completeCallback = callback;
			ChangePasswordPopup.Params param = new ChangePasswordPopup.Params();
			param.icon = LocaleControl.GetString(111301001);
			param.title = LocaleControl.GetString(111302001);
			param.btnOkText = LocaleControl.GetString(111304001);
			param.headerPassword = LocaleControl.GetString(111303001);
			param.headerNewPassword = LocaleControl.GetString(111303002);
			param.headerRetypePassword = LocaleControl.GetString(111303003);
			param.isAutoDisableIfEmpty = true;

			// Read once per Start and captured by the change handler, so every validation pass in
			// this popup uses the same bounds.
			int minLength = LoginControl.PasswordMinLength;
			int maxLength = LoginControl.PasswordMaxLength;
			param.defaultInputValues = new InputPopup.DefaultInput[]{
				new InputPopup.DefaultInput()
				{
					characterLimit = maxLength,
					text = string.Empty,
					placeHolder = LocaleControl.GetString(111803002)
				},
				new InputPopup.DefaultInput()
				{
					characterLimit = maxLength,
					text = string.Empty,
					placeHolder = LocaleControl.GetString(111803002)
				},
				new InputPopup.DefaultInput()
				{
					characterLimit = maxLength,
					text = string.Empty,
					placeHolder = LocaleControl.GetString(111803002)
				}
			};

			this.callBackUsed = false;
			// Shared by the change handler and the confirm callback; it holds the outcome of the
			// latest validation pass and starts false, so confirming before any input does
			// nothing.
			bool isValid = false;
			Action<InputPopup, string> onChangedInput = delegate (InputPopup inputPopup, string str)
			{
				ChangePasswordPopup pop = (inputPopup as ChangePasswordPopup);
				Text verify = pop.Verify;
				// Without the verify text the handler stops here, leaving the OK button and header
				// colours as they were.
				if (verify == null)
				{
					return;
				}
				if (this.callBackUsed)
				{
					return;
				}
				InputField inputPassword = pop.GetInputField(0);
				InputField inputNewPassword = pop.GetInputField(1);
				InputField inputRetypePassword = pop.GetInputField(2);

				// All headers are reset to grey on every pass; the checks below turn only the
				// offending ones red.
				pop.HeaderPassword.color = new Color32(180, 180, 180, 255);
				pop.HeaderNewPassword.color = new Color32(180, 180, 180, 255);
				pop.HeaderRetypePassword.color = new Color32(180, 180, 180, 255);

				this.callBackUsed = true;
				// Removes every character outside the ranges 0x01–0x7E and 0xA1–0xDF from all
				// three fields, so such characters never reach the length checks or the request.
				string pattern = "[^\x01-\x7E\xA1-\xDF]";
				inputPassword.text = Regex.Replace(inputPassword.text, pattern, string.Empty);
				inputNewPassword.text = Regex.Replace(inputNewPassword.text, pattern, string.Empty);
				inputRetypePassword.text = Regex.Replace(inputRetypePassword.text, pattern, string.Empty);
				this.callBackUsed = false;

				// Checks run in order and stop at the first problem: current password, then new
				// password, then the retype. An empty field clears the message without an error.
				// For example, a valid current password with an empty new one shows no message and
				// leaves OK disabled.
				isValid = false;
				if (string.IsNullOrEmpty(inputPassword.text))
				{
					pop.VerifyString = string.Empty;
				}
				else if (!inputPassword.text.IsValidLength(minLength, maxLength))
				{
					pop.VerifyString = LocaleControl.GetString(111703005);
					pop.HeaderPassword.color = Color.red;
				}
				else if (!inputPassword.text.isValidPassword())
				{
					pop.VerifyString = LocaleControl.GetString(111703005);
					pop.HeaderPassword.color = Color.red;
				}
				else if (string.IsNullOrEmpty(inputNewPassword.text))
				{
					pop.VerifyString = string.Empty;
				}
				else if (!inputNewPassword.text.IsValidLength(minLength, maxLength))
				{
					pop.VerifyString = LocaleControl.GetString(111703007);
					pop.HeaderNewPassword.color = Color.red;
				}
				else if (!inputNewPassword.text.isValidPassword())
				{
					pop.VerifyString = LocaleControl.GetString(111703007);
					pop.HeaderNewPassword.color = Color.red;
				}
				else if (string.IsNullOrEmpty(inputRetypePassword.text))
				{
					pop.VerifyString = string.Empty;
				}
				else if (inputNewPassword.text != inputRetypePassword.text)
				{
					pop.VerifyString = LocaleControl.GetString(111703006);
					pop.HeaderNewPassword.color = Color.red;
					pop.HeaderRetypePassword.color = Color.red;
				}
				else if (!inputRetypePassword.text.IsValidLength(minLength, maxLength))
				{
					pop.VerifyString = LocaleControl.GetString(111703007);
					pop.HeaderNewPassword.color = Color.red;
					pop.HeaderRetypePassword.color = Color.red;
				}
				else if (!inputRetypePassword.text.isValidPassword())
				{
					pop.VerifyString = LocaleControl.GetString(111703007);
					pop.HeaderRetypePassword.color = Color.red;
				}
				else
				{
					pop.VerifyString = string.Empty;
					isValid = true;
				}
				// OK is enabled only when the pass reached the final branch, with all three fields
				// filled, valid and matching.
				pop.BtnOkEnable = isValid;
			};
			param.updateCallback = new Action<InputPopup, string>[]
			{
				onChangedInput,
				onChangedInput,
				onChangedInput
			};
			// Starts the request only when the latest validation passed, returning false in that
			// case and true otherwise.
			param.tryConfirmCallback = delegate (InputPopup pop)
			{
				if (isValid)
				{
					this.RequestChangePassword(pop);
					return false;
				}
				return true;
			};

			// However the popup closes, its OK state is the value handed to Complete.
			Popup.Open("Custom/Popup_Info_ChangePassword", param, delegate (Popup pop, Popup.Result btn)
			{
				this.Complete(btn.isOk);
			}, null);
		}

		private void RequestChangePassword(InputPopup inputPopup)
		{
			ChangePasswordPopup pop = (inputPopup as ChangePasswordPopup);
			InputField inputPassword = pop.GetInputField(0);
			InputField inputNewPassword = pop.GetInputField(1);

			// The input popup is hidden rather than closed, so it can be shown again with its
			// typed values if the request does not succeed.
			pop.Hide();
			LoadingIndicator.Active();
			LoginControl.ChangePassword(inputPassword.text, inputNewPassword.text, delegate (API_RESULT result)
			{
				LoadingIndicator.Complete();
				// Ok and InvalidPassword get their own popup; any other result shows the hidden
				// popup again.
				switch (result)
				{
				case API_RESULT.Ok:
					this.OpenSucceedPopup(delegate
					{
						// Once the success notice is dismissed, the hidden input popup is
						// confirmed through Ok.
						pop.Ok();
					});
					break;
				case API_RESULT.InvalidPassword:
					this.OpenFailedPopup(delegate
					{
						pop.Show();
						// On a wrong current password only that field is cleared; the new and
						// retyped values stay.
						inputPassword.text = string.Empty;
					});
					break;
				default:
					pop.Show();
					break;
				}
			});
		}

		/// <summary>
		/// OpenSucceedPopup and OpenFailedPopup differ only in their localized texts; both run the
		/// given action, if any, when the one-button notice closes.
		/// </summary>
		private Popup OpenSucceedPopup(Action callback)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(111401001);
			param.title = LocaleControl.GetString(111302001);
			param.message = LocaleControl.GetString(111403001);
			param.btnOkText = LocaleControl.GetString(111404001);

			return Popup.Open("System/Popup_Notice_1Btn", param, delegate (Popup pop, Popup.Result btn)
			{
				if(callback != null)
				{
					callback();
				}
			}, null);
		}

		private Popup OpenFailedPopup(Action callback)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(111501001);
			param.title = LocaleControl.GetString(111302001);
			param.message = LocaleControl.GetString(111503001);
			param.btnOkText = LocaleControl.GetString(111504001);


			return Popup.Open("System/Popup_Notice_1Btn", param, delegate (Popup pop, Popup.Result btn)
			{
				if (callback != null)
				{
					callback();
				}
			}, null);
		}
	}
}
