/*
 * A two-step leave flow on top of InputPopup. OnBuild fills the texts and always starts at step 1,
 * the warning, with OK enabled and verification hidden. The first OK switches to step 2 instead of
 * passing the click on. In step 2, clicks go to InputPopup's own handling.
 */
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// 正会員の退会. 1段目で注意を読み OK で 2段目へ、2段目でパスワード(入力 0)と確認(入力 1)を入れて OK で tryConfirmCallback に任せる.
	/// </summary>
	public class LeaveRegularPopup : InputPopup
	{
		public class Params : InputPopup.Params
		{
			public string warringMsg;
			public string inputMsg;
			public string email;
			public string headerEmail;
			public string headerPassword;
			public string headerRetypePassword;
		}

		[SerializeField] private UICache warringBase;
		[SerializeField] private Text warringMsg;
		[SerializeField] private Text inputMsg;
		[SerializeField] private Text email;
		[SerializeField] private Text headerEmail;
		[SerializeField] private Text headerPassword;
		[SerializeField] private Text headerRetypePassword;

		/// <summary>
		/// Either 1 or 2, as set by ShowStep; OnClickOverride reads it to decide whether OK
		/// advances the step.
		/// </summary>
		private int step;

		public Text HeaderPassword
		{
			get { return headerPassword; }
		}

		public Text HeaderRetypePassword
		{
			get { return headerRetypePassword; }
		}

		protected override void OnBuild()
		{
			base.OnBuild();

			Params param = (Params)paramBuffer;

			warringMsg.text = param.warringMsg;
			inputMsg.text = param.inputMsg;
			email.text = param.email;
			headerEmail.text = param.headerEmail;
			headerPassword.text = param.headerPassword;
			headerRetypePassword.text = param.headerRetypePassword;

			ShowStep(1);
		}

		/// <summary>
		/// 1: 注意(OK は常に押せる)、2: 入力(OK は入力の検証次第).
		/// </summary>
		public void ShowStep(int step)
		{
			this.step = step;
			warringBase.gameObject.SetActive(step == 1);
			inputBase.gameObject.SetActive(step == 2);
			if (step == 1)
			{
				VerifyVisible = false;
				BtnOkEnable = true;
			}
			else if (((Params)paramBuffer).isAutoDisableIfEmpty)
			{
				OnCheckEmpty();
			}
		}

		protected override bool OnClickOverride(GameObject go)
		{
			if (retBuffer.isOk && step == 1)
			{
				ShowStep(2);
				// Returning here keeps the step 1 OK from reaching the base handler.
				return false;
			}
			return base.OnClickOverride(go);
		}
	}
}
