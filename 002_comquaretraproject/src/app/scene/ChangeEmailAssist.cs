/*
 * Runs the change-email flow: the static Open creates one shared instance or reuses it, then shows
 * a popup that asks for a new email and the current password. Two update callbacks, one for each
 * input field, strip characters from the password, check both fields in a fixed order and set the
 * OK button. They share the local isValid flag with the confirm callback. A valid confirm hides
 * the popup and calls LoginControl.ChangeEmail. The result then opens a notice popup or shows the
 * input popup again with the password cleared, and closing the input popup reports btn.isOk once
 * through the stored completion callback.
 */
using System;
using System.Text.RegularExpressions;

using UnityEngine;
using UnityEngine.UI;

using Ext.String;

using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control;

namespace com.quaretra.project.app.scene
{
	public class ChangeEmailAssist
	{
		///////////////////////////////////////////////////////////////////////////////////////////
		// public
		public delegate void CompleteCallback( bool isOk );

		///////////////////////////////////////////////////////////////////////////////////////////
		// private
		private CompleteCallback completeCallback = null;
		/// <summary>
		/// True only while an update callback rewrites the password text. If that write fires an
		/// update callback again, the nested call returns early instead of validating inside the
		/// first one.
		/// </summary>
		private bool callBackUsed = false;

		///////////////////////////////////////////////////////////////////////////////////////////
		// construct
		private static ChangeEmailAssist Instance = null;

		///////////////////////////////////////////////////////////////////////////////////////////
		// public static
		public static void Open( CompleteCallback callback = null )
		{
			if ( Instance == null ) Instance = new ChangeEmailAssist();
			// Calling Open again on an existing instance replaces its completion callback, so only
			// the latest caller hears the result.
			Instance.Start( callback );
		}
		public static void Close()
		{
			// This only drops the static reference; a popup that is already open still reaches the
			// old instance through the lambdas it captured.
			Instance = null;
		}

		///////////////////////////////////////////////////////////////////////////////////////////
		// private
		private void Complete( bool isOk )
		{
			if ( completeCallback != null ) completeCallback( isOk );
			// Clearing the callback after calling it means Complete reports at most once per
			// Start; a later call finds null and does nothing.
			completeCallback = null;
		}

