/*
 * Drives the email-and-password login popup and the notice popups that follow a login attempt. The
 * static OpenLogin and OpenAnotherLogin calls lazily create one shared instance, store the
 * caller's callback, and build LoginPopup parameters. Login fills those parameters with input
 * defaults, a live validation callback and a confirm callback. Confirming with valid input leads
 * to RequestLogin, which hides the popup, calls LoginControl.Login and branches on the API result
 * into success, retry, restart or purchase-recovery popups. The caller's callback is reported
 * through Complete once the login popup itself closes, and Close drops the shared instance.
 */
using Ext.String;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.client.model.type;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.quaretra.project.app.scene
{
    /// <summary>
    /// Holds state for one login flow at a time: the caller's callback and a re-entrancy flag, both
    /// overwritten each time a login popup is opened.
    /// </summary>
    public class LoginAssist
    {
        public LoginAssist()
        {
        }

        #region Instance
        /// <summary>
        /// Created on first open and reused afterwards, so opening a second login before the first
        /// popup closes replaces the first caller's callback; Close sets it back to null and the
        /// next open builds a fresh instance.
        /// </summary>
        static private LoginAssist Instance = null;
        #endregion

        #region Functions
        #region BuiltIn
        #region Public
        /// <summary>
        /// Opens the standard login; isRestart makes a successful login end in a system reset
        /// instead of confirming the popup.
        /// </summary>
        static public void OpenLogin(bool isRestart, CompleteCallback callback = null)
        {
            if (null == Instance)
            {
                Instance = new LoginAssist();
            }

            Instance.StartLogin(isRestart, callback);
        }

        static public void OpenAnotherLogin(bool isRestart, CompleteCallback callback = null)
        {
            if (null == Instance)
            {
                Instance = new LoginAssist();
            }

            Instance.StartAnotherLogin(isRestart, callback);
        }

        static public void Close()
        {
            Instance = null;
        }

        /// <summary>
        /// Used for the IapExcept login result. With showCancelButton the two-button prefab gets a
        /// cancel label, otherwise the one-button prefab is used; the callback receives the pressed
        /// button's isOk and is skipped when null.
        /// </summary>
        static public Popup OpenIapRecoveryFaieldPopup(Action<bool> callback, bool showCancelButton)
        {
            Popup.Params p = new Popup.Params();
            p.icon = LocaleControl.GetString(123501001);
            p.title = LocaleControl.GetString(123502001);
            p.message = LocaleControl.GetString(123503001);
            p.btnOkText = LocaleControl.GetString(123504001);

            string prefabName = string.Empty;
            if (true == showCancelButton)
            {
                prefabName = "System/Popup_Notice_2Btn";
                p.btnCancelText = LocaleControl.GetString(123504002);
            }
            else
            {
                prefabName = "System/Popup_Notice_1Btn";
            }

            return Popup.Open(prefabName
                , p
                , delegate(Popup pop, Popup.Result btn)
                {
                    if (null != callback)
                    {
                        callback(btn.isOk);
                    }
                }
            );
        }
        #endregion

        #region Internal
        private void StartLogin(bool isRestart, CompleteCallback callback)
        {
            completeCallback = callback;

            LoginPopup.Params p = new LoginPopup.Params();
            p.icon = LocaleControl.GetString(110101001);
            p.title = LocaleControl.GetString(110102001);
            p.btnOkText = LocaleControl.GetString(110104001);
            p.headerEmail = LocaleControl.GetString(110103001);
            p.headerPassword = LocaleControl.GetString(110103002);
            p.isAutoDisableIfEmpty = true;
            Login(p, isRestart);
        }

        /// <summary>
        /// Same as StartLogin except for its icon, title and button strings, and it passes
        /// isAnother so the failure notices use the alternate title.
        /// </summary>
        private void StartAnotherLogin(bool isRestart, CompleteCallback callback)
        {
            completeCallback = callback;

            LoginPopup.Params p = new LoginPopup.Params();
            p.icon = LocaleControl.GetString(111601001);
            p.title = LocaleControl.GetString(111602001);
            p.btnOkText = LocaleControl.GetString(111604001);
            p.headerEmail = LocaleControl.GetString(110103001);
            p.headerPassword = LocaleControl.GetString(110103002);
            p.isAutoDisableIfEmpty = true;
            Login(p, isRestart, true);
        }

        /// <summary>
        /// Clears the stored callback and then invokes it once, so a later popup close cannot
        /// report the result again, and a login the callback opens keeps its own callback.
        /// </summary>
        private void Complete(bool isOk)
        {
            CompleteCallback swap = completeCallback;

            completeCallback = null;

            if (null != swap)
            {
                swap(isOk);
            }
        }

        /// <summary>
        /// Builds the two inputs, one validation callback used by both and a confirm callback.
        /// isValid is a local captured by both closures, so the confirm step sees whatever the last
        /// validation run decided. The popup's close handler is what reports the outcome through
        /// Complete.
        /// </summary>
        private void Login(LoginPopup.Params p, bool isRestart, bool isAnother = false)
        {
            int pwMinLength = LoginControl.PasswordMinLength;
            int pwMaxLength = LoginControl.PasswordMaxLength;

            // Index 0 is email and 1 is password, matching GetInputField(0) and (1) below; a
            // characterLimit of 0 leaves the email field without a limit, while the password is
            // capped at PasswordMaxLength.
            p.defaultInputValues = new InputPopup.DefaultInput[] { 
                new InputPopup.DefaultInput() { characterLimit = 0, text = string.Empty, placeHolder = LocaleControl.GetString(111803001) },       // email
                new InputPopup.DefaultInput() { characterLimit = pwMaxLength, text = string.Empty, placeHolder = LocaleControl.GetString(111803002) },   // password
            };

            // Reset for each new popup so a flag left set by an earlier popup cannot silence
            // validation.
            callBackUsed = false;
            bool isValid = false;
            Action<InputPopup, string> UpdateCallback = delegate(InputPopup inputPopup, string str)
                {
                    LoginPopup loginPopup = (LoginPopup)inputPopup;
                    Text t = loginPopup.Verify;
                    
                    // Returns before any check when the popup has no verify text, leaving isValid
                    // and the OK button as they were.
                    if (null == t)
                    {
                        return;
                    }

                    // Set while the password text is rewritten below; if that assignment calls
                    // back into this delegate, the nested run exits here instead of recursing.
                    if (callBackUsed)
                    {
                        return;
                    }

                    InputField emailInputField = loginPopup.GetInputField(0);
                    InputField passwordInputField = loginPopup.GetInputField(1);
                    
                    // Both headers are reset to grey first, so only the check that fails on this
                    // run turns one red.
                    loginPopup.HeaderEmail.color = new Color32(180, 180, 180, 255);
                    loginPopup.HeaderPassword.color = new Color32(180, 180, 180, 255);

                    //8. 비밀번호 입력창에 특수문자 입력해도 입력이 되도록 처리 한다. (패스워드는 한글키도 입력 못하도록)
                    callBackUsed = true;
                    // Removes every character outside code points 0x01–0x7E and 0xA1–0xDF, so a
                    // Hangul syllable typed into the password disappears while ASCII symbols stay.
                    string pat = @"[^\x01-\x7E\xA1-\xDF]";
                    passwordInputField.text = Regex.Replace(passwordInputField.text, pat, string.Empty);
                    callBackUsed = false;

                    // Checks run in order and stop at the first match. An empty email or empty
                    // password shows no message but still leaves OK disabled: a valid email with
                    // an empty password gives a blank message and isValid false. Only a valid
                    // email plus a password that passes both the length and pattern checks sets
                    // isValid.
                    isValid = false;
                    if (true == string.IsNullOrEmpty(emailInputField.text))
                    {
                        loginPopup.VerifyString = string.Empty;
                    }
                    else if (false == emailInputField.text.IsValidEmail())
                    {
                        loginPopup.VerifyString = LocaleControl.GetString(111703002);
                        loginPopup.HeaderEmail.color = Color.red;
                    }
                    else if (true == string.IsNullOrEmpty(passwordInputField.text))
                    {
                        loginPopup.VerifyString = string.Empty;
                    }
                    else if (false == passwordInputField.text.IsValidLength(pwMinLength, pwMaxLength))
                    {
                        loginPopup.VerifyString = LocaleControl.GetString(111703004);
                        loginPopup.HeaderPassword.color = Color.red;
                    }
                    else if (false == passwordInputField.text.isValidPassword())
                    {
                        loginPopup.VerifyString = LocaleControl.GetString(111703005);
                        loginPopup.HeaderPassword.color = Color.red;
                    }
                    else
                    {
                        loginPopup.VerifyString = string.Empty;
                        isValid = true;
                    }

                    // Enables OK only when every check passed on this run.
                    loginPopup.BtnOkEnable = isValid;
                };

            // One entry per input, both the same delegate, so editing either field reruns the full
            // validation of both.
            p.updateCallback = new Action<InputPopup, string>[] { UpdateCallback, UpdateCallback };
            // With valid input it starts the request and returns false; with invalid input it
            // returns true without sending anything.
            p.tryConfirmCallback = delegate(InputPopup pop)
                {
                    if (true == isValid)
                    {
                        RequestLogin(pop, isRestart, isAnother);
                    }
                    else
                    {
                        return true;
                    }

                    return false;
                };

            p.languageType = (short)LocaleControl.LanguageBuiltInType;
            p.onClickedForgotPwHandler = OnClickedForgotPassword;

            Popup.Open("Custom/Popup_Login", p, delegate(Popup pop, Popup.Result btn)
                {
                    Complete(btn.isOk);
                });
        }

        /// <summary>
        /// Plays the select sound and opens the URL of extra resource 1102 only when that resource
        /// is found; otherwise nothing more happens.
        /// </summary>
        private void OnClickedForgotPassword(LoginPopup loginPopup)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);
            ExtraResourceControl.Data ui = ExtraResourceControl.Find(1102);

            if (null != ui)
            {
                UriExecuteControl.OpenUrlSafe(ui.Url, 0.5f);
            }
        }

        /// <summary>
        /// Reads the typed values, hides the login popup and shows the loading indicator before the
        /// asynchronous request. The result handler always clears the indicator first and then
        /// decides whether to reshow, confirm or leave the popup hidden.
        /// </summary>
        private void RequestLogin(InputPopup inputPopup, bool isRestart, bool isAnother)
        {
            LoginPopup pop = (LoginPopup)inputPopup;
            InputField inputEmail = pop.GetInputField(0);
            InputField inputPassword = pop.GetInputField(1);

            pop.Hide();

            LoadingIndicator.Active();

            LoginControl.Login(AuthProvider.LOCAL, inputEmail.text, inputPassword.text, false, delegate(API_RESULT result, List<ProvideControl.Data> list)
            {
                LoadingIndicator.Complete();

                switch(result){
                case API_RESULT.Ok:
                    // On a restart login the popup is not confirmed here; the restart notice
                    // resets the system when it closes.
                    if (true == isRestart)
                    {
                        OpenRestartWithSyncPopup();
                    }
                    else
                    {
                        // The login popup is confirmed only after the success notice is dismissed.
                        OpenLoginSuccessPopup(delegate()
                        {
                            pop.Ok();
                        });
                    }
                    break;
                case API_RESULT.UserNotFound:
                    // Both failure cases reshow the same hidden popup with the email kept and the
                    // password cleared for another try.
                    OpenLoginUserNotFoundPopup(isAnother
                        , delegate()
                        {
                            pop.Show();
                            inputPassword.text = string.Empty;
                        }
                    );
                    break;
                case API_RESULT.AuthFailed:
                    OpenLoginAuthFailedPopup(isAnother
                        , delegate()
                        {
                            pop.Show();
                            inputPassword.text = string.Empty;
                        }
                    );
                    break;
                case API_RESULT.IapExcept:
                    // The cancel button appears only once IncompletePurchaseFailedCount reaches 3.
                    // Declining sets ForceFinishIncompletePurchase before the system reset, while
                    // accepting resets without it.
                    OpenIapRecoveryFaieldPopup(
                        delegate(bool isOk)
                        {
                            if (false == isOk)
                            {
                                LoginControl.ForceFinishIncompletePurchase = true;
                            }

                            SystemControl.Reset();
                        }
                        , (3 <= LoginControl.IncompletePurchaseFailedCount)
                    );
                    break;
                default:
                    // Other results go to the shared API error handler; the login popup stays
                    // hidden and the loading indicator is already cleared.
                    ApiExceptControl.Except(result, null);
                    break;
                }
            });
        }

        /// <summary>
        /// Shows the success notice and runs callback on any button, skipping it when null.
        /// </summary>
        private Popup OpenLoginSuccessPopup(Action callback)
        {
            Popup.Params p = new Popup.Params();
            p.icon = LocaleControl.GetString(110201001);
            p.title = LocaleControl.GetString(110202001);
            p.message = LocaleControl.GetString(110203001);
            p.btnOkText = LocaleControl.GetString(110204001);

            return Popup.Open("System/Popup_Notice_1Btn"
                , p
                , delegate(Popup pop, Popup.Result btn)
                {
                    if (null != callback)
                    {
                        callback();
                    }
                }
            );
        }

        /// <summary>
        /// For the alternate login the title reuses the alternate login popup's title string.
        /// </summary>
        private Popup OpenLoginUserNotFoundPopup(bool isAnother, Action callback)
        {
            Popup.Params p = new Popup.Params();
            p.icon = LocaleControl.GetString(110301001);
            p.title = LocaleControl.GetString(isAnother ? 111602001 : 110302001);
            p.message = LocaleControl.GetString(110303001);
            p.btnOkText = LocaleControl.GetString(110304001);

            return Popup.Open("System/Popup_Notice_1Btn"
                , p
                , delegate(Popup pop, Popup.Result btn)
                {
                    if (null != callback)
                    {
                        callback();
                    }
                }
            );
        }

        /// <summary>
        /// Uses the same strings and prefab as the user-not-found notice, so the two failures look
        /// identical to the user.
        /// </summary>
        private Popup OpenLoginAuthFailedPopup(bool isAnother, Action callback)
        {
            Popup.Params p = new Popup.Params();
            p.icon = LocaleControl.GetString(110301001);
            p.title = LocaleControl.GetString(isAnother ? 111602001 : 110302001);
            p.message = LocaleControl.GetString(110303001);
            p.btnOkText = LocaleControl.GetString(110304001);

            return Popup.Open("System/Popup_Notice_1Btn"
                , p
                , delegate(Popup pop, Popup.Result btn)
                {
                    if (null != callback)
                    {
                        callback();
                    }
                }
            );
        }

        /// <summary>
        /// Takes no callback: closing it calls SystemControl.Reset whichever button is pressed.
        /// </summary>
        private Popup OpenRestartWithSyncPopup()
        {
            Popup.Params p = new Popup.Params();
            p.icon = LocaleControl.GetString(124301001);
            p.title = LocaleControl.GetString(124302001);
            p.message = LocaleControl.GetString(124303001);
            p.btnOkText = LocaleControl.GetString(124304001);

            return Popup.Open("System/Popup_Notice_1Btn"
                , p
                , delegate(Popup pop, Popup.Result btn)
                {
                    SystemControl.Reset();
                }
            );
        }
        #endregion
        #endregion
        #endregion

        #region Field
        /// <summary>
        /// Set by StartLogin or StartAnotherLogin and consumed once by Complete.
        /// </summary>
        private CompleteCallback completeCallback;
        /// <summary>
        /// Re-entrancy guard for the validation callback, true only while the password text is
        /// being rewritten.
        /// </summary>
        private bool callBackUsed;
        #endregion

        #region Sub Class
        /// <summary>
        /// Receives the isOk of the button that closed the login popup.
        /// </summary>
        public delegate void CompleteCallback(bool isOk);
        #endregion
    }
}
