/*
 * Runs a three-step sign-up popup on top of InputPopup. The steps are a description with OK and
 * skip, an input step with email and password fields, and a confirm step that repeats the entered
 * email. OnBuild fills the gift texts and enters Step1. OnOkStep1, OnNext and OnNo move between
 * the steps through SetState, the only place State changes. Pressing Yes on the confirm step hands
 * the popup to the caller's tryConfirmCallback.
 */
using UnityEngine;
using UnityEngine.UI;

using Ext = Ext.Unity3D;
using App = com.quaretra.project.app.view.popup;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.popup
{
	public class SignUpPopup : InputPopup
	{
		//================================================================================
		//	데이터타입
		//================================================================================

		public class Params : InputPopup.Params
		{
			public string giftTitle;
			public string saveData;
			public string cardPack;

			public string description;
			public string skipText;
			public string okText;

			public string inputTitle;
			public string headerEmail;
			public string headerPassword;
			public string headerRetypePassword;
			public string nextText;

			public string confirmTitle;
			public string confirmMessage0;
			public string confirmMessage1;

			public string yesText;
			public string noText;
		}

		/// <summary>
		/// Step1 is the description, Step2 the input fields and Step3 the confirmation.
		/// </summary>
		public enum STATE
		{
			Step1   = 0,
			Step2   = 1,
			Step3   = 2,
		}

		//================================================================================
		//	인스턴스 멤버변수 & 속성
		//================================================================================

		SignUpPopup.STATE State;

		[SerializeField]
		Text giftText;
		[SerializeField]
		Text saveText;
		[SerializeField]
		Text packText;

		[SerializeField]
		UICache descriptionBase;
		[SerializeField]
		Text descriptionText;
		[SerializeField]
		Text step1OkText;
		[SerializeField]
		Text skipText;

		[SerializeField]
		Text inputTitleText;
		[SerializeField]
		Text headerEmail;
		[SerializeField]
		Text headerPassword;
		[SerializeField]
		Text headerRetypePassword;
		[SerializeField]
		ButtonCache btnNext;

		[SerializeField]
		UICache confirmBase;
		[SerializeField]
		Text confirmTitleText;
		[SerializeField]
		Text emailText;
		[SerializeField]
		Text confirmMessage0Text;
		[SerializeField]
		Text confirmMessage1Text;
		[SerializeField]
		Text yesText;
		[SerializeField]
		Text noText;

		public Text HeaderEmail
		{
			get { return headerEmail; }
		}

		public Text HeaderPassword
		{
			get { return headerPassword; }
		}

		public Text HeaderRetypePassword
		{
			get { return headerRetypePassword; }
		}

		public ButtonCache BtnNext
		{
			get { return btnNext; }
		}

		//================================================================================
		//	등록 && 콜백
		//================================================================================

		protected override void OnBuild()
		{
			base.OnBuild();

			var param = paramBuffer as Params;

			giftText.text = param.giftTitle;
			saveText.text = param.saveData;
			packText.text = param.cardPack;

			SetState(STATE.Step1);
		}

		public override void OnBack()
		{
			// Back from Step1 closes the popup the same way skip does, back from Step3 returns to
			// the input step, and back from Step2 closes the popup.
			base.OnBack();

			switch (State)
			{
			case STATE.Step1:
				OnSkip();
				break;

			case STATE.Step3:
				OnNo();
				break;

			default:
				Close();
				break;
			}
		}

		/// <summary>
		/// Enables Next only when every existing input field has text, stopping at the first empty
		/// one. Null fields are skipped, so with no fields at all Next is enabled.
		/// </summary>
		protected override void OnCheckEmpty(string text = "")
		{
			bool isAllValid = true;
			for (int i = 0;
					 i < InputCount;
					 ++i)
			{
				UnityEngine.UI.InputField input = GetInputField(i);
				if (input == null) continue;

				if (string.IsNullOrEmpty(input.text))
				{
					isAllValid = false;
					break;
				}
			}
			btnNext.Interactable = isAllValid;
		}

		void SetState(SignUpPopup.STATE state)
		{
			State = state;
			// Hides all four groups first, so afterwards only the current step's group is visible
			// (two groups for Step2).
			descriptionBase.gameObject.SetActive(false);
			inputBase.gameObject.SetActive(false);
			verifyBase.gameObject.SetActive(false);
			confirmBase.gameObject.SetActive(false);

			var param = paramBuffer as Params;

			switch (State)
			{
			case STATE.Step1:
				descriptionBase.gameObject.SetActive(true);
				descriptionText.text = param.description;
				step1OkText.text = param.okText;
				skipText.text = param.skipText;
				break;

			case STATE.Step2:
				inputBase.gameObject.SetActive(true);
				verifyBase.gameObject.SetActive(true);
				inputTitleText.text = param.inputTitle;
				headerEmail.text = param.headerEmail;
				headerPassword.text = param.headerPassword;
				headerRetypePassword.text = param.headerRetypePassword;
				btnNext.Text = param.nextText;
				break;

			case STATE.Step3:
				confirmBase.gameObject.SetActive(true);
				// Shows whatever the main input holds at the moment Step3 is entered.
				emailText.text = Input.text;
				confirmTitleText.text = param.confirmTitle;
				confirmMessage0Text.text = param.confirmMessage0;
				confirmMessage1Text.text = param.confirmMessage1;
				yesText.text = param.yesText;
				noText.text = param.noText;

				break;

			default:
				break;
			}
		}

		public void OnOkStep1()
		{
			SoundFx.Play(DecideSound);
			SetState(STATE.Step2);
		}

		public void OnSkip()
		{
			SoundFx.Play(CancelSound);
			Close();
		}

		public void OnNext()
		{
			SoundFx.Play(SelectSound);
			SetState(STATE.Step3);
		}

		/// <summary>
		/// SetState does not touch the fields' text, so going back to Step2 leaves the typed values
		/// in place.
		/// </summary>
		public void OnNo()
		{
			SoundFx.Play(CancelSound);
			SetState(STATE.Step2);
		}

		protected override bool OnClickOverride(GameObject go)
		{
			// Only the Yes button in Step3 goes to tryConfirmCallback, and its result is returned;
			// any other click, or a missing callback, returns true.
			if(State == STATE.Step3 && go.name == "BtnYes")
			{
				Params param = paramBuffer as Params;
				if(param.tryConfirmCallback != null)
				{
					return param.tryConfirmCallback(this);
				}
			}
			return true;
		}
	}
}