		private void Start( CompleteCallback callback )
		{
			completeCallback = callback;

			// 이메일 팝업 오픈
			ChangeEmailPopup.Params popParams = new ChangeEmailPopup.Params();
			popParams.icon = LocaleControl.GetString( 111001001 );
			popParams.title = LocaleControl.GetString( 111002001 );
			popParams.btnOkText = LocaleControl.GetString( 111004001 );
			// The popup gets LoginControl.AccountCode as its email value, under the headerEmail
			// label.
			popParams.email = LoginControl.AccountCode;
			popParams.headerEmail = LocaleControl.GetString( 111003001 );
			popParams.headerNewEmail = LocaleControl.GetString( 111003002 );
			popParams.headerPassword = LocaleControl.GetString( 111003003 );
			popParams.isAutoDisableIfEmpty = true;

			// 비밀번호 입력 포멧 설정
			int minLength = LoginControl.PasswordMinLength;
			int maxLength = LoginControl.PasswordMaxLength;
			// Index 0 is the new email with characterLimit 0, which Unity treats as no limit.
			// Index 1 is the password, capped at PasswordMaxLength. The GetInputField(0) and
			// GetInputField(1) calls below rely on this order.
			popParams.defaultInputValues = new InputPopup.DefaultInput[]
			{
					// 이메일
					new InputPopup.DefaultInput() { characterLimit = 0,  text = string.Empty, placeHolder = LocaleControl.GetString( 111803001 ) }
					// 비밀번호
				, 	new InputPopup.DefaultInput() { characterLimit = maxLength,  text = string.Empty, placeHolder = LocaleControl.GetString( 111803002 ) }
			};
			callBackUsed = false;

			// Captured by both update callbacks and by tryConfirmCallback, so the most recent
			// validation decides whether confirm sends the request.
			bool isValid = false;
			// One callback for each input field, in the same order as defaultInputValues. Both run
			// the same checks over both fields, so editing either field revalidates the pair.
			popParams.updateCallback = new Action<InputPopup, string>[]
			{
					( InputPopup inputPopup, string str ) => { 
						ChangeEmailPopup pop = (ChangeEmailPopup)inputPopup;
						Text verifyText = pop.Verify;
						if ( verifyText == null ) return;

						if ( callBackUsed ) return;

						// 값 검사
						InputField inputField_Email = pop.GetInputField( 0 );
						InputField inputField_Password = pop.GetInputField( 1 );

						// Both headers go back to grey first, so only the check that fails below
						// turns its header red.
						pop.HeaderNewEmail.color = new Color32( 180, 180, 180, 255 );
						pop.HeaderPassword.color = new Color32( 180, 180, 180, 255 );

						callBackUsed = true;

						// 특문제거
						string p_text = "[^\x01-\x7E\xA1-\xDF]";
						// Every character outside the pattern's two ranges is removed before the
						// length and content checks see the password.
						inputField_Password.text = Regex.Replace( inputField_Password.text, p_text, string.Empty );

						callBackUsed = false;

						isValid = false;
						// Checks stop at the first failure, in this order: empty email, invalid
						// email, empty password, length outside minLength..maxLength, then
						// isValidPassword. Empty fields clear the message without an error, so a
						// blank form shows nothing while OK stays disabled.
						if ( string.IsNullOrEmpty( inputField_Email.text ) ) {
							// 공백
							pop.VerifyString = string.Empty;
						}
						else if ( !StringExtension.IsValidEmail( inputField_Email.text ) ) {
							// 잘못된 이메일
							pop.VerifyString = LocaleControl.GetString( 111703002 );

							// 강조
							pop.HeaderNewEmail.color = Color.red;
						}
						else if ( string.IsNullOrEmpty( inputField_Password.text ) ) {
							// 공백
							pop.VerifyString = string.Empty;
						}
						else if ( !StringExtension.IsValidLength( inputField_Password.text, minLength, maxLength ) ) {
							// 유효하지 않은 문자열(공백문자 확인)
							pop.VerifyString = LocaleControl.GetString( 111703004 );

							// 강조
							pop.HeaderPassword.color = Color.red;
						}
						else if ( !inputField_Password.text.isValidPassword() ) {
							// 유효하지 않은 문자열(대소문자, 숫자 포함하지 않음)
							pop.VerifyString = LocaleControl.GetString( 111703005 );

							// 강조
							pop.HeaderPassword.color = Color.red;
						}
						else {
							// 유효함
							pop.VerifyString = string.Empty;
							isValid = true;
						}

						// Only the last branch sets isValid to true, so OK is enabled only when
						// every check passes.
						pop.BtnOkEnable = isValid;
					}
					// 비밀번호
				, 	( InputPopup inputPopup, string str ) => {
						ChangeEmailPopup pop = (ChangeEmailPopup)inputPopup;
						Text verifyText = pop.Verify;
						if ( verifyText == null ) return;
				
						// 값 검사
						InputField inputField_Email = pop.GetInputField( 0 );
						InputField inputField_Password = pop.GetInputField( 1 );

						// 비밀번호 특문제거
						if ( callBackUsed ) return;

						pop.HeaderNewEmail.color = new Color32( 180, 180, 180, 255 );
						pop.HeaderPassword.color = new Color32( 180, 180, 180, 255 );

						callBackUsed = true;

						// 특문제거
						string p_text = "[^\x01-\x7E\xA1-\xDF]";
						inputField_Password.text = Regex.Replace( inputField_Password.text, p_text, string.Empty );

						callBackUsed = false;
				
						// Same chain as the email field's callback, so both fields always reach
						// the same verdict for the same input.
						isValid = false;
						if ( string.IsNullOrEmpty( inputField_Email.text ) ) {
							// 공백
							pop.VerifyString = string.Empty;
						}
						else if ( !StringExtension.IsValidEmail( inputField_Email.text ) ) {
							// 잘못된 이메일
							pop.VerifyString = LocaleControl.GetString( 111703002 );

							// 강조
							pop.HeaderNewEmail.color = Color.red;
						}
						else if ( string.IsNullOrEmpty( inputField_Password.text ) ) {
							// 공백
							pop.VerifyString = string.Empty;
						}
						else if ( !StringExtension.IsValidLength( inputField_Password.text, minLength, maxLength ) ) {
							// 유효하지 않은 문자열(공백문자 확인)
							pop.VerifyString = LocaleControl.GetString( 111703004 );

							// 강조
							pop.HeaderPassword.color = Color.red;
						}
						else if ( !inputField_Password.text.isValidPassword() ) {
							// 유효하지 않은 문자열(대소문자, 숫자 포함하지 않음)
							pop.VerifyString = LocaleControl.GetString( 111703005 );

							// 강조
							pop.HeaderPassword.color = Color.red;
						}
						else {
							// 유효함
							pop.VerifyString = string.Empty;
							isValid = true;
						}
				
						// 확인버튼 상태 제어
						pop.BtnOkEnable = isValid;
					}
			};

			// Sends the request and returns false only when the last validation passed; otherwise
			// returns true without a request.
			popParams.tryConfirmCallback = ( InputPopup pop ) => {
				if ( isValid ) {
					// 요청
					RequestChangeEmail( pop );
					return false;
				}

				// 재시도
				return true;
			};

			Popup.Open( "Custom/Popup_Info_ChangeEmail", popParams, ( Popup pop, Popup.Result btn ) => {
				// Reports the closing button's isOk; Complete then clears the callback, so a later
				// close cannot report twice.
				Complete( btn.isOk );
			}, null );
		}

