/*
 * Runs one card enhancement attempt and shows its outcomes one at a time. OnBuild sets the try
 * button's text and color, shows the selected card and the first material card, and plays the
 * arrow animation. OnTry locks the back key, disables the button, plays the starting clip and
 * raises onEventTry. IntensifyResult stores a list of per-step outcomes and switches to Starting.
 * Update then waits for the clip to stop and shows the first outcome. Later OK presses step
 * through the rest, sharing index, contextList and isNext, until Ok ends the popup.
 */
using Ext.Unity3D;
using Ext.Unity3D.UI;
using System;
using System.Collections.Generic;
using com.quaretra.project.app.view.sub;
using UnityEngine;
using UnityEngine.UI;

namespace com.quaretra.project.app.view.popup {
	public class CardIntensifyPopup : Popup {

		public class Params : Popup.Params {
			public string btnTryRatingUpText;
			public string btnTryUpgradeText;
			public string btnTryPowerUpText;
			public string btnNextText;
			public string soundSucceed;
			public string soundFailed;

			/// <summary>
			/// This is checked before isMaxLevel when OnBuild chooses the try button, so an R card
			/// always gets the rating-up text and color.
			/// </summary>
			public bool isRCard;
			public bool isMaxLevel;
			public CardLargeView.Params selectedCardParams;
			/// <summary>
			/// Called with the current outcome index to get the material card shown for that step.
			/// </summary>
			public Func<int, CardLargeView.Params> materialCardParams;

			public Action<CardIntensifyPopup, bool> onResultSucceed;
			public Action<CardIntensifyPopup> onResultFailed;
			public Action<CardIntensifyPopup> onEventTry;
		}

		public class Result : Popup.Result {
			public bool isMaxLevel;
			public bool isMissMatchPrice;

			public override void Clear() {
				base.Clear();
				isMaxLevel = false;
				isMissMatchPrice = false;
			}
		}

		public enum STATE {
			Arrow,
			Starting,
			Result,
		}

		private STATE State;

		/// <summary>
		/// Indices into anim's clip list for each phase of the sequence.
		/// </summary>
		private const int ANIM_ARROW = 0;
		private const int ANIM_STARTING = 1;
		private const int ANIM_SUCCEED = 2;
		private const int ANIM_FAILED = 3;
		private const int SPRITE_SUCCEED = 0;
		private const int SPRITE_FAILED = 1;

		[SerializeField] private AnimationClips anim;

		[SerializeField] private CardLargeView newCard = default(CardLargeView);
		[SerializeField] private SpritesComponent headerSprites = default(SpritesComponent);
		[SerializeField] private Image header = default(Image);
		[SerializeField] private CardStatInfoView stat = default(CardStatInfoView);
		[SerializeField] private CardLargeView selectedCard = default(CardLargeView);
		[SerializeField] private CardLargeView materialCard = default(CardLargeView);
		[SerializeField] private ButtonCache btnTry = default(ButtonCache);

		[SerializeField] private Color32 ratingUpColor;
		[SerializeField] private Color32 upgradeColor;
		[SerializeField] private Color32 powerUpColor;

		/// <summary>
		/// Index of the next outcome in contextList, also passed to materialCardParams.
		/// </summary>
		private int index;
		/// <summary>
		/// Set only by IntensifyResult. OpenResultLayout is reached only after that call, through
		/// the Starting or Result state.
		/// </summary>
		private List<bool> contextList;
		private bool isNext;

		public CardLargeView NewCard {
			get { return newCard; }
		}

		public CardStatInfoView Stat {
			get { return stat; }
		}

		protected override void OnBuild() {
			base.OnBuild();

			Params param = (Params) paramBuffer;

			if (param.isRCard) {
				btnTry.Text = param.btnTryRatingUpText;
				btnTry.Box.color = ratingUpColor;
			} else if (param.isMaxLevel) {
				btnTry.Text = param.btnTryUpgradeText;
				btnTry.Box.color = upgradeColor;
			} else {
				btnTry.Text = param.btnTryPowerUpText;
				btnTry.Box.color = powerUpColor;
			}

			State = STATE.Arrow;
			btnTry.Interactable = true;
			selectedCard.Refresh(param.selectedCardParams);
			selectedCard.EffectVisible = false;
			materialCard.Refresh(param.materialCardParams(index));
			materialCard.EffectVisible = false;
			anim.SelectedIndex = ANIM_ARROW;
			anim.Ani.ForcePlay(true);
		}

