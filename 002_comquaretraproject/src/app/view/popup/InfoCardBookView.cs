using System;
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{
	/// <summary>
	/// Info popup panel with a ranked player's best card book group and a button to their card book.
	/// </summary>
	public class InfoCardBookView : View
	{
		#region refresh

		private Params paramBuffer;

		[SerializeField] private Text header;
		[SerializeField] private Text groupName;
		[SerializeField] private CardBookStatusView status;
		[SerializeField] private ButtonCache btnCardBook;

		public class Params : IDisposable
		{
			public string header;
			public string btnText;
			public string groupName;
			public CardBookStatusView.Param statusParams;

			#region IDisposable implementation

			public void Dispose()
			{
				header = null;
				btnText = null;
				groupName = null;
				statusParams = null;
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

		[SerializeField] private float height = 200;
		public float Height { get { return height; } }

		#endregion

		#region event

		public enum EVENT
		{
			CardBook,
		}

		private void Awake()
		{
			if (btnCardBook.Button)
			{
				btnCardBook.Button.onClick.AddListener(() => DoEvent<EVENT>(EVENT.CardBook));
			}
		}

		#endregion

		/// <summary>
		/// Without status params (no card book read) the status is hidden.
		/// </summary>
		public void Refresh(Params p)
		{
			if (p == null) return;

			header.text = p.header;
			btnCardBook.Text = p.btnText;
			groupName.text = p.groupName;

			status.gameObject.SetActive(p.statusParams != null);
			if (p.statusParams != null)
			{
				status.Refresh(p.statusParams);
			}
		}

		public void SetPositionY(float y)
		{
			transform.SetLocalPositionY(y);
		}
	}
}
