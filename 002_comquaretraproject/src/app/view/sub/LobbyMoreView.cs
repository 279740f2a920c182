/*
 * Toggles a "more" menu. OnMore flips the panel and raises More. The other buttons close the
 * panel, then raise their event.
 */
using UnityEngine;
using UnityEngine.UI;

using Ext.Unity3D;

namespace com.quaretra.project.app.view.sub
{
	public class LobbyMoreView : View
	{
		public enum EVENT
		{
			More = 0,
			Help = 1,
			Attendance = 2,
			UpdateNotice = 3,
		}

		[SerializeField]
		private Image moreIcon;

		[SerializeField]
		private GameObject opened;

		private bool isOpened;

		private void Awake()
		{
			// The menu starts closed.
			Refresh(false);
		}

		private void Refresh(bool isOpened)
		{
			this.isOpened = isOpened;
			opened.gameObject.SetActive(this.isOpened);
		}

		public void OnMore(GameObject go)
		{
			// The panel is toggled before listeners are told, so they see the new state.
			Refresh(!isOpened);
			this.DoEvent<EVENT>(EVENT.More, go);
		}

		public void OnHelp(GameObject go)
		{
			Refresh(false);
			this.DoEvent<EVENT>(EVENT.Help, go);
		}

		public void OnAttendance(GameObject go)
		{
			Refresh(false);
			this.DoEvent<EVENT>(EVENT.Attendance, go);
		}

		public void OnUpdateNotice(GameObject go)
		{
			Refresh(false);
			this.DoEvent<EVENT>(EVENT.UpdateNotice, go);
		}
	}
}
