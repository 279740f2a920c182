using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{
	/// <summary>
	/// Info popup panel for the graphic quality (high, low) and the language button.
	/// </summary>
	public class InfoOptionView : View
	{
		#region refresh

		private Params paramBuffer;

		[SerializeField] private Text graphicHeader;
		[SerializeField] private Text graphicHigh;
		[SerializeField] private Text graphicLow;
		/// <summary>
		/// 0: high, 1: low.
		/// </summary>
		[SerializeField] private List<Toggle> toggles;

		[SerializeField] private Text languageHeader;
		[SerializeField] private ButtonCache btnLanguage;

		public class Params : IDisposable
		{
			public string graphicHeader;
			public string graphicHigh;
			public string graphicLow;

			/// <summary>
			/// The stored quality: -1 (none saved, full quality) selects high, any other value low.
			/// </summary>
			public int graphicIndex;

			public string languageHeader;
			public string btnLanguageText;

			#region IDisposable implementation

			public void Dispose()
			{
				graphicHeader = null;
				graphicHigh = null;
				graphicLow = null;
				graphicIndex = 0;
				languageHeader = null;
				btnLanguageText = null;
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

		[SerializeField] private float height = 180;
		public float Height { get { return height; } }

		#endregion

		#region event

		public enum EVENT
		{
			/// <summary>
			/// arg: the toggle index (int).
			/// </summary>
			Graphic,
			Language,
		}

		private bool isInit = false;

		private void Awake()
		{
			for (int i = 0; i < toggles.Count; ++i)
			{
				int index = i;
				if (toggles[i] != null)
				{
					toggles[i].onValueChanged.AddListener((isOn) =>
					{
						// Only the toggle turning on raises the event, and not while Refresh fills
						// the panel.
						if (isOn && isInit)
						{
							DoEvent<EVENT>(EVENT.Graphic, index);
						}
					});
				}
			}
			if (btnLanguage.Button)
			{
				btnLanguage.Button.onClick.AddListener(() => DoEvent<EVENT>(EVENT.Language));
			}
		}

		#endregion

		public void Refresh(Params p)
		{
			if (p == null) return;

			isInit = false;

			graphicHeader.text = p.graphicHeader;
			graphicHigh.text = p.graphicHigh;
			graphicLow.text = p.graphicLow;
			languageHeader.text = p.languageHeader;
			btnLanguage.Text = p.btnLanguageText;

			int select = (p.graphicIndex < 0) ? 0 : 1;
			for (int i = 0; i < toggles.Count; ++i)
			{
				if (toggles[i] != null)
				{
					toggles[i].isOn = (i == select);
				}
			}

			isInit = true;
		}

		public void SetPositionY(float y)
		{
			transform.SetLocalPositionY(y);
		}
	}
}
