/*
 * Shows one month of attendance as a grid of day cells, plus a row of consecutive-attendance
 * bonuses, all filled from the caller's Params functions. OnAwake binds each cell's Receipt event
 * once. OnBuild sets the texts and calls Refresh, which maps grid cells to days and redraws the
 * bonus row. After a receipt, PlayReceive runs the check effect and waits in a coroutine before
 * calling onAutoReceive. While the popup is shown, Update looks for a day or month change once per
 * second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// 出席カレンダー. 月のマス(日曜始まりの週の並び)と連続出席ボーナス. 今日のマスを押すと onClickedItemHandler、
	/// 受け取り演出の後に onAutoReceive を呼ぶ. 開いている間に日付が変わると notice の関数に任せる.
	/// </summary>
	public class AttendancePopup : Popup
	{
		public class Params : Popup.Params
		{
			public Func<DateTime> timeFunc;
			public int monthValue;
			public string monthText;
			public string consecutiveBonusText;
			public string infoText;

			public Func<short> consecutiveCount;
			public Func<int> lastConsecutive;
			public Func<ConsecutionItemView, int, ConsecutionItemView.Params> consecutiveFunc;
			public Func<CalendarItemView, int, CalendarItemView.Params> calendarFunc;

			/// <summary>
			/// (popup, cell index, day)
			/// </summary>
			public Action<AttendancePopup, int, int> onClickedItemHandler;
			public Action<AttendancePopup> onAutoReceive;
			/// <summary>
			/// 日付・月が変わっていれば知らせて true を返す.
			/// </summary>
			public Func<AttendancePopup, bool> noticeDayChanged;
			public Func<AttendancePopup, bool> noticeMonthChanged;
		}

		[SerializeField] private Text monthText;
		[SerializeField] private Text consecutiveBonusText;
		[SerializeField] private Text infoText;
		[SerializeField] private Text consecutiveCountText;
		[SerializeField] private Image consecutiveGauge;
		[SerializeField] private List<CalendarItemView> calendarItems;
		[SerializeField] private List<ConsecutionItemView> consecutionItems;

		/// <summary>
		/// マスごとの日付(月の外は 0)
		/// </summary>
		private int[] cellDays;
		private float nextCheckTime;
		private bool isHidden;

		protected override void OnAwake()
		{
			// Sized once to the cell count. Refresh fills it and the click handlers read it, so a
			// cell whose entry is 0 ignores clicks.
			cellDays = new int[calendarItems.Count];
			for (int i = 0; i < calendarItems.Count; i++)
			{
				// Copied on each iteration because a for-loop variable is shared by all closures;
				// without the copy, every handler would see the final value of i.
				int index = i;
				CalendarItemView view = calendarItems[i];
				view.BindEvent(CalendarItemView.EVENT.Receipt, (evt, arg) =>
				{
					Params p = (Params)paramBuffer;
					if (IsOpened && 0 < cellDays[index] && null != p.onClickedItemHandler)
					{
						p.onClickedItemHandler(this, index, cellDays[index]);
					}
				});
			}
		}

		protected override void OnBuild()
		{
			base.OnBuild();

			Params p = (Params)paramBuffer;

			isHidden = false;
			consecutiveBonusText.text = p.consecutiveBonusText;
			infoText.text = p.infoText;
			Refresh(p.monthValue, p.monthText, false);
		}

		/// <summary>
		/// その月のカレンダーと連続出席を描き直す. playEffect なら受け取り済みの日のチェックを演出付きで出す.
		/// </summary>
		public void Refresh(int month, string monthText, bool playEffect)
		{
			Params p = (Params)paramBuffer;
			DateTime now = p.timeFunc();

			this.monthText.text = monthText;

			// DayOfWeek counts Sunday as 0. If the 1st is a Wednesday, the offset is 3: cells 0 to
			// 2 stay blank and cell 3 gets day 1. The year is always now's year, and month must be
			// 1 to 12 or the constructor throws.
			int offset = (int)new DateTime(now.Year, month, 1).DayOfWeek;
			int days = DateTime.DaysInMonth(now.Year, month);
			for (int i = 0; i < calendarItems.Count; i++)
			{
				CalendarItemView view = calendarItems[i];
				int day = i - offset + 1;
				// Cells before the 1st or past the month's length get day 0 and a disabled state.
				// For example, with an offset of 3 in a 30-day month, cell 33 would be day 31.
				if (day < 1 || days < day)
				{
					cellDays[i] = 0;
					CalendarItemView.Params empty = view.GetParam();
					empty.state = CalendarItemView.STATE.Disable;
					view.Refresh(empty);
					continue;
				}

				cellDays[i] = day;
				CalendarItemView.Params cell = p.calendarFunc(view, day);
				cell.day = day;
				cell.state = CalendarItemView.STATE.Enable;
				// A received day shows its check even if it is today. The today mark needs both
				// the current month and the current day.
				if (cell.isReward)
				{
					cell.mask = (playEffect ? CalendarItemView.MASK.Changed : CalendarItemView.MASK.Check);
				}
				else if (month == now.Month && day == now.Day)
				{
					cell.mask = CalendarItemView.MASK.Today;
				}
				else
				{
					cell.mask = CalendarItemView.MASK.None;
				}
				view.Refresh(cell);
			}

			RefreshConsecutive(false);
		}

		private void RefreshConsecutive(bool playEffect)
		{
			Params p = (Params)paramBuffer;
			int count = p.consecutiveCount();
			int last = p.lastConsecutive();

			consecutiveCountText.text = count.ToString();
			// For example, a count of 4 against a last of 7 fills 4/7, about 0.57. A last of 0
			// gives an empty gauge instead of a division by it.
			consecutiveGauge.fillAmount = (0 < last ? Mathf.Clamp01((float)count / last) : 0f);

			for (int i = 0; i < consecutionItems.Count; i++)
			{
				ConsecutionItemView view = consecutionItems[i];
				view.Refresh(p.consecutiveFunc(view, i), count, playEffect);
			}
		}

		/// <summary>
		/// 受け取った日のチェック演出(受け取りの間隠れていたので表示し直す). isConsecutive なら連続出席ボーナスも演出付きで
		/// 更新し、演出の後に onAutoReceive を呼ぶ.
		/// </summary>
		public void PlayReceive(int index, bool isConsecutive)
		{
			Show();
			CalendarItemView view = calendarItems[index];
			// The cell's button is turned off so the same day is not pressed again while the
			// effect plays.
			view.Button.Interactable = false;
			view.PlayCheckEffect();
			RefreshConsecutive(isConsecutive);
			StartCoroutine(WaitReceive(view));
		}

		private IEnumerator WaitReceive(CalendarItemView view)
		{
			// Waits frame by frame while the cell's animation plays. A missing Anim or Ani ends
			// the wait at once.
			while (view.Anim && view.Anim.Ani && view.Anim.Ani.isPlaying)
			{
				yield return null;
			}
			Params p = (Params)paramBuffer;
			if (IsOpened && null != p.onAutoReceive)
			{
				p.onAutoReceive(this);
			}
		}

		public override void Show()
		{
			base.Show();
			isHidden = false;
		}

		public override void Hide()
		{
			base.Hide();
			isHidden = true;
		}

		/// <summary>
		/// 表示中は 1 秒ごとに日付・月の変化を確かめる(知らせた側が隠すので、隠れている間は確かめない).
		/// </summary>
		private void Update()
		{
			// nextCheckTime limits the check to once per second of Time.time.
			if (!IsOpened || isHidden || Time.time < nextCheckTime)
			{
				return;
			}
			nextCheckTime = Time.time + 1f;

			Params p = (Params)paramBuffer;
			// A reported day change ends this check. The month callback runs only when the day
			// callback is missing or returns false.
			if (null != p.noticeDayChanged && p.noticeDayChanged(this))
			{
				return;
			}
			if (null != p.noticeMonthChanged)
			{
				p.noticeMonthChanged(this);
			}
		}
	}
}
