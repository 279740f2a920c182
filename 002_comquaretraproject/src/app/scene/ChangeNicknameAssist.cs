/*
 * Runs the nickname-change flow through one shared instance. Open stores the current nickname and
 * the callback, then shows an input popup whose single update callback checks length and spaces
 * and sets the OK button. Confirm hides the popup and asks UserControl.ValidNickname; on Ok a
 * confirm popup offers the change, which goes ahead when NicknameChanger is above zero or Diamond
 * covers NicknameChangeDiamondCost, and otherwise leads to the shop. The change result returns as
 * a bool that either finishes the input popup or shows it again emptied, and closing the input
 * popup reports the typed string or the original nickname.
 */
using System;

using Ext.String;


using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.control;

namespace com.quaretra.project.app.scene
{
	public class ChangeNicknameAssist
	{
		///////////////////////////////////////////////////////////////////////////////////////////
		// public
		public delegate void CompleteCallback( bool isOk, string nickname );

		///////////////////////////////////////////////////////////////////////////////////////////
		// private
		private CompleteCallback completeCallback = null;
		private string prevNickname;

		///////////////////////////////////////////////////////////////////////////////////////////
		// construct
		private static ChangeNicknameAssist Instance = null;

		///////////////////////////////////////////////////////////////////////////////////////////
		// public static
		public static void Open( string nickname, CompleteCallback callback = null )
		{
			if ( Instance == null ) Instance = new ChangeNicknameAssist();
			Instance.Start( nickname, callback );
		}
		public static void Close()
		{
			Instance = null;
		}

		///////////////////////////////////////////////////////////////////////////////////////////
		// private
		private void Complete( bool isOk, string nickname )
		{
			if ( completeCallback != null ) completeCallback( isOk, nickname );
			completeCallback = null;
		}

