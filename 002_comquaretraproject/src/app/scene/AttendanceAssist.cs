/*
 * Runs the daily attendance flow. A static entry point decides whether to fetch attendance data
 * from the server, then either shows the attendance calendar popup or calls the caller's
 * completion callback right away. Clicks in the popup come back here: each click first checks
 * whether the day or month has rolled over since AttendanceSystemControl.LastOpenTime, then claims
 * the reward with CheckAttendance, shows the granted items through ProvideControl, fetches again
 * and has the popup play its receive animation. OnAutoReceive, the popup's onAutoReceive handler,
 * hands out a stored consecutive-attendance bonus and turns the OK button back on after a claim
 * turned it off. The state shared across these asynchronous steps is the instance's completion
 * callback plus LastOpenTime and Map in AttendanceSystemControl. A failed server call ends in an
 * error popup that resets the system instead of completing.
 */
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.view.sub;
using com.quaretra.project.client.model.type;
using System;
using System.Collections.Generic;
using AttendanceItem = com.quaretra.project.app.control.contents.AttendanceSystemControl.AttendanceItem;

namespace com.quaretra.project.app.scene
{
    /// <summary>
    /// One lazily created instance holds the only per-run state, the completion callback. A second
    /// Open before the first run finishes replaces the pending callback.
    /// </summary>
    public class AttendanceAssist
    {
        public delegate void CompleteCallback();

        #region Field
        /// <summary>
        /// Each Start sets this field and Complete clears it after calling it, so one run's
        /// callback fires at most once.
        /// </summary>
        private CompleteCallback completeCallback = null;
        #endregion  // Field

        #region Property
        /// <summary>
        /// Every Open reuses this instance until Close clears it. Lambdas already handed to popups
        /// or requests still capture the instance they were created on.
        /// </summary>
        private static AttendanceAssist Instance = null;
        #endregion  // Property

        #region Interface
        /// <summary>
        /// forceUpdate matters only when no fetch is needed. Then true shows the popup anyway and
        /// false completes at once.
        /// </summary>
        public static void Open(bool forceUpdate, CompleteCallback callback = null)
        {
            if (Instance == null) {
                Instance = new AttendanceAssist();
            }

            Instance.Start(forceUpdate, callback);
        }

        public static void Close()
        {
            Instance = null;
        }
        #endregion  // Interface

        #region Logic
        /// <summary>
        /// Because the callback is cleared after it runs, a later Complete in the same run does
        /// nothing.
        /// </summary>
        private void Complete()
        {
            if (completeCallback != null) {
                completeCallback();
            }

            completeCallback = null;
        }

        /// <summary>
        /// Example: LastOpenTime is March 5. Now March 6 sets dayChanged and fetches. Now April 6
        /// sets monthChanged and fetches. Now March 5 with Map loaded skips the fetch, and
        /// forceOpened then decides between showing the popup and completing.
        /// </summary>
        private void Start(bool forceOpened, CompleteCallback callback)
        {
            this.completeCallback = callback;

            DateTime currentTime = TimeControl.CurrentTime;

            bool monthChanged = (currentTime.Month != AttendanceSystemControl.LastOpenTime.Month);
            // dayChanged needs the same month, so both flags are never true together. Only month
            // and day are compared, so the same month and day in another year counts as unchanged.
            bool dayChanged = (currentTime.Month == AttendanceSystemControl.LastOpenTime.Month && currentTime.Day != AttendanceSystemControl.LastOpenTime.Day);

            // The open time is recorded before the fetch. Until a fetch succeeds, Map is null and
            // every call fetches again.
            AttendanceSystemControl.LastOpenTime = currentTime;

            if (monthChanged == true || dayChanged == true || AttendanceSystemControl.Map == null) {
                LoadingIndicator.Active();
                AttendanceSystemControl.GetAttendanceInfo(result =>
                {
                    LoadingIndicator.Complete();

                    // After a successful fetch the popup opens only while today's reward is
                    // unclaimed. Otherwise the run completes, and forceOpened is ignored on this
                    // path.
                    switch (result) {
                        case API_RESULT.Ok:
                            if (AttendanceSystemControl.IsTakeReward == false) {
                                OpenAttendancePopup();
                            }
                            else {
                                Complete();
                            }
                            break;
                        // Any other result opens the error popup, which resets the system when
                        // closed. The completion callback is not called on this path.
                        default:
                            OpenExceptionPopup();
                            break;
                    }
                });
            }
            else {
                if (forceOpened == true) {
                    OpenAttendancePopup();
                }
                else {
                    Complete();
                }
            }
        }

