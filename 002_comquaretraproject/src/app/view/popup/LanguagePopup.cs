/*
 * Lets the user pick a language from buttons whose array index is the language code. A click does
 * not change the selection itself; it calls updateCallback. The caller answers by calling Refresh
 * with the code and a message, which moves the check mark and enables OK once the code is 0 or
 * more. On OK, the chosen code goes into Result together with whether it differs from the code the
 * popup opened with.
 */
using System;
using UnityEngine;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// 言語選択. 言語ボタン(Language の値の順)を押すと updateCallback が呼ばれ、呼び出し側が Refresh で選択とメッセージを更新する.
	/// OK で選んだ言語を Result に返す.
	/// </summary>
	public class LanguagePopup : Popup
	{
		public class Params : Popup.Params
		{
			/// <summary>
			/// 開いたときの言語. -1 は未選択.
			/// </summary>
			public short language;
			public Action<LanguagePopup, short> updateCallback;
		}

		public class Result : Popup.Result
		{
			public bool isChanged;
			public short language;

			public override void Clear()
			{
				base.Clear();
				isChanged = false;
				language = -1;
			}
		}

		[SerializeField] private ButtonCache[] languageButtons;
		[SerializeField] private UICache[] languageChecks;

		private short language = -1;

		protected override Popup.Result AllocResultType()
		{
			return new Result();
		}

		protected override void OnAwake()
		{
			for (int i = 0; i < languageButtons.Length; i++)
			{
				// A local copy makes each listener capture its own code rather than the shared
				// loop variable.
				short code = (short)i;
				if (languageButtons[i] && languageButtons[i].Button)
				{
					languageButtons[i].Button.onClick.AddListener(() => OnSelect(code));
				}
			}
		}

		protected override void OnBuild()
		{
			base.OnBuild();

			Params p = (Params)paramBuffer;
			Refresh(p.language, p.message);
		}

		/// <summary>
		/// 選択中の言語とメッセージを更新する. 言語が選ばれるまで OK は押せない.
		/// </summary>
		public void Refresh(short language, string message)
		{
			this.language = language;
			for (int i = 0; i < languageChecks.Length; i++)
			{
				if (languageChecks[i])
				{
					languageChecks[i].gameObject.SetActive(i == language);
				}
			}
			MessageString = message;
			BtnOkEnable = (0 <= language);
		}

		private void OnSelect(short code)
		{
			Params p = (Params)paramBuffer;
			// Clicking the language already selected does not call updateCallback.
			if (!IsOpened || code == language || null == p.updateCallback)
			{
				return;
			}
			p.updateCallback(this, code);
		}

		protected override bool OnClickOverride(GameObject go)
		{
			Result ret = (Result)retBuffer;
			// The Result fields are written only on OK; for any other click they are left as they
			// were. For example, opened with 2 and OK pressed after choosing 0 gives language 0
			// and isChanged true.
			if (ret.isOk)
			{
				ret.language = language;
				ret.isChanged = (language != ((Params)paramBuffer).language);
			}
			return true;
		}
	}
}
