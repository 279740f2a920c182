/*
 * Runs the card book screen, which shows either the player's own book or another person's
 * (`CardBookControl.SharedInfo.Person` set), and reads all of its data from that shared info.
 * `OnOpen` binds view and broadcast handlers, keeps the view hidden and starts a chain of states:
 * special store, help, data loading, texture preload for the visible group cells, and finally
 * showing the view. Every tap on a group, the best book or the all-card button first preloads
 * textures behind the loading indicator, then opens a popup that refreshes the list when it
 * closes. `OnClose` unbinds what `OnOpen` bound, and `OnBack` returns to the scene remembered in
 * the static `prevSceneId`.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Ext.Event;
using Ext.Unity3D;
using Ext.Unity3D.Cdn;

using com.quaretra.project.client.model.type;

using com.quaretra.project.app.view;
using com.quaretra.project.app.view.scene;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.view.sub;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.control.based;

using DownloadPath = Ext.Unity3D.Cdn.WWWFile.DownloadPath;

//------------------------------------------------------------
// CardBookScene.
//------------------------------------------------------------
namespace com.quaretra.project.app.scene
{
	public class CardBookScene : Scene
	{
		//------------------------------------------------------
		// enums.
		//------------------------------------------------------
		public enum STATE
		{
			SpecialStore,
			LoadingData,
			Help,
			Wait,
			WaitDone,
		}

		//------------------------------------------------------
		// instance.
		//------------------------------------------------------
		private CardBookView sceneView;
		/// <summary>
		/// Static so it survives a trip to the Inventory scene and back; because `OnOpen` skips
		/// updating it when arriving from Inventory, Back still returns to the scene that was open
		/// before the card book.
		/// </summary>
		private static SceneControl.SCENE_TYPE prevSceneId;

		//------------------------------------------------------
		// override functions.
		//------------------------------------------------------
		protected override void
		OnOpen()
		{
			Capabilities.Add("topView", null);

			BgmPlayer.PlaySingle(AssetControl.BGM_MAIN, true, 1.0f, true);
			// The broadcast's bool arrives as `RefreshGroup`'s `isReload`. `OnClose` must remove
			// the same method from the same channel, or the handler would keep firing after this
			// scene has closed.
			BroadcastTunnel<string, bool>.Add("com.quaretra.cardbook.card.new", RefreshGroup);

			this.sceneView = (CardBookView)this.SceneViewComponent;

			sceneView.BindEvent<CardBookView.EVENT>(CardBookView.EVENT.Inventory, delegate(int evt, object go) {
				OnInventory();
			});
			sceneView.BindEvent<CardBookView.EVENT>(CardBookView.EVENT.AllCard, delegate(int evt, object go) {
				OnAllCard();
			});
			sceneView.BindEvent<CardBookView.EVENT>(CardBookView.EVENT.BestCardBook, delegate(int evt, object go) {
				OnBestCardBook();
			});
			// Each group cell raises `Item` with its own `GameObject`, whose name `OnGroupItem`
			// parses as the list index.
			sceneView.GroupView.BindEvent<CardBookGroupView.EVENT>(CardBookGroupView.EVENT.Item, delegate(int evt, object arg) {
				OnGroupItem((GameObject)arg);
			});

			sceneView.BtnAllCard.Text = LocaleControl.GetString(180904001);
			sceneView.BtnInventory.Text = LocaleControl.GetString(181001001);

			// Entering from Inventory keeps the older value, so the card book to inventory to card
			// book round trip does not make Back loop into Inventory.
			if(SceneControl.PrevSceneId != SceneControl.SCENE_TYPE.Inventory) {
				CardBookScene.prevSceneId = SceneControl.PrevSceneId;
			}

			LoadingIndicator.Complete();
			Fade.Close();

			// Stays hidden until `SetStateWaitDone` shows it, after the emblem textures for the
			// visible cells have loaded.
			sceneView.Hide();

			// Starts the chain SpecialStore → Help → LoadingData → Wait → WaitDone; each step
			// advances from the previous step's completion callback.
			SetStateSpecialStore();
		}

		protected override void
		OnClose()
		{
			SceneControl.IsUpdateGC = true;
			HelpAssist.Close();

			BroadcastTunnel<string, bool>.Remove("com.quaretra.cardbook.card.new", RefreshGroup);

			sceneView.RemoveEvent<CardBookView.EVENT>(CardBookView.EVENT.Inventory);
			sceneView.RemoveEvent<CardBookView.EVENT>(CardBookView.EVENT.AllCard);
			sceneView.RemoveEvent<CardBookView.EVENT>(CardBookView.EVENT.BestCardBook);
			sceneView.GroupView.RemoveEvent<CardBookGroupView.EVENT>(CardBookGroupView.EVENT.Item);
		}

		protected override void
		OnBack()
		{
			SoundFx.Play(AssetControl.SOUND_CLOSE);

			// New marks are cleared only when viewing the player's own book; another person's book
			// leaves them untouched.
			CardBookControl.Info info = CardBookControl.SharedInfo;
			if(info.Person == null) {
				// 今見たクリアファイルは、NewMarkを消す.
				for(int i = 0; i < info.GroupList.Count; ++i) {
					CardBookControl.GroupItem group = info.GroupList[i];
					if(group == null) continue;

					group.HideNew();
				}
				// Runs after all groups have had `HideNew` called, so the overall new-mark check
				// sees the cleared state.
				CardBookControl.CheckNewMark();
			}

			// Keeps the indicator on through the scene switch; the next scene is expected to
			// complete it, as `OnOpen` does here.
			LoadingIndicator.Active();
			SetStateOpenScene(CardBookScene.prevSceneId, null, null);
		}

		//------------------------------------------------------
		// user functions.
		//------------------------------------------------------
		private void
		SetStateSpecialStore()
		{
			SetState(CardBookScene.STATE.SpecialStore);

			// Counts an entry into the card book before the special store assist opens.
			SpecialStoreControl.Increase(PrintSight.CARD_BOOK, ActionType.ENTRY);
			SpecialStoreAssist.Open(delegate() {
				// The chain continues only when the special store assist calls back.
				SetStateHelp();
			}, false);
		}

		private void
		SetStateHelp()
		{
			SetState(CardBookScene.STATE.Help);

			HelpAssist.Open(HelpControl.STATE.CardBook, delegate {
				SetStateLoadingData();
			});
		}

		private void
		SetStateLoadingData()
		{
			SetState(CardBookScene.STATE.LoadingData);

			// Builds the group list synchronously, so the scroller's visible range is set before
			// `SetStateWait` reads it.
			RefreshGroup();

			SetStateWait();
		}

		private void
		SetStateWait()
		{
			SetState(CardBookScene.STATE.Wait);

			CardBookControl.Info info = CardBookControl.SharedInfo;

			List<DownloadPath> dataList = new List<DownloadPath>();
			// Walks the visible cells in a do-while from `StartDataIndex` up to but excluding
			// `EndDataIndex`, wrapping at `NumberOfCells`. For example, start 8, end 2 and 10
			// cells visits 8, 9, 0, 1. With zero cells the index is forced to 0.
			if(0 < info.GroupList.Count) {
				// group.
				int index = sceneView.GroupView.Scroller.StartDataIndex;
				int last = sceneView.GroupView.Scroller.EndDataIndex;
				int maxCellCount = sceneView.GroupView.Scroller.NumberOfCells;
				do {
					CardBookControl.GroupItem group = info.GroupList[index];
					if(group != null) {
						// `AddPathSafe` is used instead of a plain `Add`, so only emblem paths
						// that pass `AssetControl`'s own check go into the preload list.
						AssetControl.AddPathSafe(dataList, group.Data.EmblemImagePath);
					}

					++index;
					index = (maxCellCount != 0)? index % maxCellCount : 0;
				} while(index != last);
			}

			LoadingIndicator.Active();
			AssetControl.PreloadTexture(dataList, delegate() {
				LoadingIndicator.Complete();
				SetStateWaitDone();
			});
		}

		private void
		SetStateWaitDone()
		{
			SetState(CardBookScene.STATE.WaitDone);

			this.sceneView.Show();

			// Plays the view's intro animation from the start, now that it is visible.
			UnityExtension.ForcePlay(sceneView.Anim, true);
		}

		//------------------------------------------------------
		private void
		RefreshGroup(bool isReload = true)
		{
			// A reload rebinds the item count and the per-cell factory. Without a reload, only the
			// existing cells are redrawn; that path runs after the detail popup closes, when the
			// list's length has not changed.
			if(isReload == true) {
				CardBookControl.Info info = CardBookControl.SharedInfo;
				bool isMe = (info.Person == null);
				sceneView.GroupView.SetItemSetting(
					info.GroupList.Count,
					(CardBookGroupCellView view, int index) => {
						// Passing `view.GetParam()` as `shared` makes `GetGroupCellViewData`
						// overwrite the cell's existing param object instead of allocating a new
						// one. Because the lambda reads `info.GroupList` when each cell is drawn,
						// it reads the list at that moment.
						return GetGroupCellViewData(isMe, info.GroupList[index], view.GetParam());
					}
				);
			} else {
				sceneView.GroupView.Refresh();
			}

			// The header, best book, collection count and inventory button are refreshed on both
			// paths, so they follow the same data as the list.
			RefreshOthers();
			RefreshBestCardBook();
			RefreshCollection();
			RefreshInventory();
		}

		//------------------------------------------------------
		private void
		RefreshOthers()
		{
			CardBookControl.Info info = CardBookControl.SharedInfo;
			if(info.Person == null) {
				// me.
				sceneView.Header.gameObject.SetActive(true);
				sceneView.OthersBase.gameObject.SetActive(false);
			} else {
				// Others.
				sceneView.Header.gameObject.SetActive(false);
				sceneView.OthersBase.gameObject.SetActive(true);

				// others header.
				DownloadPath path = ViewControl.ToProfilePath(info.Person.ProfileArtistCode);
				string header = LocaleControl.GetString(181101001);
				sceneView.SetOthers(path, header, info.Person.Name);
			}
		}

		//------------------------------------------------------
		private void
		RefreshBestCardBook()
		{
			CardBookControl.Info info = CardBookControl.SharedInfo;
			if(info != null) {
				bool isMe = (info.Person == null);

				string bestCardBookMessage = LocaleControl.GetString(180601001);
				string bestCardBookName = LocaleControl.GetString(180701001);

				// status.
				CardBookStatusView.Param barParams = new CardBookStatusView.Param();

				// best book set.
				CardBookControl.GroupItem best = info.BestCardBook;
				// With no best book, the placeholder name string stays and the status bar shows
				// grade NON, gauge 0, level 0, and is not at max level.
				if(best != null) {
					bestCardBookName = best.Data.Name;

					// `GetGrade` takes `isMe`, so the same group can report a different grade in
					// another person's book.
					CardGrade grade = best.GetGrade(isMe);
					barParams.grade = (int)grade;
					barParams.gauge = best.Gauge;
					barParams.isRGrade = (grade == CardGrade.R);
					barParams.level = best.Level;
					barParams.isMaxLevel = best.IsMaxLevel;
				}
				// no book.
				else {
					barParams.grade = (int)CardGrade.NON;
					barParams.gauge = 0.0f;
					barParams.isRGrade = false;
					barParams.level = 0;
					barParams.isMaxLevel = false;
				}

				sceneView.SetBest(
					bestCardBookMessage,
					bestCardBookName,
					barParams);
			}
		}

		//------------------------------------------------------
		private void
		RefreshCollection()
		{
			string collectionMessage = LocaleControl.GetString(180801001);
			string cardCountFormat = LocaleControl.GetString(180802001);

			int collectCount = CardBookControl.SharedInfo.Count;
			int allCount = CardBookControl.SharedInfo.MaxCount;

			sceneView.SetCollection(
				collectionMessage,
				cardCountFormat,
				collectCount,
				allCount);
		}

		//------------------------------------------------------
		private void
		RefreshInventory()
		{
			CardBookControl.Info info = CardBookControl.SharedInfo;
			// The inventory button can only be used in the player's own book.
			if(info.Person == null) {
				// Me.
				sceneView.BtnInventory.Interactable = true;
			} else {
				// Others.
				sceneView.BtnInventory.Interactable = false;
			}
		}

		//------------------------------------------------------
		// event handler.
		//------------------------------------------------------
		private void
		OnInventory()
		{
			SoundFx.Play(AssetControl.SOUND_SELECT);

			CardBookControl.Info info = CardBookControl.SharedInfo;
			// Preselects the best book's group so the Inventory scene opens on it; with no best
			// book, `SelectedGroupCode` is left as it was.
			if(info != null && info.BestCardBook != null) {
				InventoryControl.SelectedGroupCode = info.BestCardBook.Data.Code;
			}

			LoadingIndicator.Active();
			SetStateOpenScene(SceneControl.SCENE_TYPE.Inventory, null, null);
		}

		//------------------------------------------------------
		// all card list event handler.
		//------------------------------------------------------
		private void
		OnAllCard()
		{
			SoundFx.Play(AssetControl.SOUND_SELECT);

			CardBookControl.Info info = CardBookControl.SharedInfo;

			// texturePath.
			List<DownloadPath> dataList = new List<DownloadPath>();
			// Texture paths from every non-null group are gathered first, so the popup opens only
			// after all of its card images have loaded.
			for(int i = 0; i < info.GroupList.Count; ++i) {
				CardBookControl.GroupItem group = info.GroupList[i];
				if(group == null) continue;

				group.ExtractTexturePath(dataList);
			}

			bool isMe = (info.Person == null);
			LoadingIndicator.Active();
			AssetControl.PreloadTexture(dataList, delegate() {
				LoadingIndicator.Complete();
				CardBookAllPopup.Params popupParams = new CardBookAllPopup.Params();

				popupParams.icon = LocaleControl.GetString(181301001);
				popupParams.title = LocaleControl.GetString(181302001);
				// The first placeholder in the message is the collected count and the second is
				// the total; for example, 37 and 120 fill in as 37 then 120.
				popupParams.message = string.Format(LocaleControl.GetString(180501001), info.Count, info.MaxCount);
				popupParams.allCount = info.GroupList.Count;
				// The popup calls this for each row index. The callback fills the cell's own param
				// with the group name, its count string, and one card entry per card across all of
				// its non-null themes.
				popupParams.eventCallback = delegate(CardBookAllCellView view, int index) {
					CardBookControl.GroupItem group = info.GroupList[index];
					CardBookAllCellView.Param cellParams = view.GetParam();
					cellParams.groupName = group.Data.Name;
					cellParams.cardCount = string.Format(LocaleControl.GetString(180802001), group.Count, group.MaxCount);
					cellParams.cardParam = new List<CardCollectionView.Params>();
			
					for(int referIndex = 0; referIndex < group.ThemeList.Count; ++referIndex) {
						CardBookControl.ThemeItem theme = group.ThemeList[referIndex];
						if(theme == null) continue;

						for(int cardIndex = 0; cardIndex < theme.CardList.Count; ++cardIndex) {
							CardBookControl.CardItem card = theme.CardList[cardIndex];
							cellParams.cardParam.Add(GetCollectionCardViewData(card, isMe));
						}
					}

					return cellParams;
				};
				// Holds the `MaxCount` of each non-null group in list order.
				popupParams.cardCountByGroupList = new List<int>();
				for(int i = 0; i < info.GroupList.Count; ++i) {
					CardBookControl.GroupItem group = info.GroupList[i];
					if(group == null) continue;

					popupParams.cardCountByGroupList.Add(group.MaxCount);
				}
				// Hides the popup while the card pack store is open, then shows and refreshes it
				// when the store closes, so new cards appear.
				popupParams.onClickEventHandler = delegate(CardBookAllPopup popup, CardCollectionView view, int index) {
					SoundFx.Play(AssetControl.SOUND_SELECT);
					TapjoyControl.TrackEvent("04_flow", "shopCard", "cardBook", null, "quantity", 1L, null, 0L, null, 0L);

					popup.Hide();
					StoreAssist.Open(
						StorePopup.TYPE.CardPack,
						delegate() {
							popup.Show();
							popup.Refresh();
						});
				};

				// No close handling is needed here because this popup does not change the book's
				// new marks.
				Popup.Open("Custom/Popup_CardBook_All", popupParams, delegate(Popup pop, Popup.Result btn) {});
			});
		}

		//------------------------------------------------------
		// 「最も集めたクリアファイル」event handler.
		//------------------------------------------------------
		private void
		OnBestCardBook()
		{
			SoundFx.Play(AssetControl.SOUND_SELECT);

			CardBookControl.Info info = CardBookControl.SharedInfo;
			// Does nothing beyond the tap sound when there is no best book.
			if(info.BestCardBook == null) return;

			OpenDetailPopup(info.BestCardBook, (info.Person == null));
		}
		
		//------------------------------------------------------
		// group item.
		//------------------------------------------------------
		private void
		OnGroupItem(GameObject go)
		{
			try {
				if(go != null) {
					// The cell's name is its index in `GroupList`, so a name of "3" opens group 3.
					// A name that is not a number, or an index out of range, is caught and logged.
					int index = int.Parse(go.name);
					CardBookControl.Info info = CardBookControl.SharedInfo;
					CardBookControl.GroupItem group = info.GroupList[index];
					if(group != null) {
						SoundFx.Play(AssetControl.SOUND_SELECT);
						OpenDetailPopup(group, (info.Person == null));
					}
				}
			} catch(Exception e) {
				Debug.LogError(e.ToString());
			}
		}

		//------------------------------------------------------
		// get grade & open detail popup.
		//------------------------------------------------------
		private void
		OpenDetailPopup(
			CardBookControl.GroupItem group,
			bool isMe)
		{
			// texturePath.
			List<DownloadPath> dataList = new List<DownloadPath>();
			group.ExtractTexturePath(dataList);

			LoadingIndicator.Active();
			AssetControl.PreloadTexture(dataList, delegate() {
				LoadingIndicator.Complete();
				CardGrade grade = group.GetGrade(isMe);
				CardBookDetailPopup.Params popupParams = new CardBookDetailPopup.Params();

				popupParams.emblemPath = group.Data.EmblemImagePath;
				popupParams.groupName = group.Data.Name;
				popupParams.gauge = group.Gauge;
				popupParams.grade = (int)grade;
				popupParams.isRGrade = (grade == CardGrade.R);
				popupParams.gradeNext = (int)group.GradeNext;
				popupParams.level = group.Level;
				popupParams.isMaxLevel = group.IsMaxLevel;
				// Shows progress toward the next point threshold, for example "12 / 20".
				popupParams.count = string.Format("{0} / {1}", group.Point, group.NextPoint);
				popupParams.themeCount = group.ThemeList.Count;
				popupParams.memberCount = group.Data.MemberCount;
				popupParams.eventCallback = delegate(CardBookDetailCellView view, int index) {
					CardBookControl.ThemeItem theme = group.ThemeList[index];
					CardBookDetailCellView.Param cellParams = view.GetParam();
					cellParams.themePath = theme.Data.LargeNameImagePath;
					cellParams.isUpdated = theme.IsUpdated;
					cellParams.cardParam = new List<CardCollectionView.Params>();
					// Draws a separator under every theme except the last; with 3 themes, rows 0
					// and 1 get a line and row 2 does not.
					cellParams.isLineVisible = (index < group.ThemeList.Count - 1);
					cellParams.isMe = isMe;

					for(int cardIndex = 0; cardIndex < theme.CardList.Count; ++cardIndex) {
						CardBookControl.CardItem card = theme.CardList[cardIndex];
						cellParams.cardParam.Add(GetCollectionCardViewData(card, isMe));
					}

					return cellParams;
				};
				popupParams.onClickEventHandler = delegate(CardBookDetailPopup popup, CardCollectionView view) {
					SoundFx.Play(AssetControl.SOUND_SELECT);
					TapjoyControl.TrackEvent("04_flow", "shopCard", "cardBook", null, "quantity", 1L, null, 0L, null, 0L);

					popup.Hide();
					StoreAssist.Open(
						StorePopup.TYPE.CardPack,
						delegate() {
							popup.Show();
							popup.Refresh();
						});
				};
				// The receipt button shows a coming-soon notice, and the detail popup comes back
				// once that notice closes.
				popupParams.onClickReciptCallback = delegate(CardBookDetailPopup popup) {
					SoundFx.Play(AssetControl.SOUND_SELECT);
					popup.Hide();
					OpenComingSoonPopup(delegate() {
						popup.Show();
					});
				};

				Popup.Open("Custom/Popup_CardBook_Detail", popupParams, delegate(Popup pop, Popup.Result btn) {
					// Closing the detail popup clears this group's new mark only in the player's
					// own book. The list is then redrawn without a reload so the mark and status
					// update in place.
					if(isMe == true) {
						group.HideNew();
						CardBookControl.CheckNewMark();
					}
					RefreshGroup(false);
				});
			});
		}

		//------------------------------------------------------
		// comming soon popup.
		//------------------------------------------------------
		private void
		OpenComingSoonPopup(Action callback)
		{
			Popup.Params popupParams = new Popup.Params();

			popupParams.icon = LocaleControl.GetString(180201001);
			popupParams.title = LocaleControl.GetString(180202001);
			popupParams.message = LocaleControl.GetString(180203001);
			popupParams.btnOkText = LocaleControl.GetString(180204001);

			Popup.Open("System/Popup_Notice_1Btn", popupParams, delegate(Popup pop, Popup.Result btn) {
				// Called whichever button closed the notice.
				if(callback != null) callback();
			});
		}

		//------------------------------------------------------
		// user functions.
		//------------------------------------------------------
		private CardBookGroupCellView.Param
		GetGroupCellViewData(bool isMe, CardBookControl.GroupItem group, CardBookGroupCellView.Param shared = null)
		{
			// When a `shared` param is given, its fields are overwritten and it is returned;
			// `statusParams` is always replaced with a new object.
			CardBookGroupCellView.Param result = ((shared != null)? shared : new CardBookGroupCellView.Param());

			CardGrade grade = group.GetGrade(isMe);

			result.statusParams = new CardBookStatusView.Param();
			result.statusParams.grade = (int)grade;
			result.statusParams.gauge = group.Gauge;
			result.statusParams.isRGrade = (grade == CardGrade.R);
			result.statusParams.level = group.Level;
			result.statusParams.isMaxLevel = group.IsMaxLevel;
			// Enables the status effect for list cells; the best-book bar in `RefreshBestCardBook`
			// does not set this field.
			result.statusParams.useEffect = true;

			result.emblemPath = group.Data.EmblemImagePath;
			result.groupName = group.Data.CardBookName;
			result.isNew = group.IsNew;
			result.isRGrade = (grade == CardGrade.R);
			result.isMaxLevel = group.IsMaxLevel;
			result.isUpdatedTheme = group.IsUpdatedTheme;

			return result;
		}

		//------------------------------------------------------
		private CardCollectionView.Params
		GetCollectionCardViewData(CardBookControl.CardItem card, bool isMe)
		{
			CardCollectionView.Params result = new CardCollectionView.Params();

			// An invalid card still shows its photo as a stencil, but with tier NON and no tier
			// image, R flag or new mark. Both kinds can only be tapped in the player's own book.
			if(card.IsVaild == true) {
				result.photoPath = card.Data.SmallImagePath;
				result.tierPath = card.Data.ThemeType.GetGradeImagePath(card.Grade, ThemeTypeControl.TYPE.Collection);
				result.tier = (int)card.Grade;
				result.isRCard = card.IsRCard;
				result.isNew = card.GetNewMark(isMe);
				result.isStencil = true;
				result.isValid = true;
				result.interactable = isMe;
			} else {
				result.photoPath = card.Data.SmallImagePath;
				result.tier = (int)CardGrade.NON;
				result.isStencil = true;
				result.interactable = isMe;
			}

			return result;
		}
	}
}
