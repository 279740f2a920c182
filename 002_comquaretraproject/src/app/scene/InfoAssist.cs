/*
 * Opens and drives a player-info popup, either for the local player or for another user's ranking
 * entry. Open creates or reuses one shared instance and picks a title by popup type. It then calls
 * OpenInfoPopup, which stores the ranking and the caller's callback, fetches the other user's card
 * book when needed, and opens the popup wired to every event handler and view builder here. The
 * event handlers run sub-flows that hide the info popup and show it again when they return. The
 * view builders fill each tab's params from the stored ranking, settings and account state, and
 * Complete tells the caller once whether a scene change follows.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.control.contents.model;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.view.scene;
using com.quaretra.project.app.view.sub;
using com.quaretra.project.client;
using com.quaretra.project.client.command;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.type;

namespace com.quaretra.project.app.scene
{
    public class InfoAssist
    {
        public delegate void CompleteCallback(bool isChangeScene);

        /// <summary>
        /// Caller's callback for the current popup, set by OpenInfoPopup and cleared by Complete
        /// after its first call.
        /// </summary>
        private InfoAssist.CompleteCallback completeCallback = null;

        /// <summary>
        /// Shared instance reused by every Open call, so a second Open replaces the stored ranking
        /// and callback of the first.
        /// </summary>
        private static InfoAssist Instance = null;

        /// <summary>
        /// Ranking entry shown by the view builders; null means no other user's data is filled in,
        /// and the builders keep the view defaults.
        /// </summary>
        private Ranking ranking = null;
        private List<CardBookInfo> cardBookList = null;

        /// <summary>
        /// Both ranking types use title string 40102002, and every other type, Player included,
        /// uses 40102001; all three calls go to the same OpenInfoPopup on the shared instance.
        /// </summary>
        public static void Open(Ranking ranking = null, InfoPopup.TYPE type = InfoPopup.TYPE.Player, InfoAssist.CompleteCallback callback = null)
        {
            if (InfoAssist.Instance == null)
            {
                InfoAssist.Instance = new InfoAssist();
            }
            switch (type)
            {
                case InfoPopup.TYPE.LeagueRanking:
                    {
                        Instance.OpenInfoPopup(ranking, type, LocaleControl.GetString(40102002), callback);
                        break;
                    }
                case InfoPopup.TYPE.MusicRanking:
                    {
                        Instance.OpenInfoPopup(ranking, type, LocaleControl.GetString(40102002), callback);
                        break;
                    }
                default:
                    {
                        Instance.OpenInfoPopup(ranking, type, LocaleControl.GetString(40102001), callback);
                        break;
                    }
            }
        }

        /// <summary>
        /// Drops the shared instance so the next Open starts with empty fields.
        /// </summary>
        public static void Close()
        {
            InfoAssist.Instance = null;
        }

        /// <summary>
        /// Runs the callback at once when there is no ranking or it is the player's own entry;
        /// otherwise it fetches that user's card book first and runs the callback after the reply,
        /// whatever the result.
        /// </summary>
        private void RequestCardBookInfo(Ranking ranking, System.Action callback)
        {
            if (ranking == null || ranking.IsMe)
            {
                if (callback != null)
                {
                    callback();
                }
            }
            else
            {
                // The loading indicator stays active for the whole request and is cleared at the
                // start of the reply, before any branch, so every result removes it.
                LoadingIndicator.Active();
                CardBookControl.GetList(false, ranking.User.ObjectID, (API_RESULT result, CardBookControl.Info info) =>
                {
                    LoadingIndicator.Complete();

                    switch (result)
                    {
                        // Ok and Empty both count as a valid reply: the fetched info becomes
                        // OthersInfo, tagged with the ranking user, and SharedInfo points to the
                        // same object. OnInfoCardBook later reads OthersInfo.
                        case API_RESULT.Ok:
                        case API_RESULT.Empty:
                            {
                                CardBookControl.OthersInfo = info;
                                CardBookControl.OthersInfo.Person = ranking.User;

                                CardBookControl.SharedInfo = CardBookControl.OthersInfo;

                                if (callback != null)
                                {
                                    callback();
                                }
                            }
                            break;
                        // Any other result leaves OthersInfo and SharedInfo unchanged and still
                        // opens the popup.
                        default:
                            {
                                if (callback != null)
                                {
                                    callback();
                                }
                            }
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// The ranking and callback are stored before the card-book request, because the view
        /// builders run after the popup opens and read this.ranking from the instance.
        /// </summary>
        private void OpenInfoPopup(Ranking ranking, InfoPopup.TYPE type, string titleText, InfoAssist.CompleteCallback callback)
        {
            this.ranking = ranking;
            completeCallback = callback;

            // The popup params are built only inside the request callback, so the popup opens
            // after any card-book fetch has finished.
            this.RequestCardBookInfo(ranking, () =>
            {
                InfoPopup.Params param = new InfoPopup.Params();
                param.icon = LocaleControl.GetString(40101001);
                param.title = titleText;
                param.type = type;
                param.onEventEdit = OnEventEdit;
                param.onEventCardBook = OnEventCardBook;
                param.onEventBgmSync = OnEventBgmSync;
                param.onEventTouchSync = OnEventToucSync;
                param.onEventGraphic = OnEventGraphic;
                param.onEventLanguage = OnEventLanguage;
                param.onEventSupport = OnEventSupport;
                param.onEventLogin = OnEventLogin;
                param.onEventSignup = OnEventSignup;
                param.onEventChangeEmail = OnEventChangeEmail;
                param.onEventChangePassword = OnEventChangePassword;
                param.onEventAnotherLogin = OnEventAnotherLogin;
                param.onEventLeave = OnEventLeave;
                param.infoBasicFunc = OnInfoBasic;
                param.infoOfficialFunc = OnInfoOfficial;
                param.infoCardBookFunc = OnInfoCardBook;
                param.infoRecordFunc = OnInfoRecord;
                param.infoSyncFunc = OnInfoSync;
                param.infoOptionFunc = OnInfoOption;
                param.infoAccountFunc = OnInfoAccount;
                // When the popup closes, its OK flag is passed to Complete as the scene-change
                // flag.
                Popup.Open("Custom/Popup_Info", param, (Popup pop, Popup.Result btn) =>
                {
                    Complete(btn.isOk);
                });
            });
        }

        /// <summary>
        /// Clearing the callback after the call means only the first Complete for an opened popup
        /// reaches the caller; later calls, such as one on popup close after a scene change, do
        /// nothing.
        /// </summary>
        private void Complete(bool isChangeScene)
        {
            if (completeCallback != null)
            {
                completeCallback(isChangeScene);
            }
            completeCallback = null;
        }

        /// <summary>
        /// Opens the profile-edit popup on top of a hidden info popup, seeded with the current
        /// nickname and profile artist code.
        /// </summary>
        private void OnEventEdit(InfoPopup infoPopup)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);
            EditPopup.Params param = new EditPopup.Params();
            param.icon = LocaleControl.GetString(40201001);
            param.title = LocaleControl.GetString(40202001);
            param.message = LocaleControl.GetString(40203001);

            param.nicknameTitle = LocaleControl.GetString(40204001);
            param.profileTitle = LocaleControl.GetString(40204002);
            param.nickname = UserControl.Nickname;
            param.profilePath = ViewControl.ToProfilePath(UserControl.ProfileArtistCode);

            // Each sub-flow hides the edit popup while it runs and shows it again on any outcome,
            // refreshing the shown nickname or profile image only when the change succeeded.
            param.nicknameClickedCallback = (EditPopup pop) =>
            {
                SoundFx.Play(AssetControl.SOUND_SELECT);
                pop.Hide();
                ChangeNicknameAssist.Open(UserControl.Nickname, (bool isOk, string nickname) =>
                {
                    pop.Show();
                    if (isOk)
                    {
                        pop.RefreshNickname(nickname);
                    }
                });
            };

            param.profileClickedCallback = (EditPopup pop) =>
            {
                SoundFx.Play(AssetControl.SOUND_SELECT);

                pop.Hide();
                ChangeProfileAssist.Open(UserControl.ProfileArtistCode, true, (bool isOk, short code) =>
                 {
                     pop.Show();
                     if (isOk)
                     {
                         pop.RefreshProfile(ViewControl.ToProfilePath(code));
                     }
                 });
            };

            // The info popup is hidden while the edit popup is open, then shown and refreshed on
            // close so it reflects any nickname or profile change.
            infoPopup.Hide();
            Popup.Open("Custom/Popup_Info_Edit", param, (Popup pop, Popup.Result btn) =>
            {
                infoPopup.Show();
                infoPopup.RefreshEdit();
            });
        }

        /// <summary>
        /// Does nothing while the popup shows the Player type. Otherwise it records a tracking
        /// event, closes the popup through Ok so the caller gets a scene-change flag of true, and
        /// opens the card book scene.
        /// </summary>
        private void OnEventCardBook(InfoPopup infoPopup, InfoPopup.TYPE type)
        {
            if (infoPopup.Type != InfoPopup.TYPE.Player)
            {
                SoundFx.Play(AssetControl.SOUND_SELECT);
                {//tapjoy
                    // The filter string comes from the type argument; a type not listed leaves it
                    // empty, and the tracking call is then skipped.
                    string filterString = string.Empty;
                    switch (type)
                    {
                        case InfoPopup.TYPE.Player: filterString = "player"; break;
                        case InfoPopup.TYPE.LeagueRanking: filterString = "leagueRanking"; break;
                        case InfoPopup.TYPE.MusicRanking: filterString = "musicRanking"; break;
                    }
                    if (string.IsNullOrEmpty(filterString) == false)
                    {
                        TapjoyControl.TrackEvent("04_flow", "cardBook", filterString, null, "quantity", 1, null, 0, null, 0);
                    }
                }

                infoPopup.Ok();

                LoadingIndicator.Active();
                SceneControl.OpenScene(SceneControl.SCENE_TYPE.CardBook, null);
            }
        }

        /// <summary>
        /// The sound and the write happen only when the index differs from the stored NoteSync, so
        /// picking the current option again is silent. OnInfoSync reads the same setting back as
        /// syncIndex.
        /// </summary>
        private void OnEventBgmSync(InfoPopup infoPopup, int index)
        {
            if (index != Setting.NoteSync)
            {
                SoundFx.Play(AssetControl.SOUND_SELECT);
                Setting.NoteSync = index;
            }
        }

        /// <summary>
        /// Starts the automatic touch-sync play mode. The info popup closes first, then a server
        /// timestamp is requested.
        /// </summary>
        private void OnEventToucSync(InfoPopup infoPopup)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);

            infoPopup.Close();
            Platform.getTimestamp((Client.NetworkHandler handle, long timestamp) =>
            {
                // Only a successful timestamp reply continues; on failure nothing more happens and
                // the popup stays closed.
                if (handle.isSucceed == true)
                {
                    // After a 0.5-second fade to black, the tutorial flag is cleared and the play
                    // mode set before the loading scene opens. Complete(true) runs before
                    // OpenScene, so the caller learns of the scene change first.
                    Fade.Out(Color.black, 0.5f, delegate
                    {
                        IngameView.IsTutorialPlay = false;
                        GameControl.PlayMode = GameControl.PLAYMODE_TYPE.AutoSync;
                        Complete(true);
                        SceneControl.OpenScene(SceneControl.SCENE_TYPE.IngameLoading, null);
                        
                    }, 0);
                }
            }, false);
        }

        private void OnEventGraphic(InfoPopup infoPopup, int index)
        {
            // Index 0 maps to quality -1 and every other index maps to 0, so only two quality
            // values can be stored from here. OnInfoOption passes Setting.Quality back as
            // graphicIndex unchanged, and InfoOptionView turns a negative value into index 0.
            int graphic = index == 0 ? -1 : 0;
            // Example: index 1 gives graphic 0; if Setting.Quality is already 0, no sound plays
            // and nothing is written.
            if (graphic != Setting.Quality)
            {
                SoundFx.Play(AssetControl.SOUND_SELECT);
                Setting.Quality = graphic;
            }
        }

        /// <summary>
        /// Shows the language picker over a hidden info popup, starting from the current language
        /// code.
        /// </summary>
        private void OnEventLanguage(InfoPopup infoPopup)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);
            LanguagePopup.Params param = new LanguagePopup.Params();
            param.icon = LocaleControl.GetString(40801001);
            param.title = LocaleControl.GetString(40802001);
            param.message = LocaleControl.GetString(40803001);
            param.btnOkText = LocaleControl.GetString(40804001);
            param.language = LocaleControl.LanguageCode;
            // Selecting a language only previews message 40803001 in that language inside the
            // picker; nothing is applied until the picker closes with OK.
            param.updateCallback = (popup, language) =>
            {
                SoundFx.Play(AssetControl.SOUND_SELECT);
                string msg = LocaleControl.GetStringWantlang(40803001, language);
                popup.Refresh(language, msg);
            };

            infoPopup.Hide();
            Popup.Open("Custom/Popup_Language", param, (Popup pop, Popup.Result btn) =>
            {
                // A server request is made only when the picker closes with OK and reports a
                // changed language. Cancel, or OK with no change, just shows the info popup again.
                if (btn.isOk == true)
                {
                    // The cast relies on the language popup returning a LanguagePopup.Result as
                    // its result.
                    LanguagePopup.Result res = (LanguagePopup.Result)btn;
                    if (res.isChanged == true)
                    {
                        this.RequestChangeLanguage(infoPopup, res.language);
                    }
                    else
                    {
                        infoPopup.Show();
                    }
                }
                else
                {
                    infoPopup.Show();
                }
            });
        }

        /// <summary>
        /// Saves the chosen language on the server. Only on success is it applied locally, and the
        /// current scene is then reloaded.
        /// </summary>
        private void RequestChangeLanguage(InfoPopup infoPopup, short language)
        {
            LoadingIndicator.Active();
            UserControl.ChangeLanguage(language, (API_RESULT result) =>
            {
                switch (result)
                {
                    case API_RESULT.Ok:
                        {
                            // The local language code is set before the reload so the reloaded
                            // scene uses the new language.
                            LocaleControl.LanguageCode = language;//언어코드 적용
                            // The scene reopened is the current one; once it has loaded, a news
                            // update is broadcast, the caller is told of a scene change, and the
                            // info popup closes.
                            SceneControl.OpenScene(SceneControl.SceneId, () => 
                            {
                                Ext.Event.BroadcastTunnel<string, object[]>.Notify("com.quaretra.news.update", null);//뉴스 업데이트.
                                Complete(true);
                                infoPopup.Close();
                            });
                        }
                        break;
                    default:
                        {
                            // On failure the info popup is shown again.
                            LoadingIndicator.Complete();
                            infoPopup.Show();
                        }
                        break;
                }
            });
        }
        
        /// <summary>
        /// Opens the support link stored as extra resource 1101; when no such resource exists, only
        /// the sound plays.
        /// </summary>
        private void OnEventSupport(InfoPopup infoPopup)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);
            ExtraResourceControl.Data ex = ExtraResourceControl.Find(1101);
            if (ex != null)
            {
                UriExecuteControl.OpenUrlSafe(ex.Url, 0.5f);
            }
        }

        /// <summary>
        /// The info popup is hidden during login and shown again whatever the result, with no
        /// refresh.
        /// </summary>
        private void OnEventLogin(InfoPopup infoPopup)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);
            infoPopup.Hide();
            LoginAssist.OpenLogin(true, (bool isOk) => 
            {
                infoPopup.Show();
            });
        }

        /// <summary>
        /// Sign-up, e-mail change and password change share one pattern: the info popup is hidden
        /// during the sub-flow, shown again afterwards, and refreshed only on success so the
        /// account tab shows the new state.
        /// </summary>
        private void OnEventSignup(InfoPopup infoPopup)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);
            infoPopup.Hide();
            SignUpAssist.Open((bool isOk) =>
            {
                infoPopup.Show();
                if (isOk == true)
                {
                    infoPopup.Refresh();
                }
            });
        }

        private void OnEventChangeEmail(InfoPopup infoPopup)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);
            infoPopup.Hide();
            ChangeEmailAssist.Open((bool isOk) =>
            {
                infoPopup.Show();
                if (isOk == true)
                {
                    infoPopup.Refresh();
                }
            });
        }

        private void OnEventChangePassword(InfoPopup infoPopup)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);
            infoPopup.Hide();
            ChangePasswordAssist.Open((bool isOk) =>
            {
                infoPopup.Show();
                if (isOk == true)
                {
                    infoPopup.Refresh();
                }
            });
        }

        private void OnEventAnotherLogin(InfoPopup infoPopup)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);
            infoPopup.Hide();
            LoginAssist.OpenAnotherLogin(true, (bool isOk) =>
            {
                infoPopup.Show();
            });
        }

        /// <summary>
        /// The leave flow is told whether the user is a regular member.
        /// </summary>
        private void OnEventLeave(InfoPopup infoPopup)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);
            infoPopup.Hide();
            LeaveAssist.Open(LoginControl.IsRegularMember, (bool isOk) =>
            {
                infoPopup.Show();
                // After a successful leave, the info popup closes and the app restart flow opens,
                // so it is not used again.
                if (isOk)
                {
                    infoPopup.Close();
                    Restart.Open();
                }
            });
        }

        /// <summary>
        /// Starts from the view's own params. A ranking, when present, replaces the profile image
        /// and nickname.
        /// </summary>
        private InfoBasicView.Params OnInfoBasic(InfoBasicView view, InfoPopup.TYPE type)
        {
            InfoBasicView.Params param = view.GetParam();

            if (ranking != null)
            {
                param.profilePath = ViewControl.ToProfilePath(ranking.ProfileArtistCode);
                param.nickname = ranking.Name;
            }

            // Player shows both the edit button and the league block; LeagueRanking shows only the
            // league block; MusicRanking hides both. The league trophy and class name always come
            // from LeagueControl, not from the ranking. Any other type keeps the view's defaults.
            if (type == InfoPopup.TYPE.Player)
            {
                param.isEditVisible = true;
                param.isLeagueVisible = true;
                param.trophyIndex = (int)LeagueControl.LeagueClass;
                param.className = LeagueControl.ClassName;
            }
            else if (type == InfoPopup.TYPE.LeagueRanking)
            {
                param.isEditVisible = false;
                param.isLeagueVisible = true;
                param.trophyIndex = (int)LeagueControl.LeagueClass;
                param.className = LeagueControl.ClassName;
            }
            else if (type == InfoPopup.TYPE.MusicRanking)
            {
                param.isEditVisible = false;
                param.isLeagueVisible = false;
            }

            return param;
        }

        /// <summary>
        /// The two headers are always set. The other fields change only when a ranking is stored.
        /// </summary>
        private InfoOfficialView.Params OnInfoOfficial(InfoOfficialView view, InfoPopup.TYPE type)
        {
            InfoOfficialView.Params param = view.GetParam();

            param.groupHeader = LocaleControl.GetString(40103002);
            param.leaderCardHeader = LocaleControl.GetString(40103001);
            
            if (ranking != null)
            {
                InventoryControl.CardItem inven = ranking.CardItem;
                // Group, emblem, artist and theme are filled only when the ranking has a card item
                // that holds a card. The small card data is still built from the card item when
                // that item is null.
                if (inven != null && inven.Card != null)
                {
                    CardControl.Data card = ranking.CardItem.Card;

                    param.groupName = card.GroupName;
                    param.emblemPath = ViewControl.ToEmblemPath(card.GroupCode);
                    param.artistName = card.Artist.Name;
                    param.themeName = card.Theme.Name;
                }
                param.cardParams = ViewControl.GetSmallCardViewData(inven, null);
            }

            return param;
        }

        /// <summary>
        /// Fills the card-book tab from CardBookControl.OthersInfo. When that is null, no status
        /// params are created and the view's defaults remain.
        /// </summary>
        private InfoCardBookView.Params OnInfoCardBook(InfoCardBookView view)
        {
            InfoCardBookView.Params param = view.GetParam();
            param.header = LocaleControl.GetString(181101002);
            param.btnText = LocaleControl.GetString(181101003);

            CardBookControl.Info info = CardBookControl.OthersInfo;
            if (info != null)
            {
                param.statusParams = new CardBookStatusView.Param();

                // Without a best card book, a placeholder is shown: group name 40701001's neighbor
                // string 180701001, grade 5, an empty gauge, level 0, and no R or max-level flag.
                CardBookControl.GroupItem best = info.BestCardBook;
                if (best != null)
                {
                    param.groupName = best.Data.Name;

                    CardGrade grade = best.GetGrade();
                    param.statusParams.grade = (int)grade;
                    param.statusParams.gauge = best.Gauge;
                    // isRGrade is true exactly when the best card book's grade is R.
                    param.statusParams.isRGrade = (grade == CardGrade.R);
                    param.statusParams.level = best.Level;
                    param.statusParams.isMaxLevel = best.IsMaxLevel;
                }
                else
                {
                    param.groupName = LocaleControl.GetString(180701001);
                    param.statusParams.grade = 5;
                    param.statusParams.gauge = 0.0f;
                    param.statusParams.isRGrade = false;
                    param.statusParams.level = 0;
                    param.statusParams.isMaxLevel = false;
                }
            }

            return param;
        }

        /// <summary>
        /// Every slot first gets a placeholder record with name 40103026 and score 0, so the list
        /// holds SlotCount entries even with no ranking.
        /// </summary>
        private InfoRecordView.Params OnInfoRecord(InfoRecordView view)
        {
            InfoRecordView.Params param = view.GetParam();
            param.header = LocaleControl.GetString(40103003);
            param.totalScoreHeader = LocaleControl.GetString(40103004);
            param.totalScore = 0;
            for (int i = 0; i < view.SlotCount; i++)
            {
                param.slotParams.Add(new InfoRecordView.Record
                {
                    albumPath = null,
                    name = LocaleControl.GetString(40103026),
                    score = 0
                });
            }

            // With a ranking, the total score is copied and each slot is overwritten only when its
            // music is known, its score is not -1 and the music name is not empty. Example: with
            // three slots where slot 1 has score -1, slots 0 and 2 show their music and slot 1
            // keeps the placeholder.
            Ranking m = ranking;
            if (m != null)
            {
                param.totalScore = m.Score;

                for (int i = 0; i < view.SlotCount; i++)
                {
                    short music = m.GetRecordMusic(i);
                    MusicControl.Data data = MusicControl.GetData(music);
                    if (data != null)
                    {
                        int score = m.GetRecordScore(i);
                        if (score != -1)
                        {
                            if (string.IsNullOrEmpty(data.MusicName) == false)
                            {
                                InfoRecordView.Record item = param.slotParams[i];
                                if (item != null)
                                {
                                    item.albumPath = data.AlbumImagePath;
                                    item.name = data.MusicName;
                                    item.score = score;
                                }
                            }
                        }
                    }
                }
            }
            
            return param;
        }

        /// <summary>
        /// Fills the sync tab's labels; syncIndex is the same NoteSync value that OnEventBgmSync
        /// writes.
        /// </summary>
        private InfoSyncView.Params OnInfoSync(InfoSyncView view)
        {
            InfoSyncView.Params param = view.GetParam();
            param.bgmHeader = LocaleControl.GetString(40103005);
            param.bgmDefault = LocaleControl.GetString(40103006);
            param.bgmSlower = LocaleControl.GetString(40103007);
            param.touchHeader = LocaleControl.GetString(40103008);
            param.btnTouchSyncText = LocaleControl.GetString(40104007);
            param.syncIndex = Setting.NoteSync;
            return param;
        }

        /// <summary>
        /// Fills the option tab's labels and passes the stored Quality value as graphicIndex.
        /// </summary>
        private InfoOptionView.Params OnInfoOption(InfoOptionView view)
        {
            InfoOptionView.Params param = view.GetParam();
            param.graphicHeader = LocaleControl.GetString(40103014);
            param.graphicHigh = LocaleControl.GetString(40103015);
            param.graphicLow = LocaleControl.GetString(40103016);
            param.languageHeader = LocaleControl.GetString(40103028);
            param.btnLanguageText = LocaleControl.GetString(40104013);
            param.graphicIndex = Setting.Quality;
            return param;
        }

        /// <summary>
        /// Builds the account tab by membership. Guests get two header strings and three buttons;
        /// regular members get their account code as the first header and four buttons.
        /// </summary>
        private InfoAccountView.Params OnInfoAccount(InfoAccountView view)
        {
            InfoAccountView.Params param = view.GetParam();
            if (LoginControl.IsRegularMember == false)
            {
                param.type = InfoAccountView.TYPE.Guest;
                param.headers = new List<string>() {
                    LocaleControl.GetString(40103011),
                    LocaleControl.GetString(40103012)
                };
                param.btnText = new List<string>() {
                    LocaleControl.GetString(40104001),
                    LocaleControl.GetString(40104002),
                    LocaleControl.GetString(40104003),
                };
            }
            else
            {
                param.type = InfoAccountView.TYPE.Regular;
                param.headers = new List<string>() {
                    LoginControl.AccountCode,
                    LocaleControl.GetString(40103013)
                };
                param.btnText = new List<string>() {
                    LocaleControl.GetString(40104001),
                    LocaleControl.GetString(40104004),
                    LocaleControl.GetString(40104005),
                    LocaleControl.GetString(40104006),
                };
            }

            return param;
        }
    }
}
