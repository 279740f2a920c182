using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{
	/// <summary>
	/// Info popup panel for the account: two headers and the account buttons, which differ for a
	/// guest and a regular member, and the leave button.
	/// </summary>
	public class InfoAccountView : View
	{
		#region refresh

		private Params paramBuffer;

		[SerializeField] private List<Text> headers;
		[SerializeField] private List<ButtonCache> buttons;
		[SerializeField] private ButtonCache btnLeave;

		public enum TYPE
		{
			Guest,
			Regular,
		}

		public class Params : IDisposable
		{
			public TYPE type;
			public List<string> headers;
			/// <summary>
			/// Guest: support, login, sign-up. Regular: support, change email, change password,
			/// another login.
			/// </summary>
			public List<string> btnText;

			#region IDisposable implementation

			public void Dispose()
			{
				type = TYPE.Guest;
				headers = null;
				btnText = null;
			}

			#endregion
		}

		/// <summary>
		/// Returns one shared buffer, cleared on each call.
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

		[SerializeField] private float height = 300;
		public float Height { get { return height; } }

		#endregion

		#region event

		public enum EVENT
		{
			Support,
			Login,
			Signup,
			ChangeEmail,
			ChangePassword,
			AnotherLogin,
			Leave,
		}

		private static readonly EVENT[] guestEvents = { EVENT.Support, EVENT.Login, EVENT.Signup };
		private static readonly EVENT[] regularEvents = { EVENT.Support, EVENT.ChangeEmail, EVENT.ChangePassword, EVENT.AnotherLogin };

		private TYPE type;

		private void Awake()
		{
			for (int i = 0; i < buttons.Count; ++i)
			{
				int index = i;
				if (buttons[i] != null && buttons[i].Button)
				{
					buttons[i].Button.onClick.AddListener(() => OnButton(index));
				}
			}
			if (btnLeave.Button)
			{
				btnLeave.Button.onClick.AddListener(() => DoEvent<EVENT>(EVENT.Leave));
			}
		}

		private void OnButton(int index)
		{
			EVENT[] events = (type == TYPE.Guest) ? guestEvents : regularEvents;
			if (index < events.Length)
			{
				DoEvent<EVENT>(events[index]);
			}
		}

		#endregion

		/// <summary>
		/// Only as many buttons as there are texts are shown.
		/// </summary>
		public void Refresh(Params p)
		{
			if (p == null) return;

			type = p.type;

			for (int i = 0; i < headers.Count; ++i)
			{
				headers[i].text = (p.headers != null && i < p.headers.Count) ? p.headers[i] : string.Empty;
			}
			for (int i = 0; i < buttons.Count; ++i)
			{
				bool visible = (p.btnText != null && i < p.btnText.Count);
				buttons[i].gameObject.SetActive(visible);
				if (visible)
				{
					buttons[i].Text = p.btnText[i];
				}
			}
		}

		public void SetPositionY(float y)
		{
			transform.SetLocalPositionY(y);
		}
	}
}
