/*
 * Lets the player pick a profile image from the artists flagged IsProfileImage, starting from the
 * artist whose code is passed in. Start builds that list and wires item creation, selection and,
 * when cancellable, a restore entry into the ChangeProfilePopup params. It preloads every listed
 * image behind the loading indicator and opens the popup only after that. Confirming sends the
 * chosen artist to UserControl.ChangeProfileImage, and Complete reports success with the new code.
 * Cancelling, or a failed request, reports failure with the code given to Open. One shared
 * instance is reused until Close clears it.
 */
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.view.sub;
using Ext.String;
using Ext.Unity3D;
using Ext.Unity3D.Cdn;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.quaretra.project.app.scene
{
	public class ChangeProfileAssist
	{
		public delegate void CompleteCallback(bool isOk, short code);

		private ChangeProfileAssist.CompleteCallback completeCallback;
		/// <summary>
		/// Code passed to the latest Open, returned to the caller whenever the change does not go
		/// through.
		/// </summary>
		private short prevArtistCode;

		private static ChangeProfileAssist Instance = null;

		public static void Open(short code, bool isCancellable, ChangeProfileAssist.CompleteCallback callback = null)
		{
			if (ChangeProfileAssist.Instance == null)
			{
				ChangeProfileAssist.Instance = new ChangeProfileAssist();
			}
			ChangeProfileAssist.Instance.Start(code, isCancellable, callback);
		}

		public static void Close()
		{
			ChangeProfileAssist.Instance = null;
		}

		private void Complete(bool isOk, short code)
		{
			ChangeProfileAssist.CompleteCallback completeCallback = this.completeCallback;
			if (completeCallback != null)
			{
				completeCallback(isOk, code);
			}
			this.completeCallback = null;
		}

		private void Start(short code, bool isCancellable, ChangeProfileAssist.CompleteCallback callback)
		{
			this.prevArtistCode = code;
			this.completeCallback = callback;
			ChangeProfilePopup.Params param = new ChangeProfilePopup.Params();
			param.icon = LocaleControl.GetString(40501001);
			param.title = LocaleControl.GetString(40502001);
			param.message = LocaleControl.GetString(40503001);
			param.btnOkText = LocaleControl.GetString(40504001);
			param.btnCancelText = LocaleControl.GetString(40504002);
			param.useBtnX = isCancellable;
			param.backBtnLock = !isCancellable;
			param.isCancellable = isCancellable;

			List<ArtistControl.Data> artistDataList = new List<ArtistControl.Data>();
			foreach (var pair in ArtistControl.Map)
			{
				var data = pair.Value;
				if (!data.IsProfileImage)
				{
					continue;
				}
				artistDataList.Add(data);
			}
			ArtistControl.Data artistData = ArtistControl.Find(code);
			param.itemCount = artistDataList.Count;
			// This is -1 when the code matches no artist, and also when the matched artist lacks a
			// profile image and so is not in the list; the popup then starts with nothing
			// selected.
			param.selectedIndex = ((artistData == null) ? -1 : artistDataList.IndexOf(artistData));
			param.createItemCallback = delegate (ChangeProfilePopup pop, int index, GameObject go)
			{
				Profile face = go.FindComponent<Profile>("Profile/Profile");
				if (face != null)
				{
					face.UpdateFace(artistDataList[index].ProfileImagePath);
				}
			};
			param.selectCallback = delegate (ChangeProfilePopup pop, int index, GameObject go)
			{
				SoundFx.Play(AssetControl.SOUND_SELECT);
				if (go != null)
				{
					go.FindObject("Select").SetActive(true);
				}
				if (isCancellable)
				{
					// The restore entry is marked only while the chosen index is the one that was
					// current when the popup opened.
					pop.Restore.transform.FindObject("Select").SetActive(index == param.selectedIndex);
				}
				// OK is enabled for a real item index and disabled for -1, which means nothing is
				// selected.
				pop.BtnOkEnable = (index != -1);
			};
			param.deselectCallback = delegate (ChangeProfilePopup pop, int index, GameObject go)
			{
				if (go != null)
				{
					go.FindObject("Select").SetActive(false);
				}
				pop.BtnOkEnable = (index != -1);
			};
			// Only a cancellable popup gets the restore entry. It shows the current image, or an
			// empty face when the code matched no artist, and pressing it reselects the starting
			// index.
			if (isCancellable)
			{
				param.useRestore = true;
				param.createRestoreCallback = delegate (ChangeProfilePopup pop, GameObject go)
				{
					Profile face = go.FindComponent<Profile>("Profile/Profile");
					if (face != null)
					{
						if (artistData != null)
						{
							face.UpdateFace(artistData.ProfileImagePath);
						}
						else
						{
							face.UpdateFace(null);
						}
					}
				};
				param.restoreCallback = delegate (ChangeProfilePopup pop, GameObject go)
				{
					SoundFx.Play(AssetControl.SOUND_SELECT);
					pop.SelectedIndex = param.selectedIndex;
				};
			}

			List<WWWFile.DownloadPath> texturePaths = new List<WWWFile.DownloadPath>();
			for (int i = 0; i < artistDataList.Count; i++)
			{
				texturePaths.Add(artistDataList[i].ProfileImagePath);
			}
			LoadingIndicator.Active();
			// The popup is opened from the preload callback, so the list's images have been
			// preloaded before any item is created.
			AssetControl.PreloadTexture(texturePaths, delegate
			{
				LoadingIndicator.Complete();
				Popup.Open("Custom/Popup_Info_ChangeProfile", param, delegate (Popup pop, Popup.Result btn)
				{
					if (btn.isOk)
					{
						ChangeProfilePopup changeProfilePopup = (ChangeProfilePopup)pop;
						int selectedIndex = changeProfilePopup.SelectedIndex;
						// SelectedIndex indexes the same filtered list the items were built from,
						// so it maps straight back to an artist.
						this.RequestChangeProfile(artistDataList[selectedIndex]);
					}
					else
					{
						this.Complete(false, this.prevArtistCode);
					}
				}, null);
			});
		}

		private void RequestChangeProfile(ArtistControl.Data artistData)
		{
			LoadingIndicator.Active();
			UserControl.ChangeProfileImage(artistData, delegate (API_RESULT result)
			{
				LoadingIndicator.Complete();
				// On any result other than Ok the callback reports failure with the previous code.
				if (result == API_RESULT.Ok)
				{
					this.Complete(true, artistData.Code);
				}
				else
				{
					this.Complete(false, this.prevArtistCode);
				}
			});
		}
	}
}
