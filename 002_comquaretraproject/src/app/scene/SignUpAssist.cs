/*
 * Runs the sign-up flow. A regular member only gets a one-button notice. Anyone else gets a
 * sign-up popup with email, password and retype fields, and these are validated again on every
 * update. On confirm the credentials are sent through ChangeAuth with the LOCAL provider. Success
 * registers the returned rewards, shows a success popup and then the rewards, and closes the
 * sign-up popup with Ok. Each error shows a notice and then restores the sign-up popup through
 * Show and OnNo. Complete passes the closing button's isOk to the caller, and one static instance
 * is kept until Close.
 */
using System;
using System.Text.RegularExpressions;
using Ext.String;
using UnityEngine;
using UnityEngine.UI;
using com.quaretra.project.client.model.type;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;

namespace com.quaretra.project.app.scene
{
	public class SignUpAssist
	{
		static private SignUpAssist Instance = null;

		public delegate void CompleteCallback(bool isOk);

		private CompleteCallback completeCallback = null;
		/// <summary>
		/// Set while the update callback rewrites the password fields, so that any update raised by
		/// those writes returns early instead of validating again inside itself.
		/// </summary>
		private bool callBackUsed;

		static public void Open(SignUpAssist.CompleteCallback callback = null)
		{
			if(Instance == null)
				Instance = new SignUpAssist ();

			Instance.Start (callback);
		}

		static public void Close()
		{
			Instance = null;
		}

		private void Complete(bool isOk)
		{
			if(this.completeCallback != null)
				this.completeCallback (isOk);

			this.completeCallback = null;
		}

		private void Start(SignUpAssist.CompleteCallback callback)
		{
			this.completeCallback = callback;

			// An already registered member skips the form, and the notice's button result becomes
			// the completion result.
			if (LoginControl.IsRegularMember)
			{
				// 이미 로그인 (가입된 유저일때.)
				Popup.Params signupInfoParams = new Popup.Params();
				signupInfoParams.icon = LocaleControl.GetString(112401001);
				signupInfoParams.title = LocaleControl.GetString(112402001);
				signupInfoParams.message = LocaleControl.GetString(112403001);
				signupInfoParams.btnOkText = LocaleControl.GetString(112404001);
				Popup.Open("System/Popup_Notice_1Btn", signupInfoParams, (pop, btn)=>{

					Complete(btn.isOk);

				}, null);
			}
			else
			{
				OpenSignupPopup ();
			}
		}

