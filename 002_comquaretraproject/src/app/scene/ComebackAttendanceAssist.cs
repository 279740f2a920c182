/*
 * Runs the comeback attendance flow. Start asks
 * AttendanceSystemControl.ComebackAttendanceGetAndTake for the current state and, when a comeback
 * item comes back, opens a popup that lists one reward per day with today's entry marked. Pressing
 * an item hands the item's provide list to ProvideControl to show the rewards. After that popup
 * closes, the flow fetches again if the stored open time falls on an earlier day of the month, and
 * otherwise finishes. Complete clears client.isComebackAttendance and the shared ComebackItem
 * before calling the caller's callback once.
 */
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using System;
using System.Collections.Generic;

namespace com.quaretra.project.app.scene
{
	using client = com.quaretra.project.client.Client;
	using AssetControl = com.quaretra.project.app.control.AssetControl;
	using LocaleControl = com.quaretra.project.app.control.LocaleControl;
	using TimeControl = com.quaretra.project.app.control.TimeControl;
	using UserControl = com.quaretra.project.app.control.contents.UserControl;
	using AttendanceSystemControl = com.quaretra.project.app.control.contents.AttendanceSystemControl;
	using Ext.String;
	using ProvideControl = com.quaretra.project.app.control.contents.ProvideControl;
	using PackageItem = com.quaretra.project.app.control.contents.model.PackageItem;
	using ComebackItemView = com.quaretra.project.app.view.sub.ComebackItemView;

	public class ComebackAttendanceAssist
	{
		public delegate void CompleteCallback();

		private ComebackAttendanceAssist.CompleteCallback completeCallback;
			

		private static ComebackAttendanceAssist Instance = null;

		public static void Open(ComebackAttendanceAssist.CompleteCallback callback = null)
		{
			if (ComebackAttendanceAssist.Instance == null)
			{
				ComebackAttendanceAssist.Instance = new ComebackAttendanceAssist();
			}
			// The callback is stored before Start because Start can reach Complete without showing
			// anything.
			ComebackAttendanceAssist.Instance.completeCallback = callback;
			ComebackAttendanceAssist.Instance.Start();
		}

		public static void Close()
		{
			ComebackAttendanceAssist.Instance = null;
		}

		private void Start()
		{
			LoadingIndicator.Active();
			AttendanceSystemControl.ComebackAttendanceGetAndTake(delegate (API_RESULT result)
			{
				LoadingIndicator.Complete();
				switch (result)
				{
				case API_RESULT.Ok:
				{
					if (AttendanceSystemControl.ComebackItem == null)
					{
						this.Complete();
					}
					else
					{
						// This stored time is what OnClickComeBackItem compares against the
						// current day to decide whether to fetch again.
						AttendanceSystemControl.ComebackLastOpenTime = TimeControl.CurrentTime;
						this.OpenComebackAttendancePopup();
					}
					break;
				}
				// Unavailable, ComebackRewardOver and every other non-Ok result end the flow
				// through Complete with nothing shown.
				case API_RESULT.Unavailable:
				case API_RESULT.ComebackRewardOver:
				default:
					this.Complete();
					break;
				}
			});
		}