        /// <summary>
        /// Collects every icon path the popup will draw and preloads those textures, so the popup
        /// opens with its icons ready. The loading indicator covers the whole preload.
        /// </summary>
        private void OpenAttendancePopup()
        {
            DateTime now = TimeControl.CurrentTime;

            List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> preloadPaths = new List<Ext.Unity3D.Cdn.WWWFile.DownloadPath>();

            for (int i = 0; i < AttendanceConsecutiveControl.DisplayList.Count; ++i) {
                AttendanceConsecutiveControl.Data displayData = AttendanceConsecutiveControl.DisplayList[i];

                if (displayData != null) {
                    preloadPaths.Add(displayData.Item.IconPath);
                }
            }

            // Null entries are skipped. Each remaining day adds its header icon path, and the list
            // is not deduplicated.
            foreach (AttendanceItem item in AttendanceSystemControl.Map.Values) {
                if (item != null) {
                    preloadPaths.Add(item.Data.HeaderIconPath);
                }
            }

            LoadingIndicator.Active();
            AssetControl.PreloadTexture(preloadPaths, () =>
            {
                LoadingIndicator.Complete();

                AttendancePopup.Params param = new AttendancePopup.Params();

                param.icon = LocaleControl.GetString(31011001);
                param.title = LocaleControl.GetString(31012001);

                param.btnOkText = LocaleControl.GetString(31014001);

                param.onClickedItemHandler = OnClickedItem;

                param.onAutoReceive = OnAutoReceive;

                param.noticeDayChanged = NoticeDayChanged;
                param.noticeMonthChanged = NoticeMonthChanged;

                // These values are passed as functions, so the popup reads the current time and
                // counts each time it asks, including after a refresh.
                param.timeFunc = () =>
                {
                    return TimeControl.CurrentTime;
                };

                param.consecutiveCount = () =>
                {
                    return AttendanceSystemControl.ConsecutiveCount;
                };

                param.lastConsecutive = () =>
                {
                    return AttendanceConsecutiveControl.LastConsecutive;
                };

                param.consecutiveBonusText = LocaleControl.GetString(31012002);
                param.infoText = LocaleControl.GetString(31013002);

                param.monthValue = now.Month;
                param.monthText = AttendanceSystemControl.GetMonthText(now.Month);

                // Fills one consecutive-bonus cell from DisplayList at the given index. A missing
                // IconType or Quantity becomes short.MinValue. A null entry leaves the params as
                // GetParam returned them.
                param.consecutiveFunc = (view, index) =>
                {
                    ConsecutionItemView.Params viewParam = view.GetParam();

                    AttendanceConsecutiveControl.Data data = AttendanceConsecutiveControl.DisplayList[index];

                    if (data != null) {
                        viewParam.day = data.Consecutive;

                        if (data.Item != null) {
                            viewParam.iconType = data.Item.IconType.HasValue ? data.Item.IconType.Value : short.MinValue;
                            viewParam.iconDownloadPath = data.Item.IconPath;
                            viewParam.iconQuantity = data.Item.Quantity.HasValue ? data.Item.Quantity.Value : short.MinValue;
                        }
                    }

                    return viewParam;
                };

                // Each day with data is drawn Disable at 0.6 scale with its header icon. Days that
                // Find cannot resolve keep the view's existing params.
                param.calendarFunc = (view, day) =>
                {
                    CalendarItemView.Params viewParam = view.GetParam();

                    AttendanceItem attendanceItem = AttendanceSystemControl.Find(day);

                    if (attendanceItem != null) {
                        viewParam.isReward = attendanceItem.IsTakeReward;

                        if (attendanceItem.Data != null) {
                            viewParam.state = CalendarItemView.STATE.Disable;
                            viewParam.mask = CalendarItemView.MASK.None;
                            viewParam.scale = new UnityEngine.Vector3(0.6f, 0.6f, 1f);

                            viewParam.iconType = (short)attendanceItem.Data.HeaderIconType;
                            viewParam.iconDownloadPath = attendanceItem.Data.HeaderIconPath;
                            viewParam.iconQuantity = attendanceItem.Data.HeaderQuantity;
                        }
                    }

                    return viewParam;
                };

                // Closing the calendar popup with any button ends the run.
                Popup.Open("Custom/Popup_Attendance", param, (pop, btn) =>
                {
                    Complete();
                });
            });
        }

