/*
 * InputPopup is a Popup with a set of InputFields and an optional verify text. OnBuild shows every
 * present field and wires callbacks from Params to the field at the same index through wrapper
 * delegates. It then applies default values and, if asked, enables OK only while all fields are
 * non-empty. OnClose removes the same wrappers and blanks the fields, so listeners do not pile up
 * when the popup is reopened.
 */
using System;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.quaretra.project.app.view.popup
{
	public class InputPopup : Popup
	{
		public class Params : Popup.Params
		{
			public bool isAutoDisableIfEmpty;
			public DefaultInput[] defaultInputValues;
			public Action<InputPopup, string>[] updateCallback;
			public Action<InputPopup, string>[] endEditCallback;
			public string verify;
			public ValidCheckCallback tryConfirmCallback;
		}

		/// <summary>
		/// Applied by index in OnBuild; characterLimit is always written, and in InputField a limit
		/// of 0 means no limit.
		/// </summary>
		public struct DefaultInput
		{
			public int characterLimit;
			public string text;
			public string placeHolder;
		}

		public delegate bool ValidCheckCallback(InputPopup pop);
		

		[SerializeField]
		protected Ext.Unity3D.UI.UICache inputBase;
		
		[SerializeField]
		private InputField[] input;

		public InputField Input
		{
			get{ return GetInputField(0); }
		}

		public string InputString
		{
			get
			{
				return GetInputString(0);
			}
			set
			{
				SetInputString(0, value);
			}
		}

		public int InputCount
		{
			get{ return (null != input ? input.Length : 0); }
		}
		public InputField GetInputField(int index)
		{
			if (null != input)
			{
				if (0 <= index && index < input.Length)
				{
					return input[index];
				}
			}
			return null;
		}
		public string GetInputString(int index)
		{
			if (null != input)
			{
				if (0 <= index && index < input.Length && input[index])
				{
					return input[index].text;
				}
			}
			return string.Empty;
		}
		public void SetInputString(int index, string value)
		{
			if (null != input)
			{
				if (0 <= index && index < input.Length && input[index])
				{
					input[index].text = (null != value ? value : string.Empty);
				}
			}
		}
		public void ClearInputFields()
		{
			if (null != input)
			{
				for (int i = 0; i < input.Length; i++)
				{
					if (input[i] != null)
					{
						input[i].gameObject.SetActive(false);
					}
				}
			}
		}




		[SerializeField]
		protected Ext.Unity3D.UI.UICache verifyBase;
		
		[SerializeField]
		private Text verify;
		public Text Verify { get { return verify; } }

		/// <summary>
		/// The setter shows verifyBase only when the text ends up non-empty; with no Text assigned,
		/// the getter returns empty, so the base is hidden.
		/// </summary>
		public string VerifyString
		{
			get
			{
				if (verify)
				{
					return verify.text;
				}
				return string.Empty;
			}
			set
			{
				if (verify)
				{
					verify.text = (!string.IsNullOrEmpty(value) ? value : string.Empty);
				}
				VerifyVisible = !string.IsNullOrEmpty(VerifyString);
			}
		}
		public bool VerifyVisible
		{
			get
			{
				if (verifyBase && verifyBase.gameObject)
				{
					return verifyBase.gameObject.activeSelf;
				}
				return false;
			}
			set
			{
				if (verifyBase && verifyBase.gameObject)
				{
					verifyBase.gameObject.SetActive(value);
				}
			}
		}
		



		/// <summary>
		/// Keeps the exact delegate instances passed to AddListener, because RemoveListener in
		/// OnClose needs them. Slots stay null where a callback or field was missing.
		/// </summary>
		protected UnityAction<string>[] updateCallbackArray;
		protected UnityAction<string>[] endEditCallbackArray;


		protected override void OnBuild()
		{
			base.OnBuild();

			Params p = paramBuffer as Params;

			VerifyString = p.verify;

			// Deactivates every field; the loop below reactivates each present one with empty text
			// before listeners and defaults are applied.
			ClearInputFields();
			for (int i = 0; i < input.Length; i++)
			{
				InputField field = GetInputField(i);
				if (field == null)
				{
					continue;
				}
				field.text = string.Empty;
				field.gameObject.SetActive(true);
				if (p.isAutoDisableIfEmpty)
				{
					field.onValueChanged.AddListener(OnCheckEmpty);
				}
			}
			if (null != p.updateCallback)
			{
				// Sized to the callback array, which may be longer than the input array; extra
				// indexes find no field and are skipped.
				updateCallbackArray = new UnityAction<string>[p.updateCallback.Length];
				for (int i = 0; i < p.updateCallback.Length; i++)
				{
					Action<InputPopup, string> callback = p.updateCallback[i];
					if (null == callback)
					{
						continue;
					}
					InputField field = GetInputField(i);
					if (field == null)
					{
						continue;
					}
					UnityAction<string> m = (str) =>
					{
						callback(this, str);
					};
					updateCallbackArray[i] = m;
					field.onValueChanged.AddListener(m);
				}
			}
			if (null != p.endEditCallback)
			{
				endEditCallbackArray = new UnityAction<string>[p.endEditCallback.Length];
				for (int i = 0; i < p.endEditCallback.Length; i++)
				{
					Action<InputPopup, string> callback = p.endEditCallback[i];
					if (null == callback)
					{
						continue;
					}
					InputField field = GetInputField(i);
					if (field == null)
					{
						continue;
					}
					UnityAction<string> m = (str) =>
					{
						callback(this, str);
					};
					endEditCallbackArray[i] = m;
					field.onEndEdit.AddListener(m);
				}
			}


			// Applied after the listeners are attached, so setting text here raises onValueChanged
			// for the update callbacks and the empty check.
			if (null != p.defaultInputValues)
			{
				for (int i = 0; i < p.defaultInputValues.Length; i++)
				{
					InputField field = GetInputField(i);
					if (field == null)
					{
						continue;
					}
					DefaultInput defaultInput = p.defaultInputValues[i];
					field.characterLimit = defaultInput.characterLimit;
					field.text = defaultInput.text;
					// The placeholder is replaced only when it is a Text component and a value is
					// given; otherwise the prefab's placeholder stays.
					if (null != defaultInput.placeHolder && field.placeholder && field.placeholder is Text)
					{
						Text text = field.placeholder as Text;
						text.text = defaultInput.placeHolder;
					}
				}
			}

			// Sets the OK state for the initial values, since no edit has fired the listener yet.
			if (p.isAutoDisableIfEmpty)
			{
				OnCheckEmpty();
			}
		}

		/// <summary>
		/// Only when the Result is already marked OK does tryConfirmCallback decide the outcome;
		/// every other click, or a missing callback, returns true.
		/// </summary>
		protected override bool OnClickOverride(GameObject go)
		{
			if (retBuffer.isOk)
			{
				Params p = paramBuffer as Params;
				if (null != p.tryConfirmCallback)
				{
					return p.tryConfirmCallback(this);
				}
			}
			return true;
		}
		/// <summary>
		/// Walks the same index ranges as OnBuild, using the current paramBuffer, so Params must
		/// not be swapped between build and close.
		/// </summary>
		protected override void OnClose()
		{
			base.OnClose();

			Params p = paramBuffer as Params;

			if (null != p.updateCallback)
			{
				for (int i = 0; i < p.updateCallback.Length; i++)
				{
					UnityAction<string> m = updateCallbackArray[i];
					if (null == m)
					{
						continue;
					}
					InputField field = GetInputField(i);
					if (field == null)
					{
						continue;
					}
					field.onValueChanged.RemoveListener(m);
				}
				updateCallbackArray = null;
			}
			if (null != p.endEditCallback)
			{
				for (int i = 0; i < p.endEditCallback.Length; i++)
				{
					UnityAction<string> m = endEditCallbackArray[i];
					if (null == m)
					{
						continue;
					}
					InputField field = GetInputField(i);
					if (field == null)
					{
						continue;
					}
					field.onEndEdit.RemoveListener(m);
				}
				endEditCallbackArray = null;
			}

			for (int i = 0; i < input.Length; i++)
			{
				InputField field = GetInputField(i);
				if (field == null)
				{
					continue;
				}

				if (p.isAutoDisableIfEmpty)
				{
					field.onValueChanged.RemoveListener(OnCheckEmpty);
				}
				// Blanks each field so the next opening starts empty before defaults are applied.
				input[i].text = string.Empty;
			}
		}

		/// <summary>
		/// The default parameter lets this serve both as an onValueChanged listener and as a direct
		/// call; the argument is ignored. OK is enabled only if every present field has text; for
		/// example, fields holding "abc" and "" disable it.
		/// </summary>
		protected virtual void OnCheckEmpty(string text = "")
		{
			bool enable = true;
			for (int i = 0; i < input.Length; i++)
			{
				InputField field = GetInputField(i);
				if (field == null)
				{
					continue;
				}
				if (string.IsNullOrEmpty(field.text))
				{
					enable = false;
					break;
				}
			}
			BtnOkEnable = enable;
		}
	}
}