		private void RequestChangeEmail( InputPopup inputPopup )
		{
			ChangeEmailPopup pop = (ChangeEmailPopup)inputPopup;

			InputField inputEmail = pop.GetInputField( 0 );
			InputField inputPassword = pop.GetInputField( 1 );

			// 팝업 닫기
			pop.Hide();

			LoadingIndicator.Active();
			LoginControl.ChangeEmail( inputEmail.text, inputPassword.text, ( API_RESULT result ) => {
				// The indicator is cleared before the switch, so every result, including the
				// default branch, removes it.
				LoadingIndicator.Complete();
				// Four results get their own popup; any other result brings the hidden popup back
				// with the password cleared.
				switch ( result ) {
					case API_RESULT.Ok: {
						// 성공
						OpenSucceedPopup( () => {
							// The input popup is finished only after the success notice is
							// dismissed.
							pop.Ok();
						} );
					} break;

					case API_RESULT.InvalidEmail: {
						OpenInvalidEmailPopup( () => {
							pop.Show();
							inputPassword.text = string.Empty;
						} );
					} break;

					case API_RESULT.InvalidPassword: {
						OpenInvalidPasswordPopup( () => {
							pop.Show();
							inputPassword.text = string.Empty;
						} );
					} break;

					case API_RESULT.Duplicated: {
						// The notice puts the typed email before the localized text; for example,
						// email X and text T give "X T".
						OpenDuplicatedPopup( inputEmail.text, () => {
							pop.Show();
							inputPassword.text = string.Empty;
						} );
					} break;

					default: {
						pop.Show();
						inputPassword.text = string.Empty;
					} break;
				}
			} );
		}

		/// <summary>
		/// Each notice helper opens a one-button popup and runs the callback on whatever result
		/// closes it, so the follow-up step always happens.
		/// </summary>
		private Popup OpenSucceedPopup( Action callback )
		{
			Popup.Params popParams = new Popup.Params();
			popParams.icon = LocaleControl.GetString( 111101001 );
			popParams.title = LocaleControl.GetString( 111002001 );
			popParams.message = LocaleControl.GetString( 111103001 );
			popParams.btnOkText = LocaleControl.GetString( 111104001 );
			return Popup.Open( "System/Popup_Notice_1Btn", popParams, ( Popup pop, Popup.Result btn ) => {
				if ( callback != null ) callback();
			}, null );
		}

		private Popup OpenInvalidEmailPopup( Action callback )
		{
			Popup.Params popParams = new Popup.Params();
			popParams.icon = LocaleControl.GetString( 111201001 );
			popParams.title = LocaleControl.GetString( 111002001 );
			// Uses the same localized message as the inline invalid-email warning in the update
			// callbacks.
			popParams.message = LocaleControl.GetString( 111703002 );
			popParams.btnOkText = LocaleControl.GetString( 111204001 );
			return Popup.Open( "System/Popup_Notice_1Btn", popParams, ( Popup pop, Popup.Result btn ) => {
				if ( callback != null ) callback();
			}, null );
		}

		private Popup OpenInvalidPasswordPopup( Action callback )
		{
			Popup.Params popParams = new Popup.Params();
			popParams.icon = LocaleControl.GetString( 111201001 );
			popParams.title = LocaleControl.GetString( 111002001 );
			popParams.message = LocaleControl.GetString( 111203001 );
			popParams.btnOkText = LocaleControl.GetString( 111204001 );
			return Popup.Open( "System/Popup_Notice_1Btn", popParams, ( Popup pop, Popup.Result btn ) => {
				if ( callback != null ) callback();
			}, null );
		}

		private Popup OpenDuplicatedPopup( string email, Action callback )
		{
			Popup.Params popParams = new Popup.Params();
			popParams.icon = LocaleControl.GetString( 111201001 );
			popParams.title = LocaleControl.GetString( 111002001 );
			popParams.btnOkText = LocaleControl.GetString( 111204001 );
			popParams.message = string.Format( "{0} {1}", email, LocaleControl.GetString( 111203002 ) );
			return Popup.Open( "System/Popup_Notice_1Btn", popParams, ( Popup pop, Popup.Result btn ) => {
				if ( callback != null ) callback();
			}, null );
		}
	}
}
