/*
 * Shows the update notice popup through a lazily created single instance and reports the outcome
 * through a one-shot callback. `Open` refreshes the display list. The callback gets false without
 * any popup when the open isn't forced or the notice data isn't valid. Otherwise the notice images
 * are preloaded behind the loading indicator, and the callback gets true once the popup closes.
 */
using UnityEngine;

using System.Collections.Generic;


using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.contents;

//------------------------------------------------------------
// UpdateNoticeAssist.
//------------------------------------------------------------
namespace com.quaretra.project.app.scene
{
	public class UpdateNoticeAssist
	{
		//------------------------------------------------------
		// delegate.
		//------------------------------------------------------
		public delegate void CompleteCallback(bool isOk);

		//------------------------------------------------------
		// variables.
		//------------------------------------------------------
		private CompleteCallback completeCallback;

		//------------------------------------------------------
		// instance singleton.
		//------------------------------------------------------
		private static UpdateNoticeAssist Instance = null;

		//------------------------------------------------------
		// static functions.
		//------------------------------------------------------
		public static void
		Open(
			bool isForce,
			CompleteCallback callback = null)
		{
			if(Instance == null) {
				Instance = new UpdateNoticeAssist();
			}

			Instance.Start(
				isForce,
				callback);
		}

		public static void
		Close()
		{
			// Drops the instance, so the next `Open` creates a fresh one. A popup that is still
			// open keeps its own reference.
			Instance = null;
		}

		private void
		Complete(
			bool isOk)
		{
			// The callback is cleared after it runs, so repeated completions report at most once.
			if(completeCallback != null) {
				completeCallback(isOk);
				completeCallback = null;
			}
		}

		//------------------------------------------------------
		// user functions.
		//------------------------------------------------------
		private void
		Start(
			bool isForce,
			CompleteCallback callback)
		{
			// Opening again before completion replaces any pending callback.
			this.completeCallback = callback;

			// Refreshed before `IsValid` is checked, so validity reflects the current list.
			UpdateNoticeControl.UpdateDisplayList();

			if(isForce == false || UpdateNoticeControl.IsValid == false) {
				Complete(false);
				return;
			}

			OpenUpdateNoticePopup();
		}

		//------------------------------------------------------
		private void
		OpenUpdateNoticePopup()
		{
			UpdateNoticePopup.Params popupParams = new UpdateNoticePopup.Params();

			popupParams.icon = LocaleControl.GetString(127101001);
			popupParams.title = LocaleControl.GetString(127102001);
			popupParams.refreshTime = UpdateNoticeControl.RefreshTime;
			popupParams.pageJumpComplete = delegate(int pageIndex) {
				SoundFx.Play(AssetControl.SOUND_SLIDEGROUPLIST);
			};
			popupParams.cellParams = new List<view.sub.UpdateNoticeCellView.Params>();

			List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> dataList = new List<Ext.Unity3D.Cdn.WWWFile.DownloadPath>();
			// Builds one popup cell per displayed notice and collects each image path for
			// preloading.
			for(int i = 0; i < UpdateNoticeControl.DisplayList.Count; ++i) {
				UpdateNoticeControl.Data data = UpdateNoticeControl.DisplayList[i];

				popupParams.cellParams.Add(
					new view.sub.UpdateNoticeCellView.Params() {
						imagePath = data.ImagePath,
						header = data.Subject,
						description = data.Description,
					}
				);

				dataList.Add(data.ImagePath);
			}

			LoadingIndicator.Active();
			AssetControl.PreloadTexture(dataList, delegate {
				LoadingIndicator.Complete();

				Popup.Open("Custom/Popup_Update_Notice", popupParams, delegate (Popup pop, Popup.Result btn) {
					// Reports true whichever button closed the popup.
					Complete(true);
				});
			});
		}
	}
}
