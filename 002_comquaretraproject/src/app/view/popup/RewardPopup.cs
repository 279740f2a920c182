/*
 * Shows one kind of reward with its amount, plays the rhythm-point bonus count-up, and can offer
 * an ad button for an extra rhythm-point reward. OnBuild hides every reward group, then shows the
 * one matching Params.type and queues OnTask, which locks OK and back until that group's animation
 * stops; rhythm-point types also queue OnBonusTask. OnBonus plays an ad and asks the server for
 * the extra reward. It stores the reward's total in Params.reward and reruns both tasks, so the
 * number counts up again. Both coroutines stop once this component is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Collections.Generic;

using Ext.Async;
using Ext.Unity3D;
using Ext.Unity3D.UI;
using Ext.String;

using com.quaretra.project.app.control;
using com.quaretra.project.app.control.contents;

using Ext = Ext.Unity3D;
using App = com.quaretra.project.app.view.popup;

namespace com.quaretra.project.app.view.popup
{
	public class RewardPopup : Popup
	{
		const int BTN_POS_ID_NORMAL_OK = 0;
		const int BTN_POS_ID_RWBTN_OK = 1;
		const int ANIM_ALL = 0;
		const int ANIM_BURNING_TIME = 1;
		const int ANIM_COMEBACK = 2;
		const int SPRITE_BONUS_X2 = 0;
		const int SPRITE_BONUS_X4 = 1;

		//================================================================================
		//	데이터타입
		//================================================================================
		public class Params : Popup.Params
		{
			/// <summary>
			/// Selects which reward group OnBuild shows; value is the base amount, shown as
			/// "+value".
			/// </summary>
			public RewardPopup.TYPE type;
			public int value;
			public bool isBonus = false;
			/// <summary>
			/// Each Bonus reaches the displayed total only through OnBonusTask; isValid decides
			/// which bonus animation and text run.
			/// </summary>
			public RewardPopup.Bonus burningTime = new RewardPopup.Bonus();
			public RewardPopup.Bonus comeback = new RewardPopup.Bonus();
			public RewardPopup.Bonus reward = new RewardPopup.Bonus();
		}

		public struct Bonus
		{
			public string text;
			public bool isValid;
			public int bonus;
		}

		public enum TYPE
		{
			Diamond                 = 0,
			RhythmPoint             = 1,
			Headphone               = 2,
			Unlock                  = 3,
			ClearRewardRhythmPoint  = 4,
		}

		[System.Serializable]
		public struct VectorXYZ
		{
			public float x;
			public float y;
			public float z;
		}

		//================================================================================
		//	인스텀스 멤버변수 & 속성
		//================================================================================

		[SerializeField]
		UICache diamond;
		[SerializeField]
		Text diamondText;

		[SerializeField]
		UICache rhythmPoint;
		[SerializeField]
		Text rhythmPointText;

		[SerializeField]
		UICache headphone;
		[SerializeField]
		Text headphoneText;

		[SerializeField]
		UICache unlock;

		[SerializeField]
		SpritesComponent bonusSprites;
		[SerializeField]
		AnimationClips bonusAnim;
		[SerializeField]
		Image bonusImage;
		[SerializeField]
		Text bonusBurningTime;
		[SerializeField]
		Text bonusComeback;

		/// <summary>
		/// Seconds the rhythm-point count-up takes to go from the base value to the value plus all
		/// bonuses.
		/// </summary>
		[SerializeField]
		float bonusTime = 0.7f;

		// 광고
		[SerializeField]
		protected ButtonCache btnBonus;

		/// <summary>
		/// Local positions for the OK button: entry 0 is its place without the ad button and entry
		/// 1 its place beside it. The list therefore needs at least two entries whenever the ad
		/// button can appear.
		/// </summary>
		[SerializeField]
		private List<VectorXYZ> BtnPos;

		int rewardBonus;

		/// <summary>
		/// Holds the summed quantity of the latest ad reward; it is set only in OnBonus's success
		/// callback.
		/// </summary>
		public int RewardBonus
		{
			get
			{
				return rewardBonus;
			}

			set
			{
				rewardBonus = value;
			}
		}

		//================================================================================
		//	등록 & 콜백
		//================================================================================
		protected override void OnBuild()
		{
			base.OnBuild();

			var param = paramBuffer as Params;
			diamond.gameObject.SetActive(false);
			rhythmPoint.gameObject.SetActive(false);
			headphone.gameObject.SetActive(false);
			unlock.gameObject.SetActive(false);
			bonusAnim.gameObject.SetActive(false);
			btnBonus.gameObject.SetActive(false);

			var signal = new CancellableSignal(
					() =>
						{
							return (this == null);
						});

			// A type outside the enum matches no case, which leaves every reward group hidden and
			// queues no task.
			switch (param.type)
			{
			case TYPE.Diamond:
				diamond.gameObject.SetActive(true);
				diamondText.text = string.Format("+{0}", param.value.ToCommaSeparatedStringI());
				CoroutineTaskManager.AddTask(OnTask(signal, diamond));
				break;

			case TYPE.RhythmPoint:
			case TYPE.ClearRewardRhythmPoint:
				rhythmPoint.gameObject.SetActive(true);
				rhythmPointText.text = string.Format("+{0}", param.value.ToCommaSeparatedStringI());
				CoroutineTaskManager.AddTask(OnTask(signal, rhythmPoint));
				CoroutineTaskManager.AddTask(OnBonusTask(signal));
				// The ad button appears only when an ad can play, the reward is
				// ClearRewardRhythmPoint, neither burningTime nor comeback applies, and the
				// challenge mission has not succeeded.
				if (AdFullyControl.Instance.isPlay() && param.type == TYPE.ClearRewardRhythmPoint && !param.burningTime.isValid && !param.comeback.isValid && !GameControl.ChallengeMission.IsSucceed)
				{
					btnBonus.gameObject.SetActive(true);
					// RPBonusAdFully is read as a percentage: 50 gives a rate of 0.5 for the
					// localized text.
					float rate = GameControl.RPBonusAdFully / 100f;
					btnBonus.Text = string.Format( LocaleControl.GetString(90000007), rate.ToCommaSeparatedStringF() );
					Vector3 pos = new Vector3(BtnPos[1].x, BtnPos[1].y, BtnPos[1].z);
					btnOk.transform.localPosition = pos;
				}
				break;

			case TYPE.Headphone:
				headphone.gameObject.SetActive(true);
				headphoneText.text = string.Format("+{0}", param.value.ToCommaSeparatedStringI());
				CoroutineTaskManager.AddTask(OnTask(signal, headphone));
				break;

			case TYPE.Unlock:
				unlock.gameObject.SetActive(true);
				CoroutineTaskManager.AddTask(OnTask(signal, unlock));
				break;
			}
		}

		//================================================================================
		//	delegation
		//================================================================================

		IEnumerator OnTask(
				CancellableSignal signal,
				UICache cache)
		{
			WaitForEndOfFrame wfef = new WaitForEndOfFrame();
			BtnOkEnable = false;
			paramBuffer.backBtnLock = true;

			do
			{
				yield return wfef;

				if (CancellableSignal.IsCanceled(signal)) yield break;
			}
			while (cache.animation.isPlaying);

			BtnOkEnable = true;
			paramBuffer.backBtnLock = false;
		}

		IEnumerator OnBonusTask(CancellableSignal signal)
		{
			WaitForEndOfFrame wfef = new WaitForEndOfFrame();
			BtnOkEnable = false;
			paramBuffer.backBtnLock = true;

			var param = paramBuffer as Params;
			// The combined case is checked first. Both bonuses together use animation 0 and sprite
			// 1, while burningTime alone and comeback alone share sprite 0.
			if (param.burningTime.isValid && param.comeback.isValid)
			{
				SoundFx.Play(AssetControl.SOUND_BOUNS);
				// 연타 보너스 + 홀리데이 보너스
				bonusAnim.gameObject.SetActive(true);
				bonusAnim.SelectedIndex = 0;
				bonusAnim.Ani.ForcePlay(true);
				bonusBurningTime.text = param.burningTime.text;
				bonusComeback.text = param.comeback.text;
				bonusImage.sprite = bonusSprites.GetSprite(1);
			}
			else if (param.burningTime.isValid)
			{
				SoundFx.Play(AssetControl.SOUND_BOUNS);
				// 연타 보너스
				bonusAnim.gameObject.SetActive(true);
				bonusAnim.SelectedIndex = 1;
				bonusAnim.Ani.ForcePlay(true);
				bonusBurningTime.text = param.burningTime.text;
				bonusImage.sprite = bonusSprites.GetSprite(0);
			}
			else if (param.comeback.isValid)
			{
				SoundFx.Play(AssetControl.SOUND_BOUNS);
				// 홀리데이 보너스
				bonusAnim.gameObject.SetActive(true);
				bonusAnim.SelectedIndex = 2;
				bonusAnim.Ani.ForcePlay(true);
				bonusComeback.text = param.comeback.text;
				bonusImage.sprite = bonusSprites.GetSprite(0);
			}
			else if (param.reward.isValid)
			{
				SoundFx.Play(AssetControl.SOUND_BOUNS);
				// 광고 보상
				bonusAnim.gameObject.SetActive(true);
				bonusAnim.SelectedIndex = 2;
				bonusAnim.Ani.ForcePlay(true);
				bonusComeback.text = string.Empty;
				bonusImage.gameObject.SetActive(false);
			}


			// Count-up example: with value 100, bonuses summing to 50 and bonusTime 0.7, progress
			// is 0.5 at 0.35 s and the text reads +125.
			float progress = 0.0f;
			float startTime = Time.time;
			do
			{
				if (progress < 1.0f)
				{
					float delta = Time.time - startTime;
					progress = (delta / bonusTime);

					int bonus = param.burningTime.bonus + param.comeback.bonus + param.reward.bonus;

					var value = (int)(param.value + (bonus * progress));
					rhythmPointText.text = string.Format("+{0}", value.ToCommaSeparatedStringI());
				}

				yield return wfef;

				if (CancellableSignal.IsCanceled(signal)) yield break;
			}
			// Stops when the bonus animation ends or progress reaches 1, whichever comes first; if
			// no bonus animation is playing, the body runs once.
			while (bonusAnim.Ani.isPlaying &&
				   (progress < 1.0f));

			// Writes the exact total afterwards, because the last frame's progress may have
			// stopped short of 1 or gone past it.
			int total = param.value + param.burningTime.bonus + param.comeback.bonus + param.reward.bonus;
			rhythmPointText.text = string.Format("+{0}", total.ToCommaSeparatedStringI());

			BtnOkEnable = true;
			paramBuffer.backBtnLock = false;
		}

		public virtual void OnBonus()
		{
			if (paramBuffer == null) return;

			var ret = retBuffer;
			SoundFx.Play(CloseSound);

			// 연타 & 홀리데이 보너스는 막아야한다.
			if (paramBuffer.backBtnLock) return;

			// OK stays disabled through the ad and the server call, and only the success callback
			// enables it again.
			btnOk.Interactable = false;
			BgmPlayer.PauseAll();
			AdFullyControl.Instance.play((isSuccess) =>
			{
				BgmPlayer.ResumeAll();
				if (isSuccess)
				{
					System.Action<client.Client.NetworkHandler, List<client.model.account.RecentProvide>> success = (handle, list) =>
					{
						btnBonus.gameObject.SetActive(false);
						Vector3 pos = new Vector3(BtnPos[0].x, BtnPos[0].y, BtnPos[0].z);
						btnOk.transform.localPosition = pos;
						btnOk.Interactable = true;

						List<app.control.contents.ProvideControl.Data> provides = app.control.contents.ProvideControl.CreateList(list);
						int quantity = 0;
						// Sums every provided item's Quantity into one bonus; an empty list gives
						// 0.
						for (int i = 0; i < provides.Count; i++)
						{
							quantity += provides[i].Quantity;
						}
		
						Params param = paramBuffer as Params;
						// Marking reward valid makes the rerun OnBonusTask take the ad-reward
						// branch, since the button only shows when burningTime and comeback are
						// both invalid.
						param.reward.isValid = true;
						param.reward.bonus = quantity;

						RewardBonus = quantity;

						var signal = new CancellableSignal(
									() =>
									{
										return (this == null);
									});

						// The count-up starts again from the base value and runs to the value plus
						// the ad reward.
						CoroutineTaskManager.AddTask(OnTask(signal, rhythmPoint));
						CoroutineTaskManager.AddTask(OnBonusTask(signal));
						if (LoadingIndicator.IsActive) LoadingIndicator.Complete();
					};
					client.command.Game.getRPAfterMovieAds(success);
				}
				else
				{
					// When the ad reports failure, the popup closes instead of showing a bonus.
					Close();
				}
			});
		}
	}
}
