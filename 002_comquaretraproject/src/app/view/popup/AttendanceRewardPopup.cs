/*
 * Shows a reward bundle: the first itemCount item cells, filled from calendarFunc by index, and
 * the first plusCount plus signs. The rest of both lists are hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Ext.Unity3D.UI;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// 出席報酬の中身. まとめ報酬の品物を並べ、間に「+」を置く.
	/// </summary>
	public class AttendanceRewardPopup : Popup
	{
		public class Params : Popup.Params
		{
			public int itemCount;
			public int plusCount;
			public Func<CalendarItemView, int, CalendarItemView.Params> calendarFunc;
		}

		[SerializeField] private List<CalendarItemView> items;
		[SerializeField] private List<UICache> pluses;

		protected override void OnBuild()
		{
			base.OnBuild();

			Params p = (Params)paramBuffer;

			for (int i = 0; i < items.Count; i++)
			{
				CalendarItemView view = items[i];
				bool visible = (i < p.itemCount);
				view.gameObject.SetActive(visible);
				if (visible && null != p.calendarFunc)
				{
					// 番号付きの更新は押せない(見るだけ)
					view.Refresh(p.calendarFunc(view, i), i);
				}
			}
			for (int i = 0; i < pluses.Count; i++)
			{
				// Plus signs are counted on their own, not from itemCount. For example, itemCount
				// 3 with plusCount 2 shows three items and two signs.
				pluses[i].gameObject.SetActive(i < p.plusCount);
			}
		}
	}
}
