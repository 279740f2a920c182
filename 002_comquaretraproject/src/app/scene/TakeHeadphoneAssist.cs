/*
 * Claims all pending league headphone gifts and shows one popup per gift, in order. Open decides
 * whether to run at all; if not, it completes at once. Start requests the gifts, and
 * OpenTakeHeadphonePopup preloads every giver's profile texture. It then hands OnTask to the
 * coroutine manager, which opens the popups one at a time. Complete clears the escape-result flag
 * and fires the callback once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.quaretra.project.client.model.type;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using UnityEngine;

namespace com.quaretra.project.app.scene
{
	public class TakeHeadphoneAssist
	{
		public delegate void CompleteCallback();

		private CompleteCallback completeCallback;

		static private TakeHeadphoneAssist Instance = null;
		static public void Open(CompleteCallback callback = null)
		{
			if (Instance == null)
			{
				Instance = new TakeHeadphoneAssist();
			}

			Instance.completeCallback = callback;

            var now = TimeControl.CurrentTime;
            // 결과화면에서 뒤로가기 버튼으로 빠져나옴 or 타이틀에서 백버튼이나 터치로 넘어왔고 리그 보상 기간이 끝났으면 
			if (ViewControl.IsEscapeResult || ViewControl.IsEscapeTitle && !LeagueControl.IsReward(now))
			{
				Instance.Start();
			}
			else
			{
				Instance.Complete();
			}
		}

		static public void Close()
		{
			Instance = null;
		}

		private void Start()
		{
			LoadingIndicator.Active();
			LeagueControl.TakeLeagueGiftAll((result, array) =>
			{
				LoadingIndicator.Complete();

				switch (result)
				{
					// On any other result no popup is shown and the flow completes directly.
					case API_RESULT.Ok:
						{
							OpenTakeHeadphonePopup(array);
						}
						break;
					default:
						{
							Complete();
						}
						break;
				}

				return;
			});
		}

		private void Complete()
		{
			// Reset here so the flag does not make a later Open take this path again unless it is
			// set anew.
			if (ViewControl.IsEscapeResult)
			{
				ViewControl.IsEscapeResult = false;
			}

			if (completeCallback != null)
			{
				completeCallback();
			}
			completeCallback = null;
		}

		private void OpenTakeHeadphonePopup(List<LeagueControl.LeagueTakeHeadphone> array)
		{
			// A null or empty list completes without opening any popup.
			if (array != null && 0 < array.Count)
			{
				List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> paths = new List<Ext.Unity3D.Cdn.WWWFile.DownloadPath>();
				for (int i = 0; i < array.Count; i++)
				{
					paths.Add(array[i].ProfilePath);
				}

				LoadingIndicator.Active();
				// Profile images are loaded before the first popup opens, so each popup can show
				// its giver's picture.
				AssetControl.PreloadTexture(paths, () =>
				{
					LoadingIndicator.Complete();

					CoroutineTaskManager.AddTask(OnTask(array, () =>
					{
						Complete();
					}));
				});
			}
			else
			{
				Complete();
			}
		}

		private IEnumerator OnTask(List<LeagueControl.LeagueTakeHeadphone> array, Action callback)
		{
			// One WaitForEndOfFrame object is reused for every yield.
			WaitForEndOfFrame wfef = new WaitForEndOfFrame();

			TakeHeadphonePopup.Params p = new TakeHeadphonePopup.Params();
			p.icon = LocaleControl.GetString(120401001);
			p.title = LocaleControl.GetString(120402001);
			p.btnOkText = LocaleControl.GetString(120404001);
			// The same params object is reused for every gift. The headphone count stays 1, and
			// the message, profile and nickname are overwritten on each pass.
			p.headphone = 1;

			for (int i = 0; i < array.Count; i++)
			{
				// A new flag on each pass, captured by that popup's close callback. The loop
				// yields every frame until the popup closes, so the next popup opens only after
				// the previous one has closed.
				bool isWait = true;
				p.message = string.Format(LocaleControl.GetString(120403001), array[i].Nickname);
				p.profilePath = array[i].ProfilePath;
				p.nickname = array[i].Nickname;
				Popup.Open("Custom/Popup_Take_Headphone", p, (pop, btn) =>
				{
					isWait = false;
				});

				while (isWait)
				{
					yield return wfef;
				}
			}

			if (callback != null)
			{
				callback();
			}
		}
	}
}