		private void Start( string nickname, CompleteCallback callback )
		{
			completeCallback = callback;
			prevNickname = nickname;

			InputPopup.Params popParams = new InputPopup.Params();

			popParams.icon = LocaleControl.GetString( 41201001 ); //설정해주면 보임.
			popParams.title = LocaleControl.GetString( 41202001 );
			popParams.message = LocaleControl.GetString( 41203001 );
			// The OK label depends on whether NicknameChanger is above zero. The confirm popup's
			// label and the cost check use the same test.
			popParams.btnOkText = LocaleControl.GetString( ( 0 < UserControl.NicknameChanger ) ? 41204001 : 41204003 );
			popParams.btnCancelText = LocaleControl.GetString( 41204002 );
			popParams.isAutoDisableIfEmpty = true;

			// 입력 제한 설정
			int minLength = LoginControl.NicknameMinLength;
			int maxLength = LoginControl.NicknameMaxLength;
			popParams.defaultInputValues = new InputPopup.DefaultInput[]
			{
					// 닉네임
					new InputPopup.DefaultInput() { characterLimit = maxLength,  text = string.Empty, placeHolder = nickname }
			};

			// 검증
			bool isValid = false;
			popParams.updateCallback = new Action<InputPopup, string>[]
			{
					( InputPopup pop, string str ) => {
						UnityEngine.UI.Text verifyText = pop.Verify;
						if ( verifyText == null ) return;

						// 값 검사
						isValid = false;
						// Validates the str argument, not a field read. The order is empty
						// (message cleared, no error), length outside minLength..maxLength, then
						// any space; only a string that passes all three sets isValid.
						if ( string.IsNullOrEmpty( str ) ) {
							// 공백
							pop.VerifyString = string.Empty;
						}
						else if ( !str.IsValidLengthEx( minLength, maxLength ) ) {
							// 길이
							pop.VerifyString = LocaleControl.GetString( 113303001 );
						}
						else if ( str.Contains( " " ) ) {
							// 유효하지 않은 문자열(공백문자 확인)
							pop.VerifyString = LocaleControl.GetString( 113303002 );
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

			// Sends the validity request and returns false only when the last check passed;
			// otherwise returns true without a request.
			popParams.tryConfirmCallback = ( InputPopup pop ) => {
				if ( isValid ) {
					// 요청
					RequestValidNickname( pop );
					return false;
				}
				
				// 재시도
				return true;
			};

			Popup.Open( "System/Popup_Input_2Btn", popParams, ( Popup pop, Popup.Result btn ) => {
				// OK reports the typed InputString; any other button reports the nickname passed
				// to Open, unchanged.
				if ( btn.isOk ) {
					InputPopup p = (InputPopup)pop;
					Complete( true, p.InputString );
				}
				else {
					Complete( false, nickname );
				}
			}, null );
		}

		private void RequestValidNickname( InputPopup pop )
		{
			// 팝업 닫기
			pop.Hide();
				
			// Hiding keeps the typed string available to pop.InputString in the result handler and
			// lets the failure branches show the same popup again.
			LoadingIndicator.Active();
			UserControl.ValidNickname( pop.InputString, ( API_RESULT result ) => {
				LoadingIndicator.Complete();
				switch ( result ) {
					case API_RESULT.Ok: {
						// 성공
						OpenConfirmPopup( pop.InputString, ( bool isSucceed ) => {
							if ( isSucceed ) {
								// The input popup is finished only after ChangeNickname succeeds.
								// A declined or failed change shows it again with the input
								// emptied.
								pop.Ok();
							}
							else {
								pop.Show();
								pop.InputString = string.Empty;
							}
						} ); 
					} break;

					case API_RESULT.Duplicated: {
						// 다른 유저와 닉네임이 중복됨
						OpenDuplicatedPopup( pop.InputString, () => {
							// The popup's result is cleared before it is shown again, so the retry
							// starts fresh along with the emptied input.
							pop.GetResult().Clear();
							pop.Show();
							pop.InputString = string.Empty;
						} );
					} break;

					case API_RESULT.BadNickname: {
						// 비속어 사용시 처리
						OpenBadNicknamePopup( () => {
							pop.GetResult().Clear();
							pop.Show();
							pop.InputString = string.Empty;
						} );
					} break;

					// NotLogin and any other result go to ApiExceptControl.Except, and this branch
					// never shows the hidden input popup again.
					case API_RESULT.NotLogin:
					default: {
						// 예외처리
						ApiExceptControl.Except( result, null );
					} break;
				}
			} );
		}

		private void OpenConfirmPopup( string name, Action<bool> callback  )
		{
			Popup.Params popParams = new Popup.Params();
			popParams.icon = LocaleControl.GetString( 41301001 );
			popParams.title = LocaleControl.GetString( 41302001 );
			// Three message lines: localized text, the chosen name, then localized text.
			popParams.messageList = new string[]
			{
					LocaleControl.GetString( 41303001 ),
					name,
					LocaleControl.GetString( 41303002 ),
			};
			popParams.btnOkText = LocaleControl.GetString( ( 0 < UserControl.NicknameChanger ) ? 41304001 : 41304003 );
			popParams.btnCancelText = LocaleControl.GetString( 41304002 );
			Popup.Open( "System/Popup_Confirm_2Btn", popParams, ( Popup popup, Popup.Result btn ) => {
				if ( btn.isOk ) {
					// For example, with NicknameChanger 0, a cost of 100 and 80 Diamond, the
					// shortage popup opens instead of the change request.
					if ( (0 < UserControl.NicknameChanger) || ( UserControl.NicknameChangeDiamondCost <= UserControl.Diamond ) ) {
						RequsetChangeNickname( name, callback );
					}
					else {
						ViewControl.OpenDiamondShortagePopup( () => {
							// tapjoy
							TapjoyControl.TrackEvent( "04_flow", "shopDiamond", "lackDiamond", null, "quantity", 1 );

							// 스토어 열기하면서 광고 관련
							StoreAssist.Open( StorePopup.TYPE.Diamond, () => {
								// After the store closes, the change counts as declined, so the
								// input popup reappears emptied rather than retrying with the new
								// balance.
								if ( callback != null ) callback( false );
							} );
						} );
					}
				}
				else {
					if ( callback != null ) callback( false );
				}
			}, null );
		}

		private void RequsetChangeNickname( string name, Action<bool> callback  )
		{
			LoadingIndicator.Active();
			UserControl.ChangeNickname( name, ( API_RESULT result ) => {
				LoadingIndicator.Complete();
				// Duplicated and BadNickname report false once their notice closes. Other results
				// go to the exception handler without calling the callback.
				switch ( result ) {
					case API_RESULT.Ok: {
						// 성공
						if ( callback != null ) callback( true );
					} break;

					case API_RESULT.Duplicated: {
						// 다른 유저와 닉네임이 중복됨
						OpenDuplicatedPopup( name, () => {
							// 팝업 오픈
							if ( callback != null ) callback( false );
						} );
					} break;

					case API_RESULT.BadNickname: {
						// 비속어 사용시 처리
						OpenBadNicknamePopup( () => {
							// 팝업 오픈
							if ( callback != null ) callback( false );
						} );
					} break;

					case API_RESULT.NotLogin:
					default: {
						// 예외처리
						ApiExceptControl.Except( result, null );
					} break;
				}
			} );
		}

		private Popup OpenDuplicatedPopup( string nickname, Action callback )
		{
			Popup.Params popParams = new Popup.Params();
			popParams.icon = LocaleControl.GetString( 124201001 );
			popParams.title = LocaleControl.GetString( 124202001 );
			// The notice puts the nickname before the localized text; for example, nickname N and
			// text T give "N T".
			popParams.message = string.Format( "{0} {1}", nickname, LocaleControl.GetString( 124203002 ) );
			popParams.btnOkText = LocaleControl.GetString( 124204001 );
			return Popup.Open( "System/Popup_Notice_1Btn", popParams, ( Popup pop, Popup.Result btn ) => {
				if ( callback != null ) callback();
			}, null );
		}

		private Popup OpenBadNicknamePopup( Action callback )
		{
			Popup.Params popParams = new Popup.Params();
			popParams.icon = LocaleControl.GetString( 124201001 );
			popParams.title = LocaleControl.GetString( 124202001 );
			popParams.message = LocaleControl.GetString( 124203001 );
			popParams.btnOkText = LocaleControl.GetString( 124204001 );
			// The callback runs on whatever result closes the notice, so the input popup is always
			// restored afterwards.
			return Popup.Open( "System/Popup_Notice_1Btn", popParams, ( Popup pop, Popup.Result btn ) => {
				if ( callback != null ) callback();
			}, null );
		}
	}
}
