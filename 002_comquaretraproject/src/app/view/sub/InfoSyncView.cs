/*
 * Shows sync settings: BGM labels with a row of toggles that choose a sync index, and a touch-sync
 * button. Params come from the reused GetParam buffer and go into Refresh. Toggle changes and the
 * button click become EVENT values through DoEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using Ext.String;
using Ext.Unity3D;
using Ext.Unity3D.UI;
using System.Collections.Generic;
using System;

namespace com.quaretra.project.app.view.sub
{
	public class InfoSyncView : View
	{
		#region refresh

		private Params paramBuffer;

		[SerializeField] private Text bgmHeader;
		[SerializeField] private Text bgmDefault;
		[SerializeField] private Text bgmSlower;
	

		[SerializeField] private List<Toggle> toggles;

		[SerializeField] private Text touchHeader;
		[SerializeField] private ButtonCache btnTouchSync;

		public class Params : IDisposable
		{
			public string bgmHeader;
			public string bgmDefault;
			public string bgmSlower;

			public int syncIndex;

			public string touchHeader;

			public string btnTouchSyncText;

			#region IDisposable implementation

			public void Dispose()
			{
				bgmHeader = null;
				bgmDefault = null;
				bgmSlower = null;
				syncIndex = 0;
				touchHeader = null;
				btnTouchSyncText = null;
			}

			#endregion
		}


		/// <summary>
		/// Same shared-buffer scheme as the other info views: each call clears one instance and
		/// returns it.
		/// </summary>
		public Params GetParam()
		{
			if (paramBuffer == null)
			{
				paramBuffer = new Params();
			}
			else
			{
				paramBuffer.Dispose();
			}

			return paramBuffer;
		}

		#endregion

		#region acess

		[SerializeField] private float height = 180;
		public float Height { get { return height; } }

		#endregion

		#region event

		public enum EVENT
		{
			Select,
			TouchSync,
		}

		#endregion

		public void Refresh(Params p)
		{
			if (p == null) return;

			

			bgmHeader.text = p.bgmHeader;
			bgmDefault.text = p.bgmDefault;
			bgmSlower.text = p.bgmSlower;

			touchHeader.text = p.touchHeader;
			btnTouchSync.Text = p.btnTouchSyncText;

			// select
			Toggle toggle = toggles[p.syncIndex];
			// syncIndex picks the toggle by position, so it must lie in 0..toggles.Count-1.
			// Dispose also resets it to 0.
			if (toggle != null)
			{
				toggle.isOn = true;
			}

			// Set only after the chosen toggle is switched on. If the toggles call OnValueChanged
			// synchronously, the switch made by the first Refresh is not reported as Select.
			isInit = true;
		}

		public void SetPositionY(float y)
		{
			transform.SetLocalPositionY(y);
		}

		#region event button listener

		private bool isInit = false;

		/// <summary>
		/// Raises Select with the toggle's GameObject only when the toggle turns on and Refresh has
		/// already run once. Turning a toggle off never raises an event.
		/// </summary>
		public void OnValueChanged(Toggle go)
		{
			if ((go.isOn) && (isInit))
			{
				DoEvent<EVENT>(EVENT.Select, go.gameObject);
			}
		}

		public void OnTouchSync()
		{
			DoEvent<EVENT>(EVENT.TouchSync);
		}

		#endregion
	}
}
