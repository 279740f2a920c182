/*
 * Walks a new player through account creation with a chain of popups: a notice, a nickname input
 * box, a confirmation, then a server request. Open keeps one shared instance and hands the
 * caller's CompleteCallback to Start, and the flow ends when Complete fires that callback once.
 * After confirmation, LoginControl.ResetCard picks between a nickname change, which is followed by
 * a league rank refresh, and a sign-up. A failed request shows an error popup, then reports false,
 * which brings the input box back empty so the player can try another name.
 */
using com.quaretra.project.app.control;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using Ext.String;
using UnityEngine.UI;

namespace com.quaretra.project.app.scene {
    public class CreateUserAssist {
        public delegate void CompleteCallback(bool isOk);

        /// <summary>
        /// Set by each Start and cleared by Complete, so the caller is told at most once per run. A
        /// second Open before completion replaces it.
        /// </summary>
        private CreateUserAssist.CompleteCallback completeCallback;

        private static CreateUserAssist Instance = null;
        /// <summary>
        /// Reuses the existing instance if there is one. Only after Close does the next Open build
        /// a fresh object.
        /// </summary>
        public static void Open(CreateUserAssist.CompleteCallback callback = null) {
            if (Instance == null)
                Instance = new CreateUserAssist();

            Instance.Start(callback);
        }

        /// <summary>
        /// Drops only the static reference. Popups already open keep their closures over this
        /// instance and still run to the end.
        /// </summary>
        public static void Close() {
            Instance = null;
        }

        public void Start(CreateUserAssist.CompleteCallback callback) {
            completeCallback = callback;

            Popup.Params params_ = new Popup.Params();
            params_.icon = LocaleControl.GetString(20101001);
            params_.title = LocaleControl.GetString(20102001);
            params_.message = LocaleControl.GetString(20103001);
            params_.btnOkText = LocaleControl.GetString(20104001);

            // Any result other than OK on this first notice ends the flow with false, and the
            // input box is never shown.
            Popup.Open("System/Popup_Notice_1Btn", params_,
            (Popup pop, Popup.Result btn) => {
                if (btn.isOk == true)
                    this.OpenNicknameInputPopup();
                else
                    this.Complete(false);
            });
        }

        /// <summary>
        /// Fires the stored callback, if any, then clears it, so any later call does nothing.
        /// </summary>
        void Complete(bool isOk) {
            if (this.completeCallback != null)
                this.completeCallback(isOk);

            this.completeCallback = null;
        }

        /// <summary>
        /// oldNickname prefills the input box. Start calls this with no argument, so the box opens
        /// empty.
        /// </summary>
        void OpenNicknameInputPopup(string oldNickname = "") {
            var minLength = LoginControl.NicknameMinLength;
            var maxLength = LoginControl.NicknameMaxLength;

            InputPopup.Params params_ = new InputPopup.Params();
            params_.icon = LocaleControl.GetString(21001001);
            params_.title = LocaleControl.GetString(21002001);
            params_.message = LocaleControl.GetString(21003001);
            params_.btnOkText = LocaleControl.GetString(21004001);
            params_.isAutoDisableIfEmpty = true;
            // maxLength is used both as the box's character limit and as the upper bound in the
            // update check below.
            params_.defaultInputValues = new InputPopup.DefaultInput[] {
                new InputPopup.DefaultInput(){ characterLimit = maxLength, text = oldNickname, placeHolder = LocaleControl.GetString(111803003) },
            };

            // Both closures below capture this variable. The update callback sets it and
            // tryConfirmCallback reads it, so it holds the result of the most recent check.
            bool isValid = false;
            params_.updateCallback = new System.Action<InputPopup, string>[] {
                (InputPopup pop, string str) => {
                    var verifyText = pop.Verify;
                    // With no Verify object the check is skipped entirely, and isValid and the OK
                    // button keep their previous values.
                    if(verifyText == null) {
                        return;
                    } else {
                        isValid = false;
                        // The checks run in order and the first failure wins. Empty input shows no
                        // message but stays invalid. A bad length shows one message. Text that
                        // passes the length check but contains a space, such as "ab cd", shows
                        // another.
                        if (string.IsNullOrEmpty(str)) {
                            pop.VerifyString = string.Empty;
                        } else if (StringExtension.IsValidLength(str, minLength, maxLength) == false) {
                            pop.VerifyString = LocaleControl.GetString(113303001);
                        } else if (str.Contains(" ") == true) {
                            pop.VerifyString = LocaleControl.GetString(113303002);
                        } else {
                            pop.VerifyString = string.Empty;
                            isValid = true;
                        }

                        pop.BtnOkEnable = isValid;
                    }
                },
            };

            // With invalid input this returns true and opens nothing. With valid input it opens
            // the confirmation and returns false. How the input popup treats those return values
            // is up to InputPopup.
            params_.tryConfirmCallback = (InputPopup pop) => {
                if (isValid == false) return true;

                this.OpenNicknameConfirmPopup(pop);
                return false;
            };

            // When this input popup closes, its OK state becomes the final result passed to
            // Complete.
            Popup.Open("System/Popup_Input_1Btn", params_,
            (Popup pop, Popup.Result btn) => {
             this.Complete(btn.isOk);
            });
        }

