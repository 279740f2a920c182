/*
 * Drives account leaving through one of two input popups, chosen by the flag given to Open: a
 * regular account confirms with a password typed twice, and a guest account confirms by typing its
 * nickname. Per-keystroke update callbacks validate the input, set a shared isValid flag and
 * enable the OK button. The confirm callback reads that flag, hides the popup and sends the leave
 * request. The request result opens a notice popup whose close confirms, reopens or resets the
 * input popup, and closing the input popup reports its OK state through the stored completion
 * callback.
 */
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using Ext.String;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace com.quaretra.project.app.scene
{
	public class LeaveAssist
	{
		public delegate void CompleteCallback( bool isOk );
		private CompleteCallback completeCallback = null;

        /// <summary>
        /// Open creates this shared instance lazily. Start overwrites the stored callback, so a
        /// second Open replaces the first caller's callback.
        /// </summary>
        private static LeaveAssist Instance = null;
		public static void Open(bool isRegualr, CompleteCallback callback = null )
		{
			if (LeaveAssist.Instance == null)
				LeaveAssist.Instance = new LeaveAssist();

			LeaveAssist.Instance.Start(isRegualr, callback);
		}

		public static void Close()
		{
			LeaveAssist.Instance = null;
		}
		
		/// <summary>
		/// Clears the callback after use, so the caller hears the result at most once per Start.
		/// </summary>
		private void Complete( bool isOk )
		{
			if ( completeCallback != null )
				completeCallback( isOk );
			
			this.completeCallback = null;			
		}
		
		private void Start( bool isRegualr, CompleteCallback callback )	
		{
			this.completeCallback = callback;
			
			if ( isRegualr == true )
			{
				OpenLeaveRegularPopup();
			}
			else
			{
				OpenLeaveGuestPopup();
			}
		}
		
		private void OpenLeaveRegularPopup()
		{					
			LeaveRegularPopup.Params popupParams = new LeaveRegularPopup.Params();

			popupParams.icon = LocaleControl.GetString( 111901001 );
			popupParams.title = LocaleControl.GetString( 111902001 );
			popupParams.btnOkText = LocaleControl.GetString( 111904001 );
			popupParams.btnCancelText = LocaleControl.GetString( 111904002 );
			popupParams.warringMsg = LocaleControl.GetString( 111903001 );
			popupParams.inputMsg = LocaleControl.GetString( 111903002 );
			popupParams.email = LoginControl.AccountCode;
			popupParams.headerEmail =  LocaleControl.GetString( 111903003 );
			popupParams.headerPassword = LocaleControl.GetString( 111903004 );
			popupParams.headerRetypePassword = LocaleControl.GetString( 111903005 );
			popupParams.isAutoDisableIfEmpty = true;

			// The same bounds drive both the field character limits and the length check in the
			// update callback.
			int minLength = LoginControl.PasswordMinLength;
            int maxLength = LoginControl.PasswordMaxLength;
			popupParams.defaultInputValues = new InputPopup.DefaultInput[] 
			{ 
				new InputPopup.DefaultInput() { characterLimit = maxLength, text = string.Empty, placeHolder = LocaleControl.GetString( 111903006 ) },
				new InputPopup.DefaultInput() { characterLimit = maxLength, text = string.Empty, placeHolder = LocaleControl.GetString( 111903006 ) }					
			};
			
			// Reset here so that a guard left set by an earlier popup cannot block validation in
			// this one.
			this.callBackUsed = false;
			// Captured by both update callbacks and the confirm callback, so it holds the outcome
			// of the last completed check of either field.
			bool isValid = false;
			Action< InputPopup, string > updateStringCallback = ( inputPopup, str ) =>
			{
				LeaveRegularPopup pop = (LeaveRegularPopup)inputPopup;
				Text verifyText = pop.Verify;			
				if ( verifyText == null )
					return;
				
				// If assigning the filtered text below raises this callback again, this flag makes
				// that nested call return at once.
				if ( this.callBackUsed == true )
					return;
				
				InputField inputPassword = pop.GetInputField( 0 );
				InputField inputRetypePassword = pop.GetInputField( 1 );
				
				// The headers go back to grey on every check and turn red again below only when a
				// rule fails.
				pop.HeaderPassword.color = new Color32( 180, 180, 180, 255 );
				pop.HeaderRetypePassword.color = new Color32( 180, 180, 180, 255 );
				
				this.callBackUsed = true;
								
				// Strips every character outside the ranges 0x01 to 0x7E and 0xA1 to 0xDF from
				// both fields. A typed space (0x20) is kept, while a character such as é (0xE9) is
				// removed.
				string expression = "[^\\x01-\\x7E\\xA1-\\xDF]";				
				inputPassword.text = Regex.Replace( inputPassword.text, expression, "" );
				inputRetypePassword.text = Regex.Replace( inputRetypePassword.text, expression, "" );
				
				this.callBackUsed = false;
				
				isValid = false;
				
				// Rules are checked in order, and the first failure sets the message: an empty
				// field (no message), a mismatch, a length outside minLength..maxLength, then
				// isValidPassword. With "abc1" and "abc2", the mismatch message shows even if both
				// are too short.
				if ( string.IsNullOrEmpty( inputPassword.text ) == true || 
					 string.IsNullOrEmpty( inputRetypePassword.text ) == true )
				{
					pop.VerifyString = string.Empty;
				}
				else if ( inputPassword.text != inputRetypePassword.text )
				{
					pop.VerifyString = LocaleControl.GetString( 111703003 );
					pop.HeaderPassword.color = Color.red;
					pop.HeaderRetypePassword.color = Color.red;
				}				
				else if ( StringExtension.IsValidLength( inputPassword.text, minLength, maxLength ) == false || 
						  StringExtension.IsValidLength( inputRetypePassword.text, minLength, maxLength ) == false )
				{
					pop.VerifyString = LocaleControl.GetString( 111703004 );				
					pop.HeaderPassword.color = Color.red;
					pop.HeaderRetypePassword.color = Color.red;
				}
				else if ( inputPassword.text.isValidPassword() == false || 
					      inputRetypePassword.text.isValidPassword() == false )
				{
					pop.VerifyString = LocaleControl.GetString( 111703005 );					
					pop.HeaderPassword.color = Color.red;
					pop.HeaderRetypePassword.color = Color.red;
				}
				else
				{
					pop.VerifyString = string.Empty;					
					isValid = true;
				}			
				
				pop.BtnOkEnable = isValid;
			};
			
			popupParams.updateCallback = new Action<InputPopup, string>[]
			{
				updateStringCallback,	// 비밀번호 입력
				updateStringCallback	// 비밀번호 확인 입력
			};
						
			// When the last check passed, the request is started with the popup and false is
			// returned. Otherwise true is returned and no request is made.
			popupParams.tryConfirmCallback = ( pop ) =>
			{		
				if ( isValid == true )
				{					
					this.RequestLeaveRegular(pop);					
					return false;
				}
				return true;
			};
						
			// Closing the popup reports btn.isOk to the caller through Complete.
			Popup.Open("Custom/Popup_Leave_Regular", popupParams, (pop, btn) =>
			{					
				Complete(btn.isOk);
			});
		}
		
		private void RequestLeaveRegular( InputPopup inputPopup )
		{
			LeaveRegularPopup pop = (LeaveRegularPopup)inputPopup;
			// Only the first field's text is sent. The second field is read so that the AuthFailed
			// branch can clear it.
			InputField inputPassword = pop.GetInputField( 0 );
			InputField inputRetypePassword = pop.GetInputField( 1 );
					
			// Hidden rather than closed while the request runs, so failing results can show the
			// same popup again with its input.
			pop.Hide();
			
			LoadingIndicator.Active();
			UserControl.Leave( true, inputPassword.text, ( result ) =>
			{
				LoadingIndicator.Complete();
				// Results other than Ok and AuthFailed show the popup again as it was.
				switch ( result )
				{
				case API_RESULT.Ok: 
					OpenSucceedPopup( () => 
					{
						pop.Ok();
					}); 
					break;					
				case API_RESULT.AuthFailed: 
					OpenAuthFailedPopup( () => 
					{
						pop.Show();
						// After a failed password check, the popup comes back at step 2 with both
						// fields emptied.
						pop.ShowStep( 2 );
						inputPassword.text = string.Empty;
						inputRetypePassword.text = string.Empty;					
					}); 
					break;
				default:
					pop.Show();
					break;
				}					
			} );
		}
		
		private void OpenLeaveGuestPopup()
		{
			InputPopup.Params popupParams = new InputPopup.Params();

			popupParams.icon = LocaleControl.GetString( 112201001 );
			popupParams.title = LocaleControl.GetString( 112202001 );
			popupParams.message = LocaleControl.GetString( 112203001 );
			popupParams.btnOkText = LocaleControl.GetString( 112204001 );
			popupParams.btnCancelText = LocaleControl.GetString( 112204002 );
			popupParams.isAutoDisableIfEmpty = true;
			
			int minLength = LoginControl.NicknameMinLength;
            int maxLength = LoginControl.NicknameMaxLength;
			popupParams.defaultInputValues = new InputPopup.DefaultInput[] 
			{ 
				new InputPopup.DefaultInput() { characterLimit = maxLength, text = string.Empty, placeHolder = LocaleControl.GetString( 112203002 ) }				
			};
			
			// Shared between the single update callback and the confirm callback, as in the
			// regular popup.
			bool isValid = false;			
			popupParams.updateCallback = new Action<InputPopup, string>[]
			{
				( inputPopup, str ) =>
				{
					Text verifyText = inputPopup.Verify;			
					if ( verifyText == null )
						return;

					isValid = false;
										
					// Order of checks: empty (no message, stays invalid), a length outside the
					// nickname bounds, any ' ' character, else valid. A nickname of the right
					// length that contains one space is rejected by the third check.
					if ( string.IsNullOrEmpty( str ) == true )
					{
						inputPopup.VerifyString = string.Empty;
					}
					else if ( StringExtension.IsValidLength( str, minLength, maxLength ) == false )
					{
						inputPopup.VerifyString = LocaleControl.GetString( 113303001 );
					}
					else if ( str.Contains(" ") )
					{
						inputPopup.VerifyString = LocaleControl.GetString( 113303002 );
					}
					else
					{
						inputPopup.VerifyString = string.Empty;					
						isValid = true;
					}			
					
					inputPopup.BtnOkEnable = isValid;
				},
			};
			
			popupParams.tryConfirmCallback = ( pop ) =>
			{		
				if ( isValid == true )
				{					
					this.RequestLeaveGuest(pop);					
					return false;
				}
				return true;
			};
			
			Popup.Open("Custom/Popup_Leave_Guest", popupParams, (pop, btn) =>
			{
				Complete(btn.isOk);
			});
		}
		
		private void RequestLeaveGuest( InputPopup inputPopup )
		{
			inputPopup.Hide();
			
			// The typed text must equal the current nickname exactly (string Equals is ordinal and
			// case-sensitive). Only then is the leave request sent, using the login access token
			// instead of a password.
			if ( inputPopup.InputString.Equals( UserControl.Nickname  ) == true )
			{
				LoadingIndicator.Active();
				UserControl.Leave( false, LoginControl.LoginAccessToken, ( result ) =>
				{
					LoadingIndicator.Complete();
					switch ( result )
					{
					case API_RESULT.Ok: 
						OpenSucceedPopup( () => 
						{
							inputPopup.Ok();
						}); 
						break;					
					case API_RESULT.AuthFailed: 
						OpenGuestAuthFailedPopup( () => 
						{
							inputPopup.Show();
							inputPopup.InputString = string.Empty;
						}); 
						break;
					default:
						inputPopup.Show();
						break;
					}					
				} );
				
			}
			else
			{
				// A mismatch shows the same failure notice as a rejected request, without sending
				// the request, and reopens the popup with the input cleared.
				OpenGuestAuthFailedPopup( () => 
				{
					inputPopup.Show();
					inputPopup.InputString = string.Empty;
				});
			}
		}
		
		/// <summary>
		/// Returns the opened notice. The given callback, which may be null, is invoked from the
		/// notice's button handler.
		/// </summary>
		private Popup OpenSucceedPopup( System.Action callback )
		{
			Popup.Params popParams = new Popup.Params();
			popParams.icon = LocaleControl.GetString( 112001001 );
			popParams.title = LocaleControl.GetString( 112002001 );
			popParams.message = LocaleControl.GetString( 112003001 );
			popParams.btnOkText = LocaleControl.GetString( 112004001 );
			return Popup.Open( "System/Popup_Notice_1Btn", popParams, (pop2, btn2) =>
			{ 				
				if ( callback != null )
					callback();
			} );
		}
				
		private Popup OpenAuthFailedPopup( System.Action callback )
		{
			Popup.Params popParams = new Popup.Params();
			popParams.icon = LocaleControl.GetString( 112101001 );
			popParams.title = LocaleControl.GetString( 112102001 );
			popParams.message = LocaleControl.GetString( 112103001 );
			popParams.btnOkText = LocaleControl.GetString( 112104001 );
			return Popup.Open( "System/Popup_Notice_1Btn", popParams, (pop, btn) =>
			{ 				
				if ( callback != null )
					callback();
			} );
		}
		
		private Popup OpenGuestAuthFailedPopup( System.Action callback )
		{
			Popup.Params popParams = new Popup.Params();
			popParams.icon = LocaleControl.GetString( 112301001 );
			popParams.title = LocaleControl.GetString( 112302001 );
			popParams.message = LocaleControl.GetString( 112303001 );
			popParams.btnOkText = LocaleControl.GetString( 112304001 );
			return Popup.Open( "System/Popup_Notice_1Btn", popParams, (pop, btn) =>
			{
				if ( callback != null )
					callback();
			} );			
		}	
		
		/// <summary>
		/// Re-entry guard for the regular popup's update callback. It is true only while the
		/// fields' text is being rewritten.
		/// </summary>
		private bool callBackUsed = false;
	}	
}
