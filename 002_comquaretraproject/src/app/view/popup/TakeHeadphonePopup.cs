/*
 * Fills a popup with a profile face, a nickname and a headphone amount when it is built. OnBuild
 * casts paramBuffer to the nested Params, so the popup must be opened with that type.
 */
using Ext.Unity3D;
using Ext.String;
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D.Cdn;

using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	public class TakeHeadphonePopup : Popup
	{
		[SerializeField] private Profile profile;
		[SerializeField] private Text nickname;
		[SerializeField] private Text headphone;

		protected override void OnBuild()
		{
			base.OnBuild();

			Params param = (Params)this.paramBuffer;

			this.profile.UpdateFace(param.profilePath);
			this.nickname.text = param.nickname;
			// The formatted amount always gets a leading plus sign.
			this.headphone.text = string.Format("+{0}", param.headphone.ToCommaSeparatedStringI());
		}

		public class Params : Popup.Params
		{
			public WWWFile.DownloadPath profilePath;
			public string nickname;
			public int headphone;
		}
	}
}