		/// <summary>
		/// While the result is ok, every click is consumed here and false is returned. It acts only
		/// in Result state once the clip has stopped, so presses during the success or failure
		/// animation are ignored.
		/// </summary>
		protected override bool OnClickOverride(GameObject go) {
			Params param = (Params) paramBuffer;

			Result ret = (Result) retBuffer;

			if (ret.isOk) {
				if (State == STATE.Result) {
					if (!anim.Ani.isPlaying) { // 애니메이션이 다 출력되었는지 체크한다.
						btnOk.IsSweep = false;

						if (isNext) {
							materialCard.Refresh(param.materialCardParams(index));
							materialCard.EffectVisible = false;

							OpenResultLayout();
						} else {
							Ok();
						}
					}
				}

				return false;
			} else {
				return true;
			}
		}

		protected override Popup.Result AllocResultType() {
			return new Result();
		}

		/// <summary>
		/// Polls every frame. It acts only after IntensifyResult has set Starting and the clip has
		/// stopped.
		/// </summary>
		void Update() {
			if (State == STATE.Starting) {
				if (!anim.Ani.isPlaying) { // 애니메이션이 다 출력되었는지 체크한다.
					State = STATE.Result;

					OpenResultLayout();
				}
			}
		}

        /// <summary>
        /// For outcomes [true, false], the first call plays success and leaves index at 1 &lt; 2,
        /// so OK shows btnNextText. The second call plays failure and leaves index at 2, so OK
        /// shows btnOkText and the next press ends the popup.
        /// </summary>
        private void OpenResultLayout() {
			Params param = (Params) paramBuffer;

			bool context = contextList[index];
			if (context) {
				SoundFx.Play(param.soundSucceed);

				header.sprite = headerSprites.GetSprite(SPRITE_SUCCEED);

				if (param.onResultSucceed != null) {
					param.onResultSucceed(this, param.isRCard);
				}

				btnOk.IsSweep = false;
				anim.SelectedIndex = ANIM_SUCCEED;
                anim.Ani.ForcePlay(true);
            } else {
				SoundFx.Play(param.soundFailed);

				header.sprite = headerSprites.GetSprite(SPRITE_FAILED);

				if (param.onResultFailed != null) {
					param.onResultFailed(this);
				}

				btnOk.IsSweep = false;
				anim.SelectedIndex = ANIM_FAILED;
				anim.Ani.ForcePlay(true);
			}

			index++;

			if (index < contextList.Count) {
				isNext = true;
				BtnOkString = param.btnNextText;
			} else {
				isNext = false;
				BtnOkString = param.btnOkText;
			}
		}

		public void IntensifyResult(bool isMaxLevel, List<bool> contextList) {
			Result ret = (Result) retBuffer;

			State = STATE.Starting;

			// Once makes the clip stop at its end, which is what Update waits for by checking
			// isPlaying.
			anim.Ani.wrapMode = WrapMode.Once;

			ret.isMaxLevel = isMaxLevel;

			this.contextList = contextList;
		}

		/// <summary>
		/// Flags the result and closes at once, without showing any outcome.
		/// </summary>
		public void MissMatchPrice() {
			Result ret = (Result) retBuffer;
			ret.isMissMatchPrice = true;

			Close();
		}

		public void OnTry() {
			Params param = (Params) paramBuffer;

			// This writes to the shared params object, so the back key stays locked for the rest
			// of this popup.
			param.backBtnLock = true;
			btnTry.Interactable = false;

			anim.SelectedIndex = ANIM_STARTING;
			anim.Ani.ForcePlay(true);

			if (param.onEventTry != null) {
				param.onEventTry(this);
			}
		}
	}
}
