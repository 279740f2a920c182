using System;
using System.Collections.Generic;
using UnityEngine;
using Ext.Unity3D;

namespace com.quaretra.project.app.view
{
	/// <summary>
	/// uGUI 화면의 바탕. 이벤트는 그 값(int)마다 하나의 처리기를 가지므로, 열거값으로 묶고 int 로 부르거나 그 반대여도 같은 이벤트다.
	/// 화면 자신의 EVENT 는 0 부터, SYSTEM_EVENT 는 1001 부터이므로 서로 겹치지 않는다.
	/// 보이기(Show/Hide)는 트랜스폼을 숨기고, 켜기(Active/Inactive)는 게임 오브젝트를 끈다.
	/// </summary>
	public class View : MonoBehaviour
	{
		#region Event

		private Dictionary<int, Action<int, object>> events;

		/// <summary>
		/// 같은 이벤트에 다시 묶으면 앞의 처리기를 바꾼다.
		/// </summary>
		public void BindEvent<T>(T evt, Action<int, object> action)
		{
			if (null == events)
			{
				events = new Dictionary<int, Action<int, object>>();
			}
			events[Convert.ToInt32(evt)] = action;
		}

		public void RemoveEvent<T>(T evt)
		{
			if (null != events)
			{
				events.Remove(Convert.ToInt32(evt));
			}
		}

		public Action<int, object> FindEvent<T>(T evt)
		{
			Action<int, object> action;
			if (null != events && events.TryGetValue(Convert.ToInt32(evt), out action))
			{
				return action;
			}
			return null;
		}

		public void DoEvent<T>(T evt, object arg = null)
		{
			Action<int, object> action = FindEvent<T>(evt);
			if (null != action)
			{
				action(Convert.ToInt32(evt), arg);
			}
		}

		#endregion

		#region View Hierarchy

		private Dictionary<string, LinkedList<View>> viewMap;

		public void AddView(string tag, View view)
		{
			if (view)
			{
				if (null == viewMap)
				{
					viewMap = new Dictionary<string, LinkedList<View>>();
				}
				LinkedList<View> list;
				if (!viewMap.TryGetValue(tag, out list))
				{
					list = new LinkedList<View>();
					viewMap.Add(tag, list);
				}
				list.AddLast(view);
			}
		}

		/// <summary>
		/// 덧붙인 화면(그 아래의 화면까지) 가운데 읽어 들이는 것(IWaitable)이 모두 다 읽었는가. 없어진 화면은 세지 않는다.
		/// </summary>
		public bool IsDoneHierarchy
		{
			get
			{
				if (null != viewMap)
				{
					foreach (LinkedList<View> list in viewMap.Values)
					{
						foreach (View view in list)
						{
							if (!view)
							{
								continue;
							}
							IWaitable waitable = view as IWaitable;
							if ((null != waitable && !waitable.IsDone) || !view.IsDoneHierarchy)
							{
								return false;
							}
						}
					}
				}
				return true;
			}
		}

		#endregion

		#region Show / Active

		public bool IsShown
		{
			get { return !transform.IsHideTransform(); }
		}

		public virtual void Show()
		{
			transform.ShowTransform();
		}

		public virtual void Hide()
		{
			transform.HideTransform();
		}

		public void Active()
		{
			gameObject.SetActive(true);
		}

		public void Inactive()
		{
			gameObject.SetActive(false);
		}

		#endregion
	}
}