		private void OpenComebackAttendancePopup()
		{
			// The day number is the second '-'-separated part of the first provide entry's tag;
			// e.g. a tag "a-3" splits into "a" and "3", giving firstAttendance 3. The number of
			// reward flags is the number of days shown.
			string[] tags = AttendanceSystemControl.ComebackItem.ProvideList[0].Tag.Split(new char[]
			{
				'-'
			});
			int firstAttendance = int.Parse(tags[1]);
			int attendanceDay = AttendanceSystemControl.ComebackItem.RewardList.Count;

			ComebackAttendancePopup.Params param = new ComebackAttendancePopup.Params();
			param.icon = LocaleControl.GetString(36011001);
			param.title = LocaleControl.GetString(36012001);
			param.message = string.Format(LocaleControl.GetString(36013001), firstAttendance, attendanceDay);
			param.btnOkText = LocaleControl.GetString(36024001, "OK");
			param.backBtnLock = true;
			param.onClickedItemHandler = new Action<object>(this.OnClickComeBackItem);
			// Builds the view params for the item at a zero-based index and returns null when no
			// package item exists there.
			param.itemListener = delegate (ComebackItemView view,int index)
			{
				ComebackItemView.Params param2 = view.GetParam();
				PackageItem packageItem = AttendanceSystemControl.ComebackItem.GetPackageItem(index);
				if (packageItem == null)
				{
					return null;
				}
				param2.day = string.Format(LocaleControl.GetString(36013101), index + 1);
				param2.name = string.Format(LocaleControl.GetString(packageItem.LocaleName), packageItem.Quantity.Value.ToCommaSeparatedStringI(3));
				// A missing icon type or quantity is passed on as short.MinValue.
				param2.iconType = ((packageItem.IconType == null) ? short.MinValue : packageItem.IconType.Value);
				param2.iconPath = packageItem.IconPath;
				param2.iconQuantity = ((packageItem.Quantity == null) ? short.MinValue : packageItem.Quantity.Value);
				bool flag = AttendanceSystemControl.ComebackItem.RewardList[index];
				// Days are one-based in the tag and zero-based in the list, so with
				// firstAttendance 3 the item at index 2 gets Today. Today takes precedence over
				// Check, and only other claimed days get Check.
				if (firstAttendance == index + 1)
				{
					param2.mask = ComebackItemView.MASK.Today;
				}
				else if (flag)
				{
					param2.mask = ComebackItemView.MASK.Check;
				}
				else
				{
					param2.mask = ComebackItemView.MASK.None;
				}
				return param2;
			};
			Popup.Open("Custom/Popup_Comeback_Attendance", param, null, null);
		}

		/// <summary>
		/// Does nothing when there is no comeback item or its provide list is null or empty.
		/// Otherwise it clears anything already queued in ProvideControl before adding this list.
		/// </summary>
		private void OnClickComeBackItem(object obj)
		{
			if (AttendanceSystemControl.ComebackItem == null)
			{
				return;
			}
			List<ProvideControl.Data> provideList = AttendanceSystemControl.ComebackItem.ProvideList;
			if (provideList == null || provideList.Count <= 0)
			{
				return;
			}
			SoundFx.Play(AssetControl.SOUND_SELECT);
			ProvideControl.Clear();
			ProvideControl.AddRewards(provideList, string.Empty);
			string message = LocaleControl.GetString(36011001);
			string title = LocaleControl.GetString(36012001);
			string btnOkText = LocaleControl.GetString(36024001, "OK");
			ProvideControl.AddParams(new ProvideControl.Param(ProvideControl.TYPE.All, message, title, btnOkText, null));
			ProvideControl.Open(delegate
			{
				// Only the day of the month is compared; e.g. opened on day 5 and closed on day 6
				// clears the item and runs Start again, while closing on day 5 finishes the flow.
				if (AttendanceSystemControl.ComebackLastOpenTime.Day < TimeControl.CurrentDayOfMonth)
				{
					AttendanceSystemControl.ComebackItem = null;
					this.Start();
				}
				else
				{
					this.Complete();
				}
			}, string.Empty);
		}

		/// <summary>
		/// Clears the shared flag and item whether the flow ended normally or early, then calls and
		/// drops the callback so it fires at most once per Open.
		/// </summary>
		private void Complete()
		{
			client.isComebackAttendance = false;
			AttendanceSystemControl.ComebackItem = null;
			ComebackAttendanceAssist.CompleteCallback completeCallback = this.completeCallback;
			if (completeCallback != null)
			{
				completeCallback();
			}
			this.completeCallback = null;
		}
	}
}
