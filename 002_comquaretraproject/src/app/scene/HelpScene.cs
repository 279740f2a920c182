/*
 * Downloads the help images for every entry in HelpControl.OrderList and shows a loading indicator
 * until all of them have reported back. It then displays the first tab. Each entry gets an Item
 * whose IsWait flag stays true until its coroutine, which loads paths one at a time, calls back.
 * Selecting a tab parses the tapped object's name as the index into these Items. Back returns to
 * the previous scene.
 */
using UnityEngine;
using UI = UnityEngine.UI;
using System;
using System.Collections.Generic;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.util;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.scene;
using Ext.Unity3D.Cdn;
using WWWFile = Ext.Unity3D.Cdn.WWWFile;

namespace com.quaretra.project.app.scene
{
	public class HelpScene : Scene
	{
		public enum STATE : int
		{
			Wait = 0,
			WaitDone,
			Menu,
		}

		HelpView sceneView;
		Dictionary<int, Item> helpItemList;
		int selectedIndex;

		protected override void OnOpen ()
		{
			BgmPlayer.PlaySingle (AssetControl.BGM_MAIN, true, 1f);
			sceneView = (HelpView)SceneViewComponent;
			sceneView.BindEvent (HelpView.EVENT.Select, (evt, arg) => {
				OnSelect ((GameObject)arg);
			});
			sceneView.PageJumpComplete = (int pageIndex) => {
				SoundFx.Play (AssetControl.SOUND_SLIDEGROUPLIST);
			};

			LoadingIndicator.Complete ();
			Fade.Close ();

			UI.Text[] menus = sceneView.TabMenuStateTexts;
			for (int i = 0; i < menus.Length; i++)
			{
				// Tab labels use consecutive locale ids, so tab i = 2 reads string 20905003.
				menus[i].text = LocaleControl.GetString (20905001 + i);
			}
			SetStateWait ();
		}

		protected override void OnClose ()
		{
			SceneControl.IsUpdateGC = true;
			helpItemList.Clear ();
			helpItemList = null;
			sceneView.RemoveEvent<int> (0);
		}

		protected override void OnBack ()
		{
			SoundFx.Play (AssetControl.SOUND_CLOSE);
			LoadingIndicator.Active ();
			SceneControl.OpenScene (SceneControl.PrevSceneId);
		}

		void SetStateWait ()
		{
			SetState (STATE.Wait);

			// Items are keyed by their order index, which is the same index a tab name must parse
			// to.
			helpItemList = new Dictionary<int, Item> ();

			for (int i = 0; i < HelpControl.OrderList.Count; i++)
			{
				Item item = new Item ();
				item.IsWait = true;
				helpItemList.Add (i, item);

				// A null result becomes an empty list. The coroutine then skips its loop and
				// clears IsWait at once.
				List<WWWFile.DownloadPath> paths = HelpControl.FindImages (i, LocaleControl.LanguageBuiltInType) ?? new List<WWWFile.DownloadPath> ();
				CoroutineTaskManager.AddTask (PreloadTexture (item, paths, (h) => {
					h.IsWait = false;
				}));
			}

			LoadingIndicator.Active ();

			AddStateTask (() => {
				// 모든 텍스쳐가 다운로드가 될 때 까지 반복.
				Dictionary<int, Item>.Enumerator e = helpItemList.GetEnumerator ();
				// Any Item still waiting makes the task return early. With an empty OrderList, it
				// proceeds straight to the menu.
				while (e.MoveNext ())
				{
					Item i = e.Current.Value;
					if (i.IsWait == true)
					{
						return;
					}
				}

				LoadingIndicator.Complete ();
				SetStateWaitDone ();
			});
		}

		void SetStateWaitDone ()
		{
			SetState (STATE.WaitDone);
			SetStateMenu (0);
		}

		void SetStateMenu (int index)
		{
			SetState (STATE.Menu);
			selectedIndex = index;

			Item item;
			// An index with no Item still updates selectedIndex but leaves the previously shown
			// images in place.
			if (helpItemList.TryGetValue (index, out item))
			{
				sceneView.SetData (item.Textures);
			}
		}

		void OnSelect (GameObject go)
		{
			// The tapped object's name must be an integer, or int.Parse throws. Tapping the
			// current tab does nothing.
			int index = int.Parse (go.name);
			if (index != selectedIndex)
			{
				SoundFx.Play (AssetControl.SOUND_SELECT);
				SetStateMenu (index);
			}
		}

		System.Collections.IEnumerator PreloadTexture (Item item, List<WWWFile.DownloadPath> pathList, System.Action<Item> callback)
		{
			var wfef = new WaitForEndOfFrame ();
			foreach (WWWFile.DownloadPath path in pathList)
			{
				// Here isWait turns true when the load callback runs, meaning this path is
				// finished. Failed loads also set it, so a failure drops that image without
				// stalling the loop.
				bool isWait = false;
				item.SaveResults.Add (
				                          WWWFile.LoadFrom_File_or_Location (
				                              WWWFile.TYPE.IMAGE,
				                              path.FilePath (),
				                              path.Version (),
				                              path.Locations (),
				                              16u,
				                              WWWFile.ORDER.LAST,
				                              ret => {
															if (ret.Value.IsSucceed == true)
															{
																item.Textures.Add (ret.Value.Texture);
															}
															isWait = true;
															return;
				                              	}
				                          )
				                      );

				// Waiting here means the next path is requested only after the previous one's
				// callback has run.
				while (isWait == false)
				{
					yield return wfef;
				}
			}

			if (callback != null)
			{
				callback (item);
			}
		}

		#region DATA
		class Item
		{
			/// <summary>
			/// SaveResults keeps the value returned by each load request. Textures holds only the
			/// successful images, in load order.
			/// </summary>
			public List<WWWFile.Result> SaveResults;
			public List<Texture2D> Textures;
			public bool IsWait;
			public Item ()
			{
				SaveResults = new List<WWWFile.Result> ();
				Textures = new List<Texture2D> ();
			}
		}
		#endregion
	}
}
