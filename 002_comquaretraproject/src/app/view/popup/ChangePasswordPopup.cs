/*
 * An input popup that, after the base build, copies the current, new and retyped password header
 * strings from Params into their Text fields. All three labels are exposed as properties so other
 * code can change their text after the popup is built.
 */
using Ext.String;
using Ext.Unity3D;
using Ext.Unity3D.UI;
using Ext.Unity3D.UI.Input;
using UnityEngine;
using UnityEngine.UI;

namespace com.quaretra.project.app.view.popup {
	public class ChangePasswordPopup : InputPopup {
		public class Params : InputPopup.Params {
			public string headerPassword;
			public string headerNewPassword;
			public string headerRetypePassword;
		}

		[SerializeField] private Text headerPassword;
		[SerializeField] private Text headerNewPassword;
		[SerializeField] private Text headerRetypePassword;

		public Text HeaderPassword {
			get { return headerPassword; }
		}

		public Text HeaderNewPassword {
			get { return headerNewPassword; }
		}

		public Text HeaderRetypePassword {
			get { return headerRetypePassword; }
		}

		protected override void OnBuild() {
			base.OnBuild();

			Params param = (Params) paramBuffer;

			headerPassword.text = param.headerPassword;
			headerNewPassword.text = param.headerNewPassword;
			headerRetypePassword.text = param.headerRetypePassword;
		}
	}
}