        /// <summary>
        /// Returns true when it takes over the flow. The caller must then stop, because the popup
        /// stays hidden until the notice is closed and NoticeMonthChangedStep2 succeeds.
        /// </summary>
        private bool NoticeMonthChanged(AttendancePopup popup)
        {
            DateTime currentTime = TimeControl.CurrentTime;

            if (currentTime.Month != AttendanceSystemControl.LastOpenTime.Month) {
                popup.Hide();

                Popup.Params param = new Popup.Params();

                param.icon = LocaleControl.GetString(31011001);

                param.title = LocaleControl.GetString(31012001);
                param.message = LocaleControl.GetString(31033001);

                param.btnOkText = LocaleControl.GetString(31034001);

                Popup.Open("System/Popup_Notice_1Btn", param, (pop, btn) =>
                {
                    NoticeMonthChangedStep2(popup);
                });
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fetches the new month's data again and rebuilds the derived attendance and consecutive
        /// lists. It then moves LastOpenTime to now, so later month and day checks pass, and
        /// redraws the popup for the current month.
        /// </summary>
        private void NoticeMonthChangedStep2(AttendancePopup popup)
        {
            LoadingIndicator.Active();
            AttendanceSystemControl.GetAttendanceInfo(result =>
            {
                LoadingIndicator.Complete();

                switch (result) {
                    case API_RESULT.Ok:
                        AttendanceControl.Update();
                        AttendanceConsecutiveControl.UpdateDisplayList();

                        DateTime currentTime = TimeControl.CurrentTime;

                        AttendanceSystemControl.LastOpenTime = currentTime;

                        int month = currentTime.Month;
                        string monthText = AttendanceSystemControl.GetMonthText(currentTime.Month);

                        // The popup is shown again only on success. A failure leaves it hidden
                        // behind the error popup.
                        popup.Refresh(month, monthText, false);
                        popup.Show();
                        break;
                    default:
                        OpenExceptionPopup();
                        break;
                }
            });
        }

        /// <summary>
        /// Fires only within the same month, so it never overlaps NoticeMonthChanged. Unlike the
        /// month case, it does not fetch again. It only moves LastOpenTime and redraws.
        /// </summary>
        private bool NoticeDayChanged(AttendancePopup popup)
        {
            DateTime currentTime = TimeControl.CurrentTime;

            if (currentTime.Month == AttendanceSystemControl.LastOpenTime.Month) {
                if (currentTime.Day != AttendanceSystemControl.LastOpenTime.Day) {
                    popup.Hide();

                    Popup.Params param = new Popup.Params();

                    param.icon = LocaleControl.GetString(31011001);

                    param.title = LocaleControl.GetString(31012001);
                    param.message = LocaleControl.GetString(31033002);

                    param.btnOkText = LocaleControl.GetString(31034001);

                    Popup.Open("System/Popup_Notice_1Btn", param, (pop, btn) =>
                    {
                        // Moving LastOpenTime here keeps the next click from showing this notice
                        // again.
                        AttendanceSystemControl.LastOpenTime = TimeControl.CurrentTime;

                        // The month comes from currentTime, captured when the check ran, not from
                        // the time the notice closed.
                        int month = currentTime.Month;
                        string monthText = AttendanceSystemControl.GetMonthText(currentTime.Month);

                        popup.Refresh(month, monthText, false);
                        popup.Show();
                    });
                    return true;
                }
            }

            return false;
        }

        private void OnClickedItem(AttendancePopup popup, int index, int day)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);

            // The day check runs first, and || skips the month check once it returns true. Either
            // notice takes over the flow.
            if (NoticeDayChanged(popup) == true || NoticeMonthChanged(popup) == true) {
                return;
            }

            AttendanceItem attendanceItem = AttendanceSystemControl.Find(day);

            if (attendanceItem != null && attendanceItem.Data != null) {
                IconType type = attendanceItem.Data.HeaderIconType;

                DateTime currentTime = TimeControl.CurrentTime;

                // 일치
                if (currentTime.Day == attendanceItem.Data.Days) {
                    if (type == IconType.BIRTH_DAY || type == IconType.GIFT_BOX) {
                        popup.Hide();
                        OpenAttendanceRewardPopup(attendanceItem, () =>
                        {
                            TakeReward(popup, index);
                        });
                    }
                    else {
                        popup.Hide();
                        TakeReward(popup, index);
                    }
                }
                // 불일치
                else {
                    if (type == IconType.BIRTH_DAY || type == IconType.GIFT_BOX) {
                        popup.Hide();
                        OpenAttendanceRewardPopup(attendanceItem, () =>
                        {
                            popup.Show();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Claims today's attendance under this tag. On success the returned list is registered
        /// under two tags. TakeRewardStep2 and OnAutoReceive later look up the consecutive tag.
        /// </summary>
        private void TakeReward(AttendancePopup popup, int index)
        {
            string tag = "attendanceReward";

            LoadingIndicator.Active();
            AttendanceSystemControl.CheckAttendance((result, list) =>
            {
                LoadingIndicator.Complete();

                switch (result) {
                    case API_RESULT.Ok:
                        // The OK button stays off until OnAutoReceive turns it back on.
                        popup.BtnOkEnable = false;

                        // Clearing first stops provides left from an earlier flow from being shown
                        // or found by FindProvide.
                        ProvideControl.Clear();
                        ProvideControl.AddRewards(list, tag);
                        ProvideControl.AddRewards(list, "attendanceConsecutiveReward");

                        string title = LocaleControl.GetString(31011001);
                        string message = LocaleControl.GetString(31012001);
                        string btn = LocaleControl.GetString(31014001);

                        ProvideControl.AddParams(new ProvideControl.Param(ProvideControl.TYPE.All, title, message, btn, null));

                        ProvideControl.Open(() =>
                        {
                            OpenAttendanceReceivePopup(() =>
                            {
                                TakeRewardStep2(popup, index);
                            });
                        }, tag);
                        break;
                    // On AlreadyTakeReward a notice is shown and the popup returns without
                    // fetching again.
                    case API_RESULT.AlreadyTakeReward:
                        OpenAlreadyTakeRewardPopup(() =>
                        {
                            popup.Show();
                        });
                        break;
                    default:
                        OpenExceptionPopup();
                        break;
                }
            }, tag);
        }

        /// <summary>
        /// Runs after the reward and receive popups close. It fetches attendance data again, then
        /// tells the popup whether a consecutive bonus is waiting, so the receive animation can
        /// lead on to OnAutoReceive.
        /// </summary>
        private void TakeRewardStep2(AttendancePopup popup, int index)
        {
            LoadingIndicator.Active();
            AttendanceSystemControl.GetAttendanceInfo(result =>
            {
                LoadingIndicator.Complete();

                switch (result) {
                    case API_RESULT.Ok:
                        ProvideControl.Provide consecutiveProvide = ProvideControl.FindProvide("attendanceConsecutiveReward");

                        popup.PlayReceive(index, (consecutiveProvide != null));
                        break;
                    default:
                        OpenExceptionPopup();
                        break;
                }
            });
        }

        /// <summary>
        /// Looks for a consecutive-bonus provide stored by TakeReward. Without one, it only turns
        /// the OK button back on. With one, it registers the bonus and shows it before bringing the
        /// popup back.
        /// </summary>
        private void OnAutoReceive(AttendancePopup popup)
        {
            string tag = "attendanceConsecutiveReward";

            ProvideControl.Provide provide = ProvideControl.FindProvide(tag);
            if (provide != null) {
                popup.Hide();

                LoadingIndicator.Active();
                CardBookControl.RegistWithProvide(provide.Data, result =>
                {
                    LoadingIndicator.Complete();

                    // Invalid is handled like Ok, so the bonus is still shown and the flow
                    // continues.
                    switch (result) {
                        case API_RESULT.Ok:
                        case API_RESULT.Invalid:
                            string title = LocaleControl.GetString(31011001);
                            string message = LocaleControl.GetString(31012001);
                            string btn = LocaleControl.GetString(31014001);

                            ProvideControl.AddParams(new ProvideControl.Param(ProvideControl.TYPE.All, title, message, btn, null));

                            ProvideControl.Open(() =>
                            {
                                OpenAttendanceReceivePopup(() =>
                                {
                                    popup.BtnOkEnable = true;
                                    popup.Show();
                                });
                            }, tag);
                            break;
                        default:
                            OpenExceptionPopup();
                            break;
                    }
                }, string.Empty, false);
            }
            else {
                popup.BtnOkEnable = true;
            }
        }

        /// <summary>
        /// Shows a preview of every item in the day's reward. Example: three items give itemCount 3
        /// and plusCount 2. Each item must have IconType and Quantity set, because .Value throws on
        /// an empty nullable.
        /// </summary>
        private void OpenAttendanceRewardPopup(AttendanceItem item, System.Action callback)
        {
            AttendanceRewardPopup.Params param = new AttendanceRewardPopup.Params();

            param.icon = LocaleControl.GetString(31011001);

            param.title = LocaleControl.GetString(31012001);
            param.btnOkText = LocaleControl.GetString(31014001);

            param.message = LocaleControl.GetString(31023003);

            param.itemCount = item.Data.Item.Count;
            param.plusCount = item.Data.Item.Count - 1;

            param.calendarFunc = (view, index) =>
            {
                CalendarItemView.Params viewParam = view.GetParam();

                if (item != null) {
                    viewParam.isReward = item.IsTakeReward;

                    if (item.Data != null) {
                        viewParam.state = CalendarItemView.STATE.Reward;
                        viewParam.mask = CalendarItemView.MASK.None;
                        viewParam.scale = UnityEngine.Vector3.one;

                        viewParam.iconType = item.Data.Item[index].IconType.Value;
                        viewParam.iconDownloadPath = item.Data.Item[index].IconPath;
                        viewParam.iconQuantity = item.Data.Item[index].Quantity.Value;
                    }
                }

                return viewParam;
            };

            // The callback runs when the preview closes with any button.
            Popup.Open("Custom/Popup_Attendance_Reward", param, (pop, btn) =>
            {
                if (callback != null) {
                    callback();
                }
            });
        }

        /// <summary>
        /// Shows the "received" notice, then runs the callback when it is closed.
        /// </summary>
        private void OpenAttendanceReceivePopup(System.Action callback)
        {
            Popup.Params param = new Popup.Params();

            param.icon = LocaleControl.GetString(31011001);

            param.title = LocaleControl.GetString(31012001);
            param.btnOkText = LocaleControl.GetString(31014001);

            param.message = LocaleControl.GetString(31023001);

            Popup.Open("System/Popup_Notice_1Btn", param, (pop, btn) =>
            {
                if (callback != null) {
                    callback();
                }
            });
        }

        /// <summary>
        /// Tells the user the reward was already claimed, then runs the callback when the notice is
        /// closed.
        /// </summary>
        private void OpenAlreadyTakeRewardPopup(System.Action callback)
        {
            Popup.Params param = new Popup.Params();

            param.icon = LocaleControl.GetString(31011001);

            param.title = LocaleControl.GetString(31012001);
            param.message = LocaleControl.GetString(31033012);

            param.btnOkText = LocaleControl.GetString(31034002);

            Popup.Open("System/Popup_Notice_1Btn", param, (pop, btn) =>
            {
                if (callback != null) {
                    callback();
                }
            });
        }

        /// <summary>
        /// The error popup is shared by every failed request. Closing it calls SystemControl.Reset,
        /// and completeCallback is never called on this path.
        /// </summary>
        private void OpenExceptionPopup()
        {
            Popup.Params param = new Popup.Params();

            param.icon = LocaleControl.GetString(31051001);

            param.title = LocaleControl.GetString(31052001);
            param.message = LocaleControl.GetString(31053001);

            param.btnOkText = LocaleControl.GetString(31054001);

            Popup.Open("System/Popup_Notice_1Btn", param, (pop, btn) =>
            {
                SystemControl.Reset();
            });
        }
        #endregion  // Logic
    }
}