        void OpenNicknameConfirmPopup(InputPopup inputPopup) {
            // The text is read before Hide, so the confirmation shows exactly what was typed.
            // messageList places it between two localized strings.
            var nickname = inputPopup.InputString;

            Popup.Params params_ = new Popup.Params();
            params_.icon = LocaleControl.GetString(20901001);
            params_.title = LocaleControl.GetString(20902001);
            params_.btnOkText = LocaleControl.GetString(20904001);
            params_.btnCancelText = LocaleControl.GetString(20904002);
            params_.messageList = new string[]{ 
                LocaleControl.GetString(20903001), nickname, LocaleControl.GetString(20903002)
            };

            inputPopup.Hide();
            Popup.Open("System/Popup_Confirm_2Btn", params_,
            (Popup pop, Popup.Result btn) => {
                if (btn.isOk == true) {
                    // ResetCard selects a nickname change instead of a sign-up. It is cleared only
                    // after a successful change, so a failed attempt takes the same path on retry.
                    if( LoginControl.ResetCard == true ) {
                        this.RequestChangeNickname( nickname, (bool isSucceed) => {
                            if( isSucceed == true ) {
                                // Both success paths reset GameControl.PlayCount to 0 before
                                // calling Ok on the input popup.
                                control.contents.GameControl.PlayCount = 0;

                                LoginControl.ResetCard = false;
                                inputPopup.Ok();
                            } else {
                                // Any false result, including one reported after an error popup is
                                // dismissed, brings the hidden input box back so another name can
                                // be entered.
                                inputPopup.Show();

                                // 입력상자 비우기
                                inputPopup.InputString = string.Empty;
                            }
                        });
                    } else {
                        this.RequestSignUp( nickname, (bool isSucceed) => {
                            if( isSucceed == true ) {
                                control.contents.GameControl.PlayCount = 0;

                                inputPopup.Ok();
                            } else {
                                inputPopup.Show();

                                // 입력상자 비우기
                                inputPopup.InputString = string.Empty;
                            }
                        });
                    }
                } else {
                    // Cancelling the confirmation re-shows the input box with the typed text still
                    // in it.
                    inputPopup.Show();
                }
            });
        }

        /// <summary>
        /// retryStep is passed straight to LoginControl.SignUp. The only call in this class uses
        /// the default of 0.
        /// </summary>
        void RequestSignUp( string nickname, System.Action<bool> callback, int retryStep = 0) {
            LoadingIndicator.Active();
            // The loading indicator covers only the request. Complete is called before the result
            // is handled, so it is gone before any error popup opens.
            LoginControl.SignUp(retryStep, nickname, LocaleControl.LanguageCode, (control.based.API_RESULT result) => {
                LoadingIndicator.Complete();
                // Only Ok and AlreadyCreated report true at once. Duplicated, BadNickname and
                // CreateFailed each show their own popup, and any other result shows the exception
                // popup. All of these report false once the popup is dismissed.
                switch( result ) {
            	case control.based.API_RESULT.Ok: {
                        if (callback != null) callback(true);
                    }
                    break;
                case control.based.API_RESULT.Duplicated: {
                        this.OpenDuplicatedPopup(nickname, callback);
                    }
                    break;
                case control.based.API_RESULT.BadNickname: {
                        this.OpenBadNicknamePopup(callback);
                    }
                    break;
                case control.based.API_RESULT.CreateFailed: {
                        this.OpenCreateFailedPopup(callback);
                    }
                    break;
                case control.based.API_RESULT.AlreadyCreated: {
                        // 이미 생성된 상황에서 발생하면 OK 처리
                        if (callback != null)
                            callback(true);
                    }
                    break;
                default: {
                        this.OpenExceptionPopup(callback);
                    }
                    break;
                }
            });
        }

