/*
 * An input popup that, after the base build, copies the current email and three header strings
 * from Params into their Text fields. The new-email and password headers are also exposed so other
 * code can change those labels after the popup is built.
 */
using Ext.String;
using Ext.Unity3D;
using Ext.Unity3D.UI;
using Ext.Unity3D.UI.Input;
using UnityEngine;
using UnityEngine.UI;

namespace com.quaretra.project.app.view.popup {
	public class ChangeEmailPopup : InputPopup {
		public class Params : InputPopup.Params {
			public string email;
			public string headerEmail;
			public string headerNewEmail;
			public string headerPassword;
		}

		[SerializeField] private Text email;
		[SerializeField] private Text headerEmail;
		[SerializeField] private Text headerNewEmail;
		[SerializeField] private Text headerPassword;

		public Text HeaderNewEmail {
			get { return headerNewEmail; }
		}

		public Text HeaderPassword {
			get { return headerPassword; }
		}

		protected override void OnBuild() {
			base.OnBuild();

			Params param = (Params) paramBuffer;

			email.text = param.email;
			headerEmail.text = param.headerEmail;
			headerNewEmail.text = param.headerNewEmail;
			headerPassword.text = param.headerPassword;
		}
	}
}