		private void OpenSignupPopup()
		{
			SignUpPopup.Params param = new SignUpPopup.Params ();
			param.icon = LocaleControl.GetString (110401001);
			param.title = LocaleControl.GetString (110402001);
			param.giftTitle = LocaleControl.GetString (110403001);
			param.saveData = LocaleControl.GetString (110403002);
			param.cardPack = LocaleControl.GetString(40105001);
			param.description = LocaleControl.GetString(110403004);
			param.okText = LocaleControl.GetString (110404001);
			param.skipText = LocaleControl.GetString (110404002);
			param.inputTitle = LocaleControl.GetString (110503001);
			param.headerEmail = LocaleControl.GetString (110503002);
			param.headerPassword = LocaleControl.GetString(110503003);
			param.headerRetypePassword = LocaleControl.GetString(110503004);
			param.nextText = LocaleControl.GetString (110504001);
			param.confirmTitle = LocaleControl.GetString(110603001);
			param.confirmMessage0 = LocaleControl.GetString(110603002);
			param.confirmMessage1 = LocaleControl.GetString(110603003);
			param.yesText = LocaleControl.GetString (110604001);
			param.noText = LocaleControl.GetString(110604002);
			param.isAutoDisableIfEmpty = true;

			int minLength = LoginControl.PasswordMinLength;
			int maxLength = LoginControl.PasswordMaxLength;

			// The order fixes the indices used by GetInputField: 0 is the email, 1 the password
			// and 2 the retyped password. In a Unity InputField a characterLimit of 0 means no
			// limit, so only the two password fields are capped at maxLength.
			param.defaultInputValues = new InputPopup.DefaultInput[]{
				new InputPopup.DefaultInput{ 
					characterLimit = 0, 
					text = string.Empty, 
					placeHolder = LocaleControl.GetString (111803001)

				}, // Email
				new InputPopup.DefaultInput{ 
					characterLimit = maxLength, 
					text = string.Empty, 
					placeHolder = LocaleControl.GetString (111803002),

				}, // Password
				new InputPopup.DefaultInput{ 
					characterLimit = maxLength, 
					text = string.Empty, 
					placeHolder = LocaleControl.GetString (111803002)
				}, // Password
			};

			callBackUsed = false;
			// Captured by both UpdateCallback and tryConfirmCallback, so confirming uses the
			// result of the most recent validation.
			bool isValid = false;

			Action<InputPopup, string> UpdateCallback = (inputPopup, str) => {

				SignUpPopup signupPopup = (SignUpPopup)inputPopup;
				Text verifyLabel = signupPopup.Verify;
				if (verifyLabel == null)
					return;

				if (callBackUsed)
					return;

				var emailInputField = signupPopup.GetInputField (0);
				var passwordInputField = signupPopup.GetInputField (1);
				var retypePasswordInputField = signupPopup.GetInputField (2);

				// The headers are reset to grey on every pass, so only the errors from the current
				// check turn red.
				signupPopup.HeaderEmail.color = new Color32(180, 180, 180, 255);
				signupPopup.HeaderPassword.color = new Color32(180, 180, 180, 255);
				signupPopup.HeaderRetypePassword.color = new Color32(180, 180, 180, 255);

				// 한글체크
				callBackUsed = true;

				// Deletes from both password fields any character outside the ranges 0x01–0x7E and
				// 0xA1–0xDF. For example, "pass한" becomes "pass".
				string pattern = @"[^\x01-\x7E\xA1-\xDF]";
				passwordInputField.text = Regex.Replace (passwordInputField.text, pattern, string.Empty);
				retypePasswordInputField.text = Regex.Replace (retypePasswordInputField.text, pattern, string.Empty);

				callBackUsed = false;

				// Checks run in order and the first failure wins: an empty email shows no message,
				// then a malformed email, then an empty password field shows no message, then a
				// mismatch, length, and isValidPassword. For example, a valid email with "abc123"
				// and "abc124" shows the mismatch text and turns both password headers red.
				isValid = false;
				if(string.IsNullOrEmpty(emailInputField.text) == true)
				{
					signupPopup.VerifyString = string.Empty;
				}
				else if(emailInputField.text.IsValidEmail() == false)
				{
					signupPopup.VerifyString = LocaleControl.GetString (111703002);
					signupPopup.HeaderEmail.color = Color.red;
				}
				else if(string.IsNullOrEmpty (passwordInputField.text) == true ||
						string.IsNullOrEmpty (retypePasswordInputField.text) == true)
				{
					signupPopup.VerifyString = string.Empty;
				}
				else if(passwordInputField.text != retypePasswordInputField.text)
				{
					signupPopup.VerifyString = LocaleControl.GetString (111703003);
					signupPopup.HeaderPassword.color = Color.red;
					signupPopup.HeaderRetypePassword.color = Color.red;
				}
				else if(passwordInputField.text.IsValidLength(minLength, maxLength) == false || 
						retypePasswordInputField.text.IsValidLength(minLength, maxLength) == false)
				{
					signupPopup.VerifyString = LocaleControl.GetString (111703004);
					signupPopup.HeaderPassword.color = Color.red;
					signupPopup.HeaderRetypePassword.color = Color.red;
				}
				else if(passwordInputField.text.isValidPassword() == false || 
						retypePasswordInputField.text.isValidPassword() == false)
				{
					signupPopup.VerifyString = LocaleControl.GetString (111703005);
					signupPopup.HeaderPassword.color = Color.red;
					signupPopup.HeaderRetypePassword.color = Color.red;
				}
				else
				{
					signupPopup.VerifyString = string.Empty;
					isValid = true;
				}

				// Next is enabled only when every check has passed.
				signupPopup.BtnNext.Interactable = isValid;
			};
			// The same callback is attached to all three fields, so editing any one of them
			// revalidates the whole form.
			param.updateCallback = new System.Action<InputPopup, string>[]{ 
				UpdateCallback, 
				UpdateCallback, 
				UpdateCallback
			};
				
			// Starts the request and returns false when the input is valid, and returns true
			// otherwise.
			param.tryConfirmCallback = (pop) => {
				if(isValid)
				{
					RequestChangeAuth (pop);
					return false;
				}
				else
				{
					return true;
				}
			};

			Popup.Open("Custom/Popup_Sign_Up", param, (pop, btn) => {

				Complete(btn.isOk);

			}, null);
		}

		/// <summary>
		/// Hides the popup and shows the loading indicator while the email and password are sent.
		/// Each result either continues to reward registration or shows a notice and then restores
		/// the form.
		/// </summary>
		private void RequestChangeAuth(InputPopup inputPopup)
		{
			SignUpPopup pop = (SignUpPopup)inputPopup;
			InputField inputEmail = pop.GetInputField(0);
			InputField inputPassword = pop.GetInputField(1);

			pop.Hide ();
			LoadingIndicator.Active ();
			LoginControl.ChangeAuth (AuthProvider.LOCAL, inputEmail.text, inputPassword.text, (API_RESULT result, System.Collections.Generic.List<com.quaretra.project.client.model.account.RecentProvide> list) => {
				
				LoadingIndicator.Complete();
				switch(result)
				{
				case API_RESULT.Ok:
					{
						// The returned list is turned into provide data and handed to step 2, and
						// the popup is closed with Ok only if that step succeeds.
						var provideList = ProvideControl.CreateList(list);
						RequestChangeAuth_Step2(provideList, (bool isSucceed) => {

							if(isSucceed)
							{
								AdjustControl.TrackEvent("YOUR_ADJUST_EVENT_TOKEN");
								pop.Ok ();
							}
							else
							{
								// After a failure the popup is shown again and OnNo is called on
								// it, which is also what the error branches do after their notice.
								pop.Show ();
								pop.OnNo();
							}
						});
					}
					break;

				case API_RESULT.Duplicated:
					{
						// Email 이미 사용중
						OpenEmailDuplicatedPopup (inputEmail.text, () => {
							pop.Show ();
							pop.OnNo();
						});
					}
					break;

				// Invalid and any result not listed share the server-error notice. Failed has its
				// own case, and its place after default does not change how the switch matches.
				case API_RESULT.Invalid:
				default:
					{
						// Server Error
						OpenServerErrorPopup(() => {
							pop.Show ();
							pop.OnNo();
						});
					}
					break;

				case API_RESULT.Failed:
					{
						// Email 형식 오류
						OpenEmailInvalidPopup (() => {
							pop.Show ();
							pop.OnNo();
						});
					}
					break;
				}
			});
		}

