/*
 * Fills a record popup from its Params each time it refreshes, then keeps its OK and back buttons
 * locked until the intro animation ends. OnRefresh copies the profile, nickname, trophy sprite,
 * class name, album texture, music name and score into the view. It re-centres the trophy and
 * class name as a pair and picks one of two ColorRecord schemes by isWorldRecord. It then queues
 * OnTask on CoroutineTaskManager with a signal that reports cancelled once this component is
 * destroyed, so the task stops polling a dead popup.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;

using Ext.Async;
using Ext.Unity3D;
using Ext.Unity3D.UI;
using Ext.Unity3D.Cdn;

using Ext = Ext.Unity3D;
using App = com.quaretra.project.app.view.popup;

namespace com.quaretra.project.app.view.popup
{
	public class NewRecordPopup : Popup
	{
		//================================================================================
		//	데이터타입
		//================================================================================
		public class Params : Popup.Params
		{
			public WWWFile.DownloadPath profilePath;
			public string nickname;
			public int trophyIndex;
			public string className;
			public WWWFile.DownloadPath albumPath;
			public string musicName;
			public string score;
			public bool isWorldRecord;
		}

		/// <summary>
		/// Colour pair for one kind of record: mainColor tints the icon, title, score and music
		/// name, and haloColor tints the halo.
		/// </summary>
		[System.Serializable]
		public class ColorRecord
		{
			public Color32 mainColor = default(Color32);
			public Color32 haloColor = default(Color32);
		}

		//================================================================================
		//	멤버변수
		//================================================================================

		[SerializeField]
		UICache iconLight;
		[SerializeField]
		AnimationClips anim;
		[SerializeField]
		com.quaretra.project.app.view.sub.Profile profile;
		[SerializeField]
		Text nickname;
		[SerializeField]
		SpritesComponent trophySprites;
		[SerializeField]
		Image trophy;
		[SerializeField]
		Text className;
		[SerializeField]
		Image halo;
		[SerializeField]
		RawImage album;
		[SerializeField]
		Text musicName;
		[SerializeField]
		Text score;
		[SerializeField]
		ColorRecord worldRecord;
		[SerializeField]
		ColorRecord myRecord;

		/// <summary>
		/// Gap kept between the trophy and the class name when the two are centred together.
		/// </summary>
		[SerializeField]
		int leaguePaddingWidth = 10;

		//================================================================================
		//	등록 & 콜백
		//================================================================================

		protected override void OnRefresh()
		{
			base.OnRefresh();

			var param = paramBuffer as Params;
			profile.UpdateFace(param.profilePath);
			nickname.text = param.nickname;
			trophy.sprite = trophySprites.GetSprite(param.trophyIndex);
			className.text = param.className;

			// Runs after className.text is set, so the width measured for centring matches the new
			// text.
			ResetLeaguePosition();

			WWWManaged.SetCdnTexture(album, param.albumPath, null, null);
			musicName.text = param.musicName;
			score.text = param.score;

			// A world record turns the light icon on and uses the worldRecord colours; any other
			// record hides the icon and uses myRecord.
			if (param.isWorldRecord)
			{
				iconLight.gameObject.SetActive(true);

				icon.color = worldRecord.mainColor;
				title.color = worldRecord.mainColor;
				score.color = worldRecord.mainColor;
				musicName.color = worldRecord.mainColor;
				halo.color = worldRecord.haloColor;
			}
			else
			{
				iconLight.gameObject.SetActive(false);

				icon.color = myRecord.mainColor;
				title.color = myRecord.mainColor;
				score.color = myRecord.mainColor;
				musicName.color = myRecord.mainColor;
				halo.color = myRecord.haloColor;
			}

			var signal = new CancellableSignal(
					() =>
						{
							// Unity's overloaded equality makes a destroyed component compare
							// equal to null, and that is what ends the task.
							return (this == null);
						});
			CoroutineTaskManager.AddTask(OnTask(signal));
		}

		void ResetLeaguePosition()
		{
			// Skips the layout when either reference is missing or destroyed.
			if (trophy && className)
			{
				// Forcing the ContentSizeFitter to lay out now resizes the label at once instead
				// of on the next layout pass, so the width used below is current.
				var fitter = className.GetComponent<ContentSizeFitter>();
				if (fitter)
				{
					fitter.SetLayoutHorizontal();
					fitter.SetLayoutVertical();
				}
				UIExtension.CenterPositionAB c = UIExtension.CalculateCenterLeftRight(trophy.rectTransform, className.rectTransform, leaguePaddingWidth);
				trophy.transform.SetLocalPositionX(c.posA);
				className.transform.SetLocalPositionX(c.posB);
			}
		}

		//================================================================================
		//	delegation
		//================================================================================

		IEnumerator OnTask(CancellableSignal signal)
		{
			WaitForEndOfFrame wfef = new WaitForEndOfFrame();
			BtnOkEnable = false;
			paramBuffer.backBtnLock = true;

			// The do-while yields one frame before the first isPlaying check, giving the animation
			// a frame to start; on cancel it exits without releasing the lock.
			do
			{
				yield return wfef;

				if (CancellableSignal.IsCanceled(signal)) yield break;
			}
			while (anim.Ani.isPlaying);

			BtnOkEnable = true;
			paramBuffer.backBtnLock = false;
		}
	}
}
