using System;
using System.Collections.Generic;
using UnityEngine;
using Ext.Unity3D.Cdn;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;

//------------------------------------------------------------
// HelpAssist.
//------------------------------------------------------------
namespace com.quaretra.project.app.scene
{
	/// <summary>
	/// Shows a screen's help (its full-size help pictures, HelpControl.FindFullImages) one picture a popup, the first
	/// time the player comes to that screen, then calls back. A help once seen is remembered on the device
	/// (PlayerPrefs), so later visits call back at once.
	/// </summary>
	public class HelpAssist
	{
		//------------------------------------------------------
		// variables.
		//------------------------------------------------------
		private const string PREFS_KEY = "HelpAssist.";

		private string prefsKey;
		private List<WWWFile.DownloadPath> pathList;
		private int pageIndex;
		private Action completeCallback;

		//------------------------------------------------------
		// instance singleton.
		//------------------------------------------------------
		private static HelpAssist Instance = null;

		//------------------------------------------------------
		// static functions.
		//------------------------------------------------------
		public static void
		Open(
			HelpControl.STATE state,
			Action callback)
		{
			Instance = new HelpAssist();
			Instance.Start(state, callback);
		}

		public static void
		Close()
		{
			// A picture still loading, or a popup still open, finds itself no longer the instance and stops there.
			Instance = null;
		}

		//------------------------------------------------------
		// user functions.
		//------------------------------------------------------
		private void
		Start(
			HelpControl.STATE state,
			Action callback)
		{
			completeCallback = callback;
			prefsKey = PREFS_KEY + state;

			if(PlayerPrefs.GetInt(prefsKey, 0) != 0) {
				Complete();
				return;
			}

			// No pictures for this screen or language: nothing to show.
			pathList = HelpControl.FindFullImages(state, LocaleControl.LanguageBuiltInType) ?? new List<WWWFile.DownloadPath>();
			pageIndex = 0;
			OpenPage();
		}

		private void
		Complete()
		{
			if(completeCallback != null) {
				completeCallback();
				completeCallback = null;
			}
		}

		//------------------------------------------------------
		private void
		OpenPage()
		{
			if(pageIndex >= pathList.Count) {
				PlayerPrefs.SetInt(prefsKey, 1);
				Complete();
				return;
			}

			WWWFile.DownloadPath path = pathList[pageIndex];
			LoadingIndicator.Active();
			WWWFile.LoadFrom_File_or_Location(
				WWWFile.TYPE.IMAGE,
				path.FilePath(),
				path.Version(),
				path.Locations(),
				16u,
				WWWFile.ORDER.LAST,
				ret => {
					LoadingIndicator.Complete();
					if(this != Instance) {
						return;
					}

					// A picture that failed to load still opens its page, without the picture.
					Popup.Params popupParams = new Popup.Params();
					popupParams.useBtnX = true;
					popupParams.imageTexture = ret.Value.IsSucceed ? ret.Value.Texture : null;
					popupParams.imageTextureNativeSize = true;
					Popup.Open("System/Popup_Full_Image", popupParams, delegate (Popup pop, Popup.Result btn) {
						if(this != Instance) {
							return;
						}
						++pageIndex;
						OpenPage();
					});
				});
		}
	}
}
