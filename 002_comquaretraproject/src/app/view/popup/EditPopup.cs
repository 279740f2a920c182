/*
 * Profile edit popup. OnBuild writes the titles, nickname and face picture from Params, and the
 * two buttons hand the popup to the caller's nickname or profile callback. After the caller
 * applies a change, RefreshNickname and RefreshProfile update the shown values without a rebuild.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Ext.Unity3D.Cdn;
using Ext.Unity3D.UI;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.popup
{
	/// <summary>
	/// プロフィール編集. ニックネームと顔写真を表示し、それぞれのボタンで呼び出し側の変更処理を呼ぶ.
	/// </summary>
	public class EditPopup : Popup
	{
		public class Params : Popup.Params
		{
			public string nicknameTitle;
			public string profileTitle;
			public string nickname;
			public WWWFile.DownloadPath profilePath;
			public Action<EditPopup> nicknameClickedCallback;
			public Action<EditPopup> profileClickedCallback;
		}

		[SerializeField] private Text nicknameTitle;
		[SerializeField] private Text profileTitle;
		[SerializeField] private Text nickname;
		[SerializeField] private Profile profile;
		[SerializeField] private ButtonCache btnNickname;
		[SerializeField] private ButtonCache btnProfile;

		protected override void OnAwake()
		{
			if (btnNickname && btnNickname.Button)
			{
				// Bound once in OnAwake. The lambda reads paramBuffer at click time, so each press
				// uses the callbacks of the latest build.
				btnNickname.Button.onClick.AddListener(() => Call(((Params)paramBuffer).nicknameClickedCallback));
			}
			if (btnProfile && btnProfile.Button)
			{
				btnProfile.Button.onClick.AddListener(() => Call(((Params)paramBuffer).profileClickedCallback));
			}
		}

		protected override void OnBuild()
		{
			base.OnBuild();

			Params param = (Params)paramBuffer;

			nicknameTitle.text = param.nicknameTitle;
			profileTitle.text = param.profileTitle;
			RefreshNickname(param.nickname);
			RefreshProfile(param.profilePath);
		}

		public void RefreshNickname(string nickname)
		{
			this.nickname.text = nickname;
		}

		public void RefreshProfile(WWWFile.DownloadPath profilePath)
		{
			profile.UpdateFace(profilePath);
		}

		private void Call(Action<EditPopup> callback)
		{
			// A press while the popup is closed, or without a callback, does nothing.
			if (IsOpened && null != callback)
			{
				callback(this);
			}
		}
	}
}