        void RequestChangeNickname( string nickname, System.Action<bool> callback)
        {
            LoadingIndicator.Active();
            // Only Ok, Duplicated and BadNickname are handled here. Results such as CreateFailed
            // or AlreadyCreated fall through to the exception popup.
            control.contents.UserControl.ChangeNickname( nickname, (control.based.API_RESULT ret) => {
                LoadingIndicator.Complete();
                switch( ret ) {
                    case control.based.API_RESULT.Ok: {
                        // A successful change reports nothing yet. The callback fires only once
                        // the league rank refresh succeeds.
                        this.RequestLeagueGetRank( callback );
                    }
                    break;
                case control.based.API_RESULT.Duplicated: {
                        this.OpenDuplicatedPopup(nickname, callback);
                    }
                    break;
                case control.based.API_RESULT.BadNickname: {
                        this.OpenBadNicknamePopup(callback);
                    }
                    break;
                default: {
                        this.OpenExceptionPopup(callback);
                    }
                    break;
                }
            });
        }

        // 리그 최신화
        void RequestLeagueGetRank( System.Action<bool> callback ) {
            LoadingIndicator.Active();
            control.contents.LeagueControl.GetRank( (control.based.API_RESULT result) => {
                LoadingIndicator.Complete();
                // Only Ok reports true. The nickname is already saved, so any other result shows
                // the exception popup and asks again.
                switch( result ) {
            	case control.based.API_RESULT.Ok: {
                        if (callback != null) callback(true);
                    }
                    break;
                default: {
                        // isOk is ignored: however the popup is dismissed, another GetRank starts,
                        // and this repeats until one returns Ok.
                        this.OpenExceptionPopup((bool isOk) => this.RequestLeagueGetRank(callback));
                    }
                    break;
                }
            });
        }

        void OpenDuplicatedPopup(string nickname, System.Action<bool> callback) {
            Popup.Params params_ = new Popup.Params();
            params_.icon = LocaleControl.GetString(124201001);
            params_.title = LocaleControl.GetString(124202001);
            // The nickname comes first, then a space, then the localized text. For example, "abc"
            // gives "abc " followed by that text.
            params_.message = string.Format("{0} {1}", nickname, LocaleControl.GetString(124203002));
            params_.btnOkText = LocaleControl.GetString(124204001);

            Popup.Open("System/Popup_Notice_1Btn", params_,
            (Popup pop, Popup.Result btn) => {
                if (callback != null) callback(false);
            });
        }

        void OpenBadNicknamePopup(System.Action<bool> callback) {
            Popup.Params params_ = new Popup.Params();
            params_.icon = LocaleControl.GetString(124201001);
            params_.title = LocaleControl.GetString(124202001);
            params_.message = LocaleControl.GetString(124203001);
            params_.btnOkText = LocaleControl.GetString(124204001);

            Popup.Open("System/Popup_Notice_1Btn", params_,
            (Popup pop, Popup.Result btn) => {
                if (callback != null) callback(false);
            });
        }

        void OpenCreateFailedPopup( System.Action<bool> callback) {
            Popup.Params params_ = new Popup.Params();
            params_.icon = LocaleControl.GetString(124201001);
            params_.title = LocaleControl.GetString(124202001);
            params_.message = LocaleControl.GetString(110313001);
            params_.btnOkText = LocaleControl.GetString(124204001);

            Popup.Open("System/Popup_Notice_1Btn", params_,
            (Popup pop, Popup.Result btn) => {
                if (callback != null) callback(false);
            });
        }

        /// <summary>
        /// The only two-button error popup here, and the only one that can report true: it passes
        /// on which button was pressed.
        /// </summary>
        void OpenAuthFailedPopup(string nickname, System.Action<bool> callback) {
            Popup.Params params_ = new Popup.Params();
            params_.icon = LocaleControl.GetString(124201001);
            params_.title = LocaleControl.GetString(124202001);
            params_.message = LocaleControl.GetString(110803002);
            params_.btnOkText = LocaleControl.GetString(110804003);
            params_.btnCancelText = LocaleControl.GetString(110804002);

            Popup.Open("System/Popup_Notice_2Btn", params_,
            (Popup pop, Popup.Result btn) => {
                if (callback != null) callback(btn.isOk);
            });
        }

        void OpenExceptionPopup(System.Action<bool> callback) {
            Popup.Params params_ = new Popup.Params();
            params_.icon = LocaleControl.GetString(124201001);
            params_.title = LocaleControl.GetString(124202001);
            params_.message = LocaleControl.GetString(110803001);
            params_.btnOkText = LocaleControl.GetString(124204001);

            Popup.Open("System/Popup_Notice_1Btn", params_,
            (Popup pop, Popup.Result btn) => {
                // Reports false whichever button closed it, so in the sign-up and change paths any
                // unexpected result counts as a failed attempt.
                if (callback != null) callback(false);
            });
        }
    }
}
