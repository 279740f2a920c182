/*
 * Runs the first-time tutorial after the tutorial check. It marks AUTOSYNC_PLAY done, opens the
 * profile change screen, and marks the card pack step done. It then shows the card pack rewards
 * and asks whether to keep the account. Every server step goes through
 * RequestTutorialStepComplete, which continues only on success-like results. The completion
 * callback gets false when the tutorial was already done or the player accepts. It gets true when
 * the player declines and local card data is reset.
 */
using System;
using System.Collections.Generic;
using System.Text;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using UnityEngine;

namespace com.quaretra.project.app.scene
{
	public class TutorialAssist
	{
		/// <summary>
		/// isReset is true only when the account question is declined and local card and profile
		/// state is cleared.
		/// </summary>
		public delegate void CompleteCallback(bool isReset);

		private CompleteCallback completeCallback;

		static private TutorialAssist Instance = null;
		static public void Open(CompleteCallback callback = null)
		{
			if (Instance == null)
			{
				Instance = new TutorialAssist();
			}

			Instance.Start(callback);
		}

		static public void Close()
		{
			Instance = null;
		}

		private void Start(CompleteCallback callback)
		{
			completeCallback = callback;

			// Already completed: no server call, and the flow completes with false at once.
			if (TutorialControl.IsCompleted == false)
			{
				// need
				RequestTutorialStepComplete(TutorialStep.AUTOSYNC_PLAY, (list) =>
				{
					// The local step changes only after the server has accepted the step.
					TutorialControl.Step = TutorialStep.AUTOSYNC_PLAY;

					OpenChangeProfilePopup();
				});
			}
			else
			{
				// skip
				Complete(false);
			}
		}

		private void Complete(bool isReset)
		{
			if (completeCallback != null)
			{
				completeCallback(isReset);
			}
			completeCallback = null;
		}

		private void RequestTutorialStepComplete(TutorialStep step, Action<List<ProvideControl.Data>> callback)
		{
			LoadingIndicator.Active();
			TutorialControl.TutorialStepComplete(step, (result, list) =>
			{
				LoadingIndicator.Complete();

				switch (result)
				{
					case API_RESULT.Ok:
					// Duplicated and AlreadyCompleted count as success so that a retried step
					// still moves on. Any other result shows the exception popup, which restarts
					// the game.
					case API_RESULT.Duplicated:
					case API_RESULT.AlreadyCompleted:
						{
							if (callback != null)
							{
								callback(list);
							}
						}
						break;
					default:
						ApiExceptControl.Except(result, null);
						break;
				}

				return;
			});
		}

		private void OpenChangeProfilePopup()
		{
			// The profile result (isOk, code) is ignored; the flow moves to the card pack step
			// whatever the player chose.
			ChangeProfileAssist.Open(-1, false, (isOk, code) =>
			{
				RequestTutorialStepComplete(TutorialStep.TUTORIAL_NORMAL_CARD_PACK30, (list) =>
				{
					TutorialControl.Step = TutorialStep.TUTORIAL_NORMAL_CARD_PACK30;

					// Earlier rewards are cleared first, so only this step's rewards and the added
					// card param are shown.
					ProvideControl.Clear();
					ProvideControl.AddRewards(list, "tutorialNormalCardPack30");

					string text1 = LocaleControl.GetString(120101001);
					string text2 = LocaleControl.GetString(120102001);
					string text3 = LocaleControl.GetString(120104001);
					ProvideControl.AddParams(new ProvideControl.Param(ProvideControl.TYPE.Card, text1, text2, text3, null));

					// Closing the reward screen leads to the account question.
					ProvideControl.Open(() =>
					{
						OpenAccountConfirmPopup();
					}, "tutorialNormalCardPack30");
				});
			});
		}

		private void OpenAccountConfirmPopup()
		{
			Popup.Params p = new Popup.Params();
			p.icon = LocaleControl.GetString(20801001);
			p.title = LocaleControl.GetString(20802001);
			p.message = LocaleControl.GetString(20803001);
			p.btnOkText = LocaleControl.GetString(20804001);
			p.btnCancelText = LocaleControl.GetString(20804002);
			Popup.Open("System/Popup_Notice_2Btn", p, (pop, btn) =>
			{
				// Accepting records the member cohort and join events, sets CreNow, and completes
				// without a reset.
				if (btn.isOk)
				{
					TapjoyControl.SetUserCohortVariable(2, "Member");

					TapjoyControl.TrackEvent("02_information", "accountInfomation", null, null, "joinMember", 1, null, 0, null, 0);

					AdjustControl.TrackEvent("YOUR_ADJUST_EVENT_TOKEN");

					LoginControl.CreNow = true;
					Complete(false);
				}
				else
				{
					// Declining sends the same step again. Because Duplicated and AlreadyCompleted
					// are accepted, this still continues. It then sets the local step to NONE,
					// bumps NicknameChanger, sets the profile artist to -1, and clears stored
					// cards and the card book. It reopens the inventory, sets ResetCard and
					// completes with true.
					RequestTutorialStepComplete(TutorialStep.TUTORIAL_NORMAL_CARD_PACK30, (list) =>
					{
						TutorialControl.Step = TutorialStep.NONE;

						UserControl.NicknameChanger += 1;
						UserControl.ProfileArtistCode = -1;

						Storage<long, com.quaretra.project.client.model.account.Card>.Clear();

						InventoryControl.Open();

						CardBookControl.Clear();

						LoginControl.ResetCard = true;
						Complete(true);
					});
				}
			});
		}
	}
}
