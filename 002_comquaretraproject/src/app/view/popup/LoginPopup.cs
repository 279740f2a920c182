/*
 * A login input popup that adds email and password headers and a forgot-password button to
 * InputPopup. OnAwake runs the base setup first and then binds the button. OnBuild copies the
 * header texts. The button calls onClickedForgotPwHandler only while the popup is open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// ログイン. メール(入力 0)とパスワード(入力 1)の欄と、パスワードを忘れた時のボタン.
	/// </summary>
	public class LoginPopup : InputPopup
	{
		public class Params : InputPopup.Params
		{
			public string headerEmail;
			public string headerPassword;
			public short languageType;
			public Action<LoginPopup> onClickedForgotPwHandler;
		}

		[SerializeField] private Text headerEmail;
		[SerializeField] private Text headerPassword;
		[SerializeField] private ButtonCache btnForgotPassword;

		public Text HeaderEmail
		{
			get { return headerEmail; }
		}

		public Text HeaderPassword
		{
			get { return headerPassword; }
		}

		protected override void OnAwake()
		{
			// base.OnAwake runs first, so InputPopup's setup happens before the extra listener is
			// added.
			base.OnAwake();
			if (btnForgotPassword && btnForgotPassword.Button)
			{
				btnForgotPassword.Button.onClick.AddListener(OnForgotPassword);
			}
		}

		protected override void OnBuild()
		{
			base.OnBuild();

			Params param = (Params)paramBuffer;

			headerEmail.text = param.headerEmail;
			headerPassword.text = param.headerPassword;
		}

		/// <summary>
		/// 画面は閉じずにハンドラーに任せる.
		/// </summary>
		private void OnForgotPassword()
		{
			// Params is read at click time, so the handler comes from the latest build.
			Params param = (Params)paramBuffer;
			if (IsOpened && null != param.onClickedForgotPwHandler)
			{
				param.onClickedForgotPwHandler(this);
			}
		}
	}
}