		/// <summary>
		/// Registers the provide list with CardBookControl. Ok and Invalid both count as success:
		/// the success popup appears, then the reward display, then callback(true). Any other
		/// result calls callback(false) with no popup.
		/// </summary>
		private void RequestChangeAuth_Step2(System.Collections.Generic.List<ProvideControl.Data> provideList, Action<bool> callback)
		{
			LoadingIndicator.Active();
			CardBookControl.RegistWithProvideList(provideList, (API_RESULT result) => {

				LoadingIndicator.Complete();
				switch(result)
				{
				case API_RESULT.Ok:
				case API_RESULT.Invalid:
					{
						// CHANGE제공 연출 보여주기
						OpenSignupSuccessPopup(() => {
							// The provide queue is cleared before these rewards are added, so only
							// this sign-up's rewards are shown.
							ProvideControl.Clear();
							ProvideControl.AddRewards(provideList, string.Empty);

							string iconPath = LocaleControl.GetString(120101001);
							string title = LocaleControl.GetString(120102001);
							string message = LocaleControl.GetString(120104001);
							ProvideControl.AddParams(new ProvideControl.Param(ProvideControl.TYPE.All, iconPath, title, message, null));
							ProvideControl.Open(() => {
								if(callback != null)
									callback(true);
							}, string.Empty);
						});
					}
					break;

				default:
					{
						if(callback != null)
							callback(false);
					}
					break;
				}
			}, string.Empty, false);
		}

		/// <summary>
		/// Like the other Open…Popup helpers, this opens the one-button notice, runs the callback
		/// once it closes whichever button was pressed, and returns the popup.
		/// </summary>
		private Popup OpenSignupSuccessPopup(Action callback)
		{
			Popup.Params signupInfoParams = new Popup.Params();
			signupInfoParams.icon = LocaleControl.GetString(110401001);
			signupInfoParams.title = LocaleControl.GetString(110402001);
			signupInfoParams.message = LocaleControl.GetString (110703001);
			signupInfoParams.btnOkText = LocaleControl.GetString(110704001);
			return Popup.Open("System/Popup_Notice_1Btn", signupInfoParams, (pop, btn)=>{

				if(callback != null)
					callback();

			}, null);
		}

		private Popup OpenEmailDuplicatedPopup(string email, Action callback)
		{
			Popup.Params confirmParams = new Popup.Params();
			confirmParams.icon = LocaleControl.GetString(111201001);
			confirmParams.title = LocaleControl.GetString(110402001);
			// The rejected email is placed in front of the localized message, separated by a
			// space.
			confirmParams.message = email + " " + LocaleControl.GetString(111203002);
			confirmParams.btnOkText = LocaleControl.GetString(111204001);
			return Popup.Open("System/Popup_Notice_1Btn", confirmParams, (pop, btn)=>{

				if(callback != null)
					callback();

			}, null);
		}

		private Popup OpenServerErrorPopup(Action callback)
		{
			Popup.Params confirmParams = new Popup.Params();
			confirmParams.icon = LocaleControl.GetString(111201001);
			confirmParams.title = LocaleControl.GetString(110402001);
			confirmParams.message = LocaleControl.GetString(110803001);
			confirmParams.btnOkText = LocaleControl.GetString(111204001);
			return Popup.Open("System/Popup_Notice_1Btn", confirmParams, (pop, btn)=>{

				if(callback != null)
					callback();

			}, null);
		}

		private Popup OpenEmailInvalidPopup(Action callback)
		{
			Popup.Params confirmParams = new Popup.Params();
			confirmParams.icon = LocaleControl.GetString(111201001);
			confirmParams.title = LocaleControl.GetString(110402001);
			confirmParams.message = LocaleControl.GetString(111703002);
			confirmParams.btnOkText = LocaleControl.GetString(111204001);
			return Popup.Open("System/Popup_Notice_1Btn", confirmParams, (pop, btn)=>{

				if(callback != null)
					callback();

			}, null);
		}
	}
}
