/*
 * Drives the card inventory screen as a state machine: startup moves through a store popup, a help
 * popup, data loading and texture preloading before the view is shown in the Default browsing
 * state. From there, taps on groups or cards enter Main (one artist's card), which can lead to
 * Equip (compare and equip a candidate) or Intensify (pick material cards). The main shared state
 * is displayCardList, rebuilt by UpdateDisplayCardList from InventoryControl.CardMap with the
 * current filter and sort, plus the selected artist, selected card, equip candidate and material
 * list. Server-side changes arrive as broadcasts whose handlers re-enter the current state. Sort
 * order and the two group-filter flags persist in user prefs.
 */
using Ext.String;
using Ext.Unity3D.Cdn;
using Ext.Event;
using System;
using System.Collections.Generic;

using UnityEngine;

using ClientModel = com.quaretra.project.client.model;
using App = com.quaretra.project.app;

namespace com.quaretra.project.app.scene
{
    /// <summary>
    /// Scene controller for the inventory; OnOpen must run before any handler, since it creates
    /// sceneView, the card lists and the event bindings that every other method uses.
    /// </summary>
    public class InventoryScene : control.based.Scene
    {
        /// <summary>
        /// The first five values are the startup sequence, each entered once in order from OnOpen;
        /// the last four are the interactive states that OnBack, the sort handlers and the card
        /// handlers switch on.
        /// </summary>
        public enum STATE
        {
            SpecialStore,
            Help,
            LoadingData,
            Wait,
            WaitDone,

            Default,
            Main,
            Equip,
            Intensify
        }

        /// <summary>
        /// Stored in prefs as its int value, so reordering these members would change what a saved
        /// preference selects.
        /// </summary>
        public enum SORT_TYPE
        {
            LowGrade,
            HighGrade,
            Newest
        }

        /// <summary>
        /// Persisted through UserControl.Prefs under a fixed key; a missing pref reads as 0, which
        /// is LowGrade.
        /// </summary>
        private SORT_TYPE sortType
        {
            get { return (SORT_TYPE)control.contents.UserControl.Prefs.GetInt("vweivoxchvawewga", 0); }
            set { control.contents.UserControl.Prefs.SetInt("vweivoxchvawewga", (int)value, false); }
        }

        /// <summary>
        /// Group filter for the non-Intensify states: when true, AddCardItem keeps only cards of
        /// the selected group; stored as 1/0 in prefs and defaults to false.
        /// </summary>
        public bool IsSortGroup
        {
            get { return control.contents.UserControl.Prefs.GetInt("asefygacbgfyawef", 0) == 1; }
            set { control.contents.UserControl.Prefs.SetInt("asefygacbgfyawef", value ? 1 : 0, false); }
        }

        /// <summary>
        /// Separate group filter used only while in Intensify; OnIntensify resets it to false on
        /// each entry into that state.
        /// </summary>
        public bool IsSortIntensify
        {
            get { return control.contents.UserControl.Prefs.GetInt("vawevfawyugcfawku", 0) == 1; }
            set { control.contents.UserControl.Prefs.SetInt("vawevfawyugcfawku", value ? 1 : 0, false); }
        }

        /// <summary>
        /// Cast from SceneViewComponent in OnOpen; the broadcast handlers check it for null before
        /// touching the view.
        /// </summary>
        private view.scene.InventoryView sceneView;

        /// <summary>
        /// Filter last applied by UpdateDisplayCardList, so OnUpdateCardGet can rebuild the list
        /// with the same filter after a card arrives.
        /// </summary>
        private InventoryScene.EXTRACT_TYPE extractType;
        /// <summary>
        /// Backs the card scroller: SetData's lambda indexes this list on draw, and click handlers
        /// map a cell's GameObject name to an index here, so the list and the scroller count must
        /// be kept in step.
        /// </summary>
        private List<control.contents.InventoryControl.CardItem> displayCardList;
        /// <summary>
        /// Artist shown in Main/Equip/Intensify; ExtractWithArtist and OnUpdateCardEquip
        /// dereference it, so it must be set before those run.
        /// </summary>
        private control.contents.ArtistControl.Data selectedArtistData;
        /// <summary>
        /// Card shown in the select panel; may be null when the artist has no card chosen, in which
        /// case SetStateMain shows NoneView.
        /// </summary>
        private control.contents.InventoryControl.CardItem selectedCardItem;
        /// <summary>
        /// In Equip this holds the candidate card to be equipped (OnEquip sends it), while
        /// selectedCardItem then holds the card it is compared against.
        /// </summary>
        private control.contents.InventoryControl.CardItem equippedCardItem;
        /// <summary>
        /// Materials chosen in Intensify, in tap order; each entry has IsMaterial set, and
        /// RegistMaterialCardItem, UnregistMaterialCardItem and ClearMaterialCardItem keep list
        /// membership and that flag in step.
        /// </summary>
        private List<control.contents.InventoryControl.CardItem> materialCardItemList;
        /// <summary>
        /// Divisor for material prices in SetStateIntensify; fetched on OnIntensify and again when
        /// the server reports a price mismatch.
        /// </summary>
        private short priceRate;
        /// <summary>
        /// Total computed by SetStateIntensify and handed to IntensifyAssist with priceRate when
        /// the attempt starts.
        /// </summary>
        private int intensifyPrice;
        /// <summary>
        /// Forwarded to InventoryControl.Equip; the handlers shown here only ever assign it false.
        /// </summary>
        private bool isEnterImmediately;

        /// <summary>
        /// Selects which filter UpdateDisplayCardList applies to each card in CardMap: every card,
        /// the selected artist's other cards, or valid intensify materials.
        /// </summary>
        public enum EXTRACT_TYPE
        {
            All,
            Artist,
            Material,
        }

        /// <summary>
        /// Sets up music, broadcast subscriptions, view event bindings and localized texts, then
        /// hides the view and starts the startup chain at SetStateSpecialStore; the view is shown
        /// only once SetStateWaitDone runs.
        /// </summary>
        protected override void OnOpen()
        {
            Capabilities.Add("topView", null);
            BgmPlayer.PlaySingle(control.AssetControl.BGM_INVENTORY, true, 1.0f, true, true);

            // Each subscription here has a matching Remove in OnClose with the same method group,
            // which is what lets the removal match.
            BroadcastTunnel<string, object[]>.Add("com.quaretra.inventory.card.get", OnUpdateCardGet);
            BroadcastTunnel<string, object[]>.Add("com.quaretra.inventory.card.sell", OnUpdateCardSell);
            BroadcastTunnel<string, object[]>.Add("com.quaretra.inventory.card.count", OnUpdateCardCount);
            BroadcastTunnel<string, object[]>.Add("com.quaretra.inventory.card.equip", OnUpdateCardEquip);
            BroadcastTunnel<string, object[]>.Add("com.quaretra.inventory.card.unequip", OnUpdateCardUnequip);

            // Each binding forwards to a handler below; payloads that are GameObjects are cells
            // whose name holds their data index.
            sceneView = (view.scene.InventoryView)SceneViewComponent;
            #region Bind
            sceneView.BindEvent<view.scene.InventoryView.EVENT>(view.scene.InventoryView.EVENT.Store, (int evtID, System.Object arg) => { OnStore(); });
            sceneView.SelectView.BindEvent<view.sub.InvenCardSelectView.EVENT>(view.sub.InvenCardSelectView.EVENT.Sell, (int evtID, System.Object arg) => { OnSell(); });
            sceneView.MainView.BindEvent<view.sub.InvenCardMainView.EVENT>(view.sub.InvenCardMainView.EVENT.Change, (int evtID, System.Object arg) => { OnChange(); });
            sceneView.MainView.BindEvent<view.sub.InvenCardMainView.EVENT>(view.sub.InvenCardMainView.EVENT.Intensify, (int evtID, System.Object arg) => { OnIntensify(); });
            sceneView.EquipView.BindEvent<view.sub.InvenCardEquipView.EVENT>(view.sub.InvenCardEquipView.EVENT.Cancel, (int evtID, System.Object arg) => { OnBack(); });
            sceneView.EquipView.BindEvent<view.sub.InvenCardEquipView.EVENT>(view.sub.InvenCardEquipView.EVENT.Equip, (int evtID, System.Object arg) => { OnEquip(); });
            sceneView.IntensifyView.BindEvent<view.sub.InvenCardIntensifyView.EVENT>(view.sub.InvenCardIntensifyView.EVENT.Material, (int evtID, System.Object arg) => { OnMaterial((UnityEngine.GameObject)arg); });
            sceneView.IntensifyView.BindEvent<view.sub.InvenCardIntensifyView.EVENT>(view.sub.InvenCardIntensifyView.EVENT.Recommend, (int evtID, System.Object arg) => { OnRecommend(); });
            sceneView.IntensifyView.BindEvent<view.sub.InvenCardIntensifyView.EVENT>(view.sub.InvenCardIntensifyView.EVENT.Try, (int evtID, System.Object arg) => { OnIntensifyTry(); });
            sceneView.GroupView.BindEvent<view.sub.InvenGroupView.EVENT>(view.sub.InvenGroupView.EVENT.Item, (int evtID, System.Object arg) => { OnGroupCard((UnityEngine.GameObject)arg); });
            sceneView.GroupView.BindEvent<view.sub.InvenGroupView.EVENT>(view.sub.InvenGroupView.EVENT.Left, (int evtID, System.Object arg) => { OnGroupArrow(true); });
            sceneView.GroupView.BindEvent<view.sub.InvenGroupView.EVENT>(view.sub.InvenGroupView.EVENT.Right, (int evtID, System.Object arg) => { OnGroupArrow(false); });
            sceneView.CardView.BindEvent<view.sub.InvenCardView.EVENT>(view.sub.InvenCardView.EVENT.Item, (int evtID, System.Object arg) => { OnCardItem((UnityEngine.GameObject)arg); });
            sceneView.SortView.BindEvent<view.sub.InvenSortView.EVENT>(view.sub.InvenSortView.EVENT.Open, (int evtID, System.Object arg) => { OnSortOpen(); });
            sceneView.SortView.BindEvent<view.sub.InvenSortView.EVENT>(view.sub.InvenSortView.EVENT.Close, (int evtID, System.Object arg) => { OnSortClose(); });
            sceneView.SortView.BindEvent<view.sub.InvenSortView.EVENT>(view.sub.InvenSortView.EVENT.LowGrade, (int evtID, System.Object arg) => { OnSortSelect(SORT_TYPE.LowGrade); });
            sceneView.SortView.BindEvent<view.sub.InvenSortView.EVENT>(view.sub.InvenSortView.EVENT.HighGrade, (int evtID, System.Object arg) => { OnSortSelect(SORT_TYPE.HighGrade); });
            sceneView.SortView.BindEvent<view.sub.InvenSortView.EVENT>(view.sub.InvenSortView.EVENT.Newest, (int evtID, System.Object arg) => { OnSortSelect(SORT_TYPE.Newest); });
            sceneView.SortView.BindEvent<view.sub.InvenSortView.EVENT>(view.sub.InvenSortView.EVENT.Switch, (int evtID, System.Object arg) => { OnSortSwitch(); });
            #endregion

            #region Localize
            // The four strings are looked up by numeric locale id and handed to the sort panel
            // with the persisted sort type so it opens with the saved choice marked.
            string lowGradeStr = control.LocaleControl.GetString(50203004);
            string highGradeStr = control.LocaleControl.GetString(50203003);
            string newestStr = control.LocaleControl.GetString(50203002);
            string switchStr = control.LocaleControl.GetString(50203001);
            sceneView.SortView.Init((int)sortType, lowGradeStr, highGradeStr, newestStr, switchStr);

            sceneView.NoneView.Refresh(control.LocaleControl.GetString(50303004));

            sceneView.BtnStore.Text = control.LocaleControl.GetString(50104001);
            #endregion

            // Group paging reports the landed page through OnUpdateGroupCount, which updates the
            // selected group and reloads the card list.
            sceneView.GroupView.PageJumpComplete = OnUpdateGroupCount;

            // Both lists are created here before the startup chain, because SetStateDefault clears
            // materialCardItemList and UpdateDisplayCardList clears displayCardList.
            displayCardList = new List<control.contents.InventoryControl.CardItem>();
            materialCardItemList = new List<control.contents.InventoryControl.CardItem>();

            isEnterImmediately = false;

            // Closes any loading indicator and fade left by the scene transition; the view then
            // stays hidden while the startup popups run.
            view.LoadingIndicator.Complete();
            view.Fade.Close();

            sceneView.Hide();
            SetStateSpecialStore();
        }

        /// <summary>
        /// Tears down in the reverse shape of OnOpen: closes assist popups that may still be open,
        /// unbinds every view event bound there and drops the broadcast subscriptions so no handler
        /// runs against a closed scene.
        /// </summary>
        protected override void OnClose()
        {
            // Flag on SceneControl set as the scene closes; what it triggers is handled outside
            // this class.
            control.SceneControl.IsUpdateGC = true;

            HelpAssist.Close();
            IntensifyAssist.Close();

            #region Unbind
            sceneView.RemoveEvent<view.scene.InventoryView.EVENT>(view.scene.InventoryView.EVENT.Store);
            sceneView.SelectView.RemoveEvent<view.sub.InvenCardSelectView.EVENT>(view.sub.InvenCardSelectView.EVENT.Sell);
            sceneView.MainView.RemoveEvent<view.sub.InvenCardMainView.EVENT>(view.sub.InvenCardMainView.EVENT.Change);
            sceneView.MainView.RemoveEvent<view.sub.InvenCardMainView.EVENT>(view.sub.InvenCardMainView.EVENT.Intensify);
            sceneView.EquipView.RemoveEvent<view.sub.InvenCardEquipView.EVENT>(view.sub.InvenCardEquipView.EVENT.Cancel);
            sceneView.EquipView.RemoveEvent<view.sub.InvenCardEquipView.EVENT>(view.sub.InvenCardEquipView.EVENT.Equip);
            sceneView.IntensifyView.RemoveEvent<view.sub.InvenCardIntensifyView.EVENT>(view.sub.InvenCardIntensifyView.EVENT.Material);
            sceneView.IntensifyView.RemoveEvent<view.sub.InvenCardIntensifyView.EVENT>(view.sub.InvenCardIntensifyView.EVENT.Recommend);
            sceneView.IntensifyView.RemoveEvent<view.sub.InvenCardIntensifyView.EVENT>(view.sub.InvenCardIntensifyView.EVENT.Try);
            sceneView.GroupView.RemoveEvent<view.sub.InvenGroupView.EVENT>(view.sub.InvenGroupView.EVENT.Item);
            sceneView.GroupView.RemoveEvent<view.sub.InvenGroupView.EVENT>(view.sub.InvenGroupView.EVENT.Left);
            sceneView.GroupView.RemoveEvent<view.sub.InvenGroupView.EVENT>(view.sub.InvenGroupView.EVENT.Right);
            sceneView.CardView.RemoveEvent<view.sub.InvenCardView.EVENT>(view.sub.InvenCardView.EVENT.Item);
            sceneView.SortView.RemoveEvent<view.sub.InvenSortView.EVENT>(view.sub.InvenSortView.EVENT.Open);
            sceneView.SortView.RemoveEvent<view.sub.InvenSortView.EVENT>(view.sub.InvenSortView.EVENT.Close);
            sceneView.SortView.RemoveEvent<view.sub.InvenSortView.EVENT>(view.sub.InvenSortView.EVENT.LowGrade);
            sceneView.SortView.RemoveEvent<view.sub.InvenSortView.EVENT>(view.sub.InvenSortView.EVENT.HighGrade);
            sceneView.SortView.RemoveEvent<view.sub.InvenSortView.EVENT>(view.sub.InvenSortView.EVENT.Newest);
            sceneView.SortView.RemoveEvent<view.sub.InvenSortView.EVENT>(view.sub.InvenSortView.EVENT.Switch);
            #endregion

            BroadcastTunnel<string, object[]>.Remove("com.quaretra.inventory.card.get", OnUpdateCardGet);
            BroadcastTunnel<string, object[]>.Remove("com.quaretra.inventory.card.sell", OnUpdateCardSell);
            BroadcastTunnel<string, object[]>.Remove("com.quaretra.inventory.card.count", OnUpdateCardCount);
            BroadcastTunnel<string, object[]>.Remove("com.quaretra.inventory.card.equip", OnUpdateCardEquip);
            BroadcastTunnel<string, object[]>.Remove("com.quaretra.inventory.card.unequip", OnUpdateCardUnequip);
        }

        /// <summary>
        /// Back steps one level: Default leaves the scene, Main returns to Default, Equip and
        /// Intensify return to Main; startup states do nothing.
        /// </summary>
        protected override void OnBack()
        {
            SoundFx.Play(control.AssetControl.SOUND_CLOSE);

            switch ((STATE)State)
            {
                case STATE.Default:
                    // Clears new-card marks before returning to the previous scene id with the
                    // loading indicator active.
                    control.contents.InventoryControl.HideNewMark();

                    view.LoadingIndicator.Active();
                    control.SceneControl.OpenScene(control.SceneControl.PrevSceneId, null, null);
                    break;

                case STATE.Main:
                    isEnterImmediately = false;
                    SetStateDefault(true);
                    break;

                // Cancelling Equip restores the candidate into selectedCardItem only when the
                // current selection exists and is unequipped; otherwise the selection stays, and
                // the candidate is dropped either way.
                case STATE.Equip:
                    if (selectedCardItem != null && selectedCardItem.IsEquip == false)
                    {
                        selectedCardItem = equippedCardItem;
                    }
                    equippedCardItem = null;
                    SetStateMain(true); 
                    break;

                // Leaving Intensify redraws the sort panel with the non-Intensify flag and
                // releases every material flag before the list is rebuilt for Main.
                case STATE.Intensify:
                    sceneView.SortView.Refresh(IsSortGroup);
                    ClearMaterialCardItem();
                    SetStateMain(true); 
                    break;
            }
        }

        #region BindFunc
        /// <summary>
        /// Rebuilds the card list after a card is added, keeping the current filter and choosing
        /// the Intensify flag or the group flag by state.
        /// </summary>
        private void OnUpdateCardGet(System.Object[] args)
        {
            if (sceneView != null)
            {
                if (State != (int)STATE.Intensify)
                {
                    UpdateDisplayCardList(IsSortGroup, extractType, true);
                }
                else
                {
                    UpdateDisplayCardList(IsSortIntensify, extractType, true);
                }
            }
        }

        /// <summary>
        /// A sale returns the scene to Default, because the sold card may have been the one
        /// selected.
        /// </summary>
        private void OnUpdateCardSell(System.Object[] args)
        {
            if (sceneView != null)
            {
                SetStateDefault(true);
                UpdateDisplayCardList(IsSortGroup, EXTRACT_TYPE.All, true);
            }
        }

        /// <summary>
        /// Writes the counter text by formatting a locale pattern with the owned-card count and the
        /// inventory limit, e.g. 37 and 50.
        /// </summary>
        private void OnUpdateCardCount(System.Object[] args)
        {
            if (sceneView != null)
            {
                int cardCount = control.contents.InventoryControl.CardMap.Count;
                int maxCount = control.contents.UserControl.CardInvenMaxCount;
                sceneView.CardView.Count = string.Format(control.LocaleControl.GetString(50801001), cardCount, maxCount);
            }
        }

        /// <summary>
        /// After an equip, Default only refreshes in place; Main and Intensify re-read the artist's
        /// equipped card into the selection; Equip makes the candidate the selection and returns to
        /// Main with a full reload.
        /// </summary>
        private void OnUpdateCardEquip(System.Object[] args)
        {
            if (sceneView != null)
            {
                switch ((STATE)State)
                {
                    case STATE.Default:
                        SetStateDefault(false);
                        break;
                    case STATE.Main:
                    case STATE.Intensify:
                        // Requires selectedArtistData to be set, which holds in Main and Intensify
                        // since both are reached only after an artist is chosen.
                        selectedCardItem = control.contents.InventoryControl.GetEquippedCard(selectedArtistData.Code);
                        equippedCardItem = null;
                        SetStateMain(false);
                        break;
                    case STATE.Equip:
                        selectedCardItem = equippedCardItem;
                        equippedCardItem = null;
                        SetStateMain(true);
                        break;
                }
            }
        }

        /// <summary>
        /// After an unequip the artist has no equipped card, so the selection is cleared and Main
        /// falls back to NoneView.
        /// </summary>
        private void OnUpdateCardUnequip(System.Object[] args)
        {
            if (sceneView != null)
            {
                selectedCardItem = null;
                SetStateMain(false);
            }
        }

        /// <summary>
        /// Called by the group scroller when a page jump finishes; a jump that lands on the
        /// already-selected page returns here with no sound and no reload.
        /// </summary>
        private void OnUpdateGroupCount(int pageIndex)
        {
            if (control.contents.InventoryControl.SelectedGroupIndex == pageIndex)
            {
                return;
            }
            SoundFx.Play(control.AssetControl.SOUND_SLIDEGROUPLIST);

            int totalCount = control.contents.InventoryControl.DisplayGroupList.Count;
            // Shows a 1-based page number: landing on index 2 of 5 groups formats 3 and 5 into the
            // locale pattern.
            sceneView.GroupView.Count = string.Format(control.LocaleControl.GetString(50802001), pageIndex + 1, totalCount);
            control.contents.InventoryControl.SelectedGroupIndex = pageIndex;
            // The card list depends on the selected group only when the group filter is on, so a
            // full reload is requested just in that case.
            SetStateDefault(IsSortGroup);
        }
        #endregion

        #region StateFunc
        /// <summary>
        /// First startup step: records an entry count for this screen, then opens the special store
        /// popup; its close callback advances to the help step.
        /// </summary>
        private void SetStateSpecialStore()
        {
            SetState(STATE.SpecialStore);

            control.contents.SpecialStoreControl.Increase(ClientModel.type.PrintSight.INVENTORY, ClientModel.type.ActionType.ENTRY);

            SpecialStoreAssist.Open(delegate
            {
                SetStateHelp();
            }, false);
        }

        /// <summary>
        /// Second startup step: shows card help and advances to data loading once it closes.
        /// </summary>
        private void SetStateHelp()
        {
            SetState(STATE.Help);

            HelpAssist.Open(control.contents.HelpControl.STATE.Card, delegate
            {
                SetStateLoadingData();
            });
        }

        /// <summary>
        /// Fills the count text, the group scroller and the card list from current inventory data,
        /// then waits on a state task before preloading textures.
        /// </summary>
        private void SetStateLoadingData()
        {
            SetState(STATE.LoadingData);

            OnUpdateCardCount(null);

            // Display group list must be rebuilt before its Count and entries are read below.
            control.contents.InventoryControl.UpdateDisplayGroupList();

            int idleFrame = 0;
            int initIndex = control.contents.InventoryControl.SelectedGroupIndex;
            int count = control.contents.InventoryControl.DisplayGroupList.Count;

            // The lambda reads DisplayGroupList at draw time and fills the params object the cell
            // already holds, via GetGroupViewData's shared argument.
            sceneView.GroupView.SetData(count, (view, index) =>
            {
                return GetGroupViewData(control.contents.InventoryControl.DisplayGroupList[index], view.GetParam());
            });
            sceneView.GroupView.Count = string.Format(control.LocaleControl.GetString(50802001), initIndex + 1, count);
            // Jumps without animation to the remembered group index so the first page shown
            // matches SelectedGroupIndex.
            sceneView.GroupView.JumpToDataIndex(initIndex, false);

            UpdateDisplayCardList(IsSortGroup, EXTRACT_TYPE.All, true);

            // On the task's first run idleFrame is 0 and only increments; on its second run the
            // check passes and SetStateWait is called.
            AddStateTask(delegate
            {
                if (1 <= idleFrame)
                {
                    SetStateWait();
                }
                idleFrame++;
            });
        }

        /// <summary>
        /// Builds one list of texture paths and preloads them behind the loading indicator;
        /// WaitDone, which shows the view, runs only in the preload callback.
        /// </summary>
        private void SetStateWait()
        {
            SetState(STATE.Wait);

            List<WWWFile.DownloadPath> paths = new List<WWWFile.DownloadPath>();

            // Both scroller blocks are skipped on empty lists, since the do-while body would
            // otherwise index an empty list at least once.
            if (0 < control.contents.InventoryControl.DisplayGroupList.Count)
            {
                int startIndex = sceneView.GroupView.Scroller.StartDataIndex;
                int endIndex = sceneView.GroupView.Scroller.EndDataIndex;
                int mod = sceneView.GroupView.Scroller.NumberOfCells;

                // Walks from StartDataIndex forward, wrapping at NumberOfCells, and stops on
                // reaching EndDataIndex: start 6, end 1, 8 cells visits 6, 7, 0.
                int i = startIndex;
                do
                {
                    control.contents.InventoryControl.GroupItem item = control.contents.InventoryControl.DisplayGroupList[i];
                    if (item != null)
                    {
                        item.ExtractPath(paths);
                    }
                    i++;
                    i = (mod != 0) ? i % mod : 0;
                } while (i != endIndex);
            }

            // Same wrap-around walk over the visible card cells, collecting their small image
            // paths.
            if (0 < displayCardList.Count)
            {
                int startIndex = sceneView.CardView.Scroller.StartDataIndex;
                int endIndex = sceneView.CardView.Scroller.EndDataIndex;
                int mod = sceneView.CardView.Scroller.NumberOfCells;

                int i = startIndex;
                do
                {
                    control.contents.InventoryControl.CardItem cardItem = displayCardList[i];
                    if (cardItem != null)
                    {
                        cardItem.ExtractSmallImagePath(paths);
                    }
                    i++;
                    i = (mod != 0) ? i % mod : 0;
                } while (i != endIndex);
            }

            {
                // Every theme type contributes its background image, its animation frames and, per
                // grade, a large and a small grade image, whether or not a visible card uses it.
                Dictionary<short, control.contents.ThemeTypeControl.Data>.Enumerator e = control.contents.ThemeTypeControl.Map.GetEnumerator();
                while (e.MoveNext())
                {
                    control.contents.ThemeTypeControl.Data factor = e.Current.Value;

                    WWWFile.DownloadPath path = factor.BackgroundImagePath;
                    if (path != null)
                    {
                        paths.Add(path);
                    }

                    List<WWWFile.DownloadPath> animPaths = factor.BackgroundAnimImagePath;
                    if (animPaths != null)
                    {
                        for (int i = 0; i < animPaths.Count; ++i)
                        {
                            paths.Add(animPaths[i]);
                        }
                    }

                    // Walks every grade from C through R inclusive by incrementing the enum, so
                    // it relies on the CardGrade members between C and R being contiguous and
                    // ordered; a gap or reorder would skip or request a nonexistent grade.
                    for (ClientModel.type.CardGrade g = ClientModel.type.CardGrade.C; g <= ClientModel.type.CardGrade.R; ++g)
                    {
                        paths.Add(factor.GetGradeImagePath(g, control.contents.ThemeTypeControl.TYPE.Large));
                        paths.Add(factor.GetGradeImagePath(g, control.contents.ThemeTypeControl.TYPE.Small));
                    }
                }
            }

            // The indicator stays active until PreloadTexture calls back.
            view.LoadingIndicator.Active();
            control.AssetControl.PreloadTexture(paths, delegate
            {
                view.LoadingIndicator.Complete();

                SetStateWaitDone();
            });
        }

        /// <summary>
        /// Final startup step: makes the hidden view visible and enters Default with a full reload.
        /// </summary>
        private void SetStateWaitDone()
        {
            SetState(STATE.WaitDone);

            sceneView.Show();

            SetStateDefault(true);
        }

        /// <summary>
        /// Resets every selection and material, restores the group layout at the remembered index
        /// and lists all cards; isReload false only redraws existing card cells.
        /// </summary>
        private void SetStateDefault(bool isReload = false)
        {
            SetState(STATE.Default);

            selectedArtistData = null;
            selectedCardItem = null;
            equippedCardItem = null;
            // Clear without resetting flags: every path into Default from Intensify goes through
            // ClearMaterialCardItem first.
            materialCardItemList.Clear();
            sceneView.ShowDefaultLayout();
            sceneView.GroupView.Refresh();
            sceneView.GroupView.JumpToDataIndex(control.contents.InventoryControl.SelectedGroupIndex, false);
            UpdateDisplayCardList(IsSortGroup, EXTRACT_TYPE.All, isReload);
        }

        /// <summary>
        /// Shows the selected card beside the other cards of selectedArtistData; isSell is true
        /// here, so the select panel can offer selling only in Main.
        /// </summary>
        private void SetStateMain(bool isReload)
        {
            SetState(STATE.Main);

            sceneView.ShowMainLayout();
            sceneView.SelectView.Refresh(GetSelectViewData(selectedCardItem, selectedArtistData, null, true));
            // No selected card means the artist has no card chosen, so the empty placeholder
            // replaces the main detail panel.
            if (selectedCardItem != null)
            {
                sceneView.MainView.Active();
                sceneView.MainView.Refresh(GetMainViewData(selectedCardItem));
            }
            else
            {
                sceneView.NoneView.Active();
            }
            UpdateDisplayCardList(IsSortGroup, EXTRACT_TYPE.Artist, isReload);
        }

        /// <summary>
        /// Shows the comparison: the select panel gets deltas of the selection minus the candidate,
        /// the equip panel the candidate minus the selection; the card list is not rebuilt.
        /// </summary>
        private void SetStateEquip()
        {
            SetState(STATE.Equip);

            sceneView.ShowEquipLayout();
            sceneView.SelectView.Refresh(GetSelectViewData(selectedCardItem, selectedArtistData, equippedCardItem, false));
            sceneView.EquipView.Refresh(GetEquipViewData(equippedCardItem, selectedArtistData, selectedCardItem));
        }

        /// <summary>
        /// Recomputes the material lookups, total rate and price from materialCardItemList, then
        /// redraws the intensify panel and relists valid materials.
        /// </summary>
        private void SetStateIntensify(bool isReload)
        {
            SetState(STATE.Intensify);

            List<control.contents.CardIntensifyControl.Item> items = new List<control.contents.CardIntensifyControl.Item>();
            // Only the first MaxMaterial entries are looked up, each by the pair of target and
            // material intensify codes.
            for(int i = 0; i < control.contents.InventoryControl.MaxMaterial; ++i)
            {
                if (i < materialCardItemList.Count)
                {
                    control.contents.InventoryControl.CardItem cardItem = materialCardItemList[i];
                    items.Add(control.contents.CardIntensifyControl.Find(selectedCardItem.IntensifyCode, cardItem.IntensifyCode));
                }
            }

            // Rates are summed for ProbabilityPercent, which averages them by material count.
            double discountRate = 0;
            int discountPrice = 0;
            for(int i = 0; i < items.Count; ++i)
            {
                discountRate += items[i].Rate;
                // Each price is divided by priceRate and truncated per item before summing: prices
                // 1000 and 1500 with rate 3 give 333 + 500 = 833.
                double originalPrice = (double)items[i].Price / priceRate;
                discountPrice += (int)Math.Truncate(originalPrice);
            }
            intensifyPrice = discountPrice;

            sceneView.ShowIntensifyLayout();
            sceneView.SelectView.Refresh(GetSelectViewData(selectedCardItem, selectedArtistData, null, false));
            sceneView.IntensifyView.Refresh(GetIntensifyViewData(selectedCardItem, materialCardItemList, discountRate, discountPrice));

            // Uses the Intensify filter flag rather than IsSortGroup, so group filtering in
            // Intensify is set independently.
            UpdateDisplayCardList(IsSortIntensify, EXTRACT_TYPE.Material, isReload);
        }
        #endregion

        #region CardListFunc
        /// <summary>
        /// Rebuilds displayCardList from the whole CardMap with the given filter, sorts it by the
        /// persisted sort type and pushes it to the card scroller.
        /// </summary>
        private void UpdateDisplayCardList(bool isSort, EXTRACT_TYPE type, bool isReload = true)
        {
            // Recorded before filtering so broadcast handlers can repeat the same filter later.
            extractType = type;
            displayCardList.Clear();
            Dictionary<long, control.contents.InventoryControl.CardItem>.Enumerator e = control.contents.InventoryControl.CardMap.GetEnumerator();
            while (e.MoveNext())
            {
                control.contents.InventoryControl.CardItem cardItem = e.Current.Value;
                switch (type)
                {
                    case EXTRACT_TYPE.All:
                        AddCardItem(isSort, cardItem);
                        break;
                    case EXTRACT_TYPE.Artist:
                        ExtractWithArtist(isSort, cardItem, selectedCardItem, selectedArtistData);
                        break;
                    case EXTRACT_TYPE.Material:
                        ExtractWithMaterialCard(isSort, cardItem, selectedCardItem);
                        break;
                }
            }

            // List.Sort is not stable, so cards that compare equal may change relative order
            // between rebuilds.
            switch (sortType)
            {
                case SORT_TYPE.Newest:
                    displayCardList.Sort(control.contents.InventoryControl.CompareWithNewest);
                    break;
                case SORT_TYPE.HighGrade:
                    displayCardList.Sort(control.contents.InventoryControl.CompareWithHighGrade);
                    break;
                case SORT_TYPE.LowGrade:
                    displayCardList.Sort(control.contents.InventoryControl.CompareWithLowGrade);
                    break;
            }

            // A reload gives the scroller the new count; otherwise Refresh is called without a new
            // count and the cells redraw from the current list.
            if (isReload)
            {
                int count = displayCardList.Count;

                sceneView.CardView.SetData(count, (view, index) =>
                {
                    return control.ViewControl.GetSmallCardViewData(displayCardList[index], null, true);
                });
            }
            else
            {
                sceneView.CardView.Refresh();
            }
        }

        /// <summary>
        /// The isSort flag adds the group filter on top of any other filter: when set, a card
        /// passes only if its group code equals SelectedGroupCode.
        /// </summary>
        private void AddCardItem(bool isSort, control.contents.InventoryControl.CardItem cardItem)
        {
            if (isSort == false || cardItem.Card.GroupCode == control.contents.InventoryControl.SelectedGroupCode)
            {
                displayCardList.Add(cardItem);
            }
        }

        /// <summary>
        /// Lists the artist's cards other than the selected one, so the selected card appears only
        /// in the select panel.
        /// </summary>
        private void ExtractWithArtist(bool isSort, control.contents.InventoryControl.CardItem cardItem, control.contents.InventoryControl.CardItem selectedCardItem, control.contents.ArtistControl.Data selectedArtistData)
        {
            if (cardItem.Card.ArtistCode == selectedArtistData.Code)
            {
                if (selectedCardItem == null || cardItem.ObjectID != selectedCardItem.ObjectID)
                {
                    AddCardItem(isSort, cardItem);
                }
            }
        }

        /// <summary>
        /// Decides whether a card can feed the selected target; it never offers equipped cards or
        /// the target itself.
        /// </summary>
        private void ExtractWithMaterialCard(bool isSort, control.contents.InventoryControl.CardItem cardItem, control.contents.InventoryControl.CardItem selectedCardItem)
        {
            if (cardItem.IsEquip == false && cardItem.ObjectID != selectedCardItem.ObjectID)
            {
                // An R-card target accepts any candidate while below MaxRCardLevel and none at or
                // above it.
                if(selectedCardItem.IsRCard)
                {
                    if (selectedCardItem.Level < control.contents.InventoryControl.MaxRCardLevel)
                    {
                        AddCardItem(isSort, cardItem);
                    }
                }
                else
                {
                    // A normal target below MaxCardLevel accepts any free card; e.g. a level 3
                    // target with max 5 lists all unequipped cards.
                    if(selectedCardItem.Level < control.contents.InventoryControl.MaxCardLevel)
                    {
                        AddCardItem(isSort, cardItem);
                    }
                    else // 최고 레벨 카드는 같은 아티스트, 같은 등급, 같은 레벨의 카드만 재료 가능
                    {
                        if(cardItem.Card.ArtistCode == selectedCardItem.Card.ArtistCode 
                            && cardItem.CardGradeBonusValue == selectedCardItem.CardGradeBonusValue 
                            && cardItem.Level == selectedCardItem.Level)
                        {
                            AddCardItem(isSort, cardItem);
                        }
                    }
                }
            }
        }
        #endregion

        #region MaterialFunc
        /// <summary>
        /// No duplicate check here; OnCardItem only registers cards whose IsMaterial is false, and
        /// OnRecommend clears the list first.
        /// </summary>
        private void RegistMaterialCardItem(control.contents.InventoryControl.CardItem cardItem)
        {
            cardItem.IsMaterial = true;
            materialCardItemList.Add(cardItem);
        }

        /// <summary>
        /// Remove drops the first matching entry, so later materials shift down one slot in the
        /// intensify panel.
        /// </summary>
        private void UnregistMaterialCardItem(control.contents.InventoryControl.CardItem cardItem)
        {
            cardItem.IsMaterial = false;
            materialCardItemList.Remove(cardItem);
        }

        /// <summary>
        /// Used whenever materials are abandoned (leaving Intensify, re-entering it, or after an
        /// attempt) so no card keeps a stale IsMaterial flag.
        /// </summary>
        private void ClearMaterialCardItem()
        {
            for (int i = 0; i < materialCardItemList.Count; i++)
            {
                // Every registered material loses its flag, whether or not it is still displayed.
                materialCardItemList[i].IsMaterial = false;
            }
            materialCardItemList.Clear();
        }
        #endregion

        #region BindFunc
        /// <summary>
        /// Preloads the selected card's large image so the sell popup can show it, then asks for
        /// confirmation before calling InventoryControl.Sell.
        /// </summary>
        private void OnSell()
        {
            SoundFx.Play(control.AssetControl.SOUND_SELECT);

            if (selectedCardItem != null)
            {
                List<WWWFile.DownloadPath> paths = new List<WWWFile.DownloadPath>();
                selectedCardItem.ExtractLargeImagePath(paths);
                view.LoadingIndicator.Active();
                control.AssetControl.PreloadTexture(paths, delegate
                {
                    view.LoadingIndicator.Complete();

                    view.popup.CardSellPopup.Params popupParams = new view.popup.CardSellPopup.Params();
                    popupParams.icon = control.LocaleControl.GetString(50601001);
                    popupParams.title = control.LocaleControl.GetString(50602001);
                    popupParams.message = control.LocaleControl.GetString(50603001);
                    popupParams.btnOkText = control.LocaleControl.GetString(50604001);
                    popupParams.btnCancelText = control.LocaleControl.GetString(50604002);
                    popupParams.cardParam = control.ViewControl.GetLargeCardViewData(selectedCardItem, null);
                    popupParams.price = selectedCardItem.SellPrice;
                    // Cancel does nothing; only OK sends the sale, and its callback here only
                    // closes the loading indicator.
                    view.popup.Popup.Open("Custom/Popup_Card_Sell", popupParams, (view.popup.Popup pop, view.popup.Popup.Result btn) =>
                    {
                        if (btn.isOk)
                        {
                            view.LoadingIndicator.Active();
                            control.contents.InventoryControl.Sell(selectedCardItem, delegate (control.based.API_RESULT result)
                            {
                                view.LoadingIndicator.Complete();
                            });
                        }
                    });
                });
            }
        }

        /// <summary>
        /// From Main either unequips the selected card or, for an unequipped card, enters Equip
        /// with that card as the candidate.
        /// </summary>
        private void OnChange()
        {
            if (selectedCardItem != null)
            {
                SoundFx.Play(control.AssetControl.SOUND_SELECT);

                if (selectedCardItem.IsEquip)
                {
                    view.LoadingIndicator.Active();
                    // After the server call, Main is rebuilt with the same selection, which now
                    // reads as unequipped.
                    control.contents.InventoryControl.Unequip(selectedCardItem, delegate (control.based.API_RESULT result)
                     {
                         view.LoadingIndicator.Complete();

                         SetStateMain(true);
                     });
                }
                else
                {
                    // The selected card becomes the candidate, and the first equipped card in the
                    // artist's list becomes the comparison; if none is found the selection stays
                    // null.
                    equippedCardItem = selectedCardItem;
                    selectedCardItem = null;
                    for (int i = 0; i < displayCardList.Count; ++i)
                    {
                        control.contents.InventoryControl.CardItem cardItem = displayCardList[i];
                        if (cardItem.IsEquip)
                        {
                            selectedCardItem = cardItem;
                            break;
                        }
                    }
                    SetStateEquip();
                }
            }
        }

        /// <summary>
        /// Enters Intensify fresh: filter flag off, current price rate fetched and any old
        /// materials released before the first layout.
        /// </summary>
        private void OnIntensify()
        {
            SoundFx.Play(control.AssetControl.SOUND_SELECT);

            IsSortIntensify = false;

            priceRate = control.contents.InventoryControl.GetIntensifyPriceRate();
            ClearMaterialCardItem();
            SetStateIntensify(true);
        }

        /// <summary>
        /// Sends the candidate to the server; only the slot-limit result is handled here, with a
        /// one-button notice built from locale strings.
        /// </summary>
        private void OnEquip()
        {
            if (equippedCardItem != null)
            {
                SoundFx.Play(control.AssetControl.SOUND_EQUIP);

                view.LoadingIndicator.Active();
                control.contents.InventoryControl.Equip(isEnterImmediately, equippedCardItem, delegate (control.based.API_RESULT result)
                {
                    view.LoadingIndicator.Complete();

                    if (result == control.based.API_RESULT.EquipSlotExcess)
                    {
                        view.popup.Popup.Params param = new view.popup.Popup.Params();
                        param.icon = control.LocaleControl.GetString(50404007);
                        param.title = control.LocaleControl.GetString(50404008);
                        param.message = control.LocaleControl.GetString(50404009);
                        param.btnOkText = control.LocaleControl.GetString(50404010);
                        view.popup.Popup.Open("Popup_Notice_1Btn", param);
                    }
                });
            }
        }

        /// <summary>
        /// Tap on a material slot removes that material; the slot index comes from the GameObject
        /// name.
        /// </summary>
        private void OnMaterial(UnityEngine.GameObject go)
        {
            try
            {
                // Any exception in this block, including a name that does not parse as an int, is
                // logged rather than propagated.
                int index = int.Parse(go.name);
                if (materialCardItemList != null && index < materialCardItemList.Count)
                {
                    SoundFx.Play(control.AssetControl.SOUND_UNEQUIP);

                    control.contents.InventoryControl.CardItem cardItem = materialCardItemList[index];
                    if (cardItem != null)
                    {
                        UnregistMaterialCardItem(cardItem);
                        SetStateIntensify(false);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Auto-fills materials with the lowest-grade listed cards, working on a copy so
        /// displayCardList keeps its current sort.
        /// </summary>
        private void OnRecommend()
        {
            SoundFx.Play(control.AssetControl.SOUND_EQUIP);

            if (0 < displayCardList.Count)
            {
                List<control.contents.InventoryControl.CardItem> tempCardList = new List<control.contents.InventoryControl.CardItem>();
                for(int i = 0; i < displayCardList.Count; ++i)
                {
                    tempCardList.Add(displayCardList[i]);
                }
                tempCardList.Sort(control.contents.InventoryControl.CompareWithLowGrade);

                int maxMaterialCnt = control.contents.InventoryControl.MaxMaterial;
                // Takes one material for a max-level target, otherwise the smaller of the listed
                // count and MaxMaterial: 7 candidates with a limit of 5 gives 5, 3 candidates give
                // 3.
                int registCnt = (selectedCardItem != null && selectedCardItem.IsMaxLevel) ? 1 : (tempCardList.Count < maxMaterialCnt ? tempCardList.Count : maxMaterialCnt);

                ClearMaterialCardItem();
                for (int i = 0; i < registCnt; i++)
                {
                    RegistMaterialCardItem(tempCardList[i]);
                }

                SetStateIntensify(false);
            }
        }

        /// <summary>
        /// Hands target, materials, price and rate to IntensifyAssist and reacts to its result.
        /// </summary>
        private void OnIntensifyTry()
        {
            SoundFx.Play(control.AssetControl.SOUND_SELECT);

            // Read before the popup opens so the Refresh branch decides by the level the card had
            // when the attempt started.
            bool isMaxLevel = selectedCardItem.IsMaxLevel;
            IntensifyAssist.Open(selectedCardItem, materialCardItemList, intensifyPrice, priceRate, delegate (IntensifyAssist.RESULT result)
            {
                switch (result)
                {
                    // A finished attempt clears materials; a target that was already max level
                    // goes back to Main, any other stays in Intensify for another round.
                    case IntensifyAssist.RESULT.Refresh:
                        ClearMaterialCardItem();
                        if (isMaxLevel)
                        {
                            SetStateMain(true);
                        }
                        else
                        {
                            SetStateIntensify(true);
                        }
                        break;
                    case IntensifyAssist.RESULT.MaxLevel:
                        ClearMaterialCardItem();
                        SetStateMain(true);
                        break;
                    // On a price mismatch the rate is fetched again and the layout recomputed so
                    // the shown price uses the new divisor.
                    case IntensifyAssist.RESULT.MissMatchPrice:
                        priceRate = control.contents.InventoryControl.GetIntensifyPriceRate();
                        ClearMaterialCardItem();
                        SetStateIntensify(true);
                        break;
                    // Not enough points: records a tracking event and opens the store on its point
                    // tab; materials stay registered.
                    case IntensifyAssist.RESULT.NotEnough:
                        TapjoyControl.TrackEvent("04_flow", "shopRhythmPoint", "lackRhythmPoint", null,
                            "quantity", 1L, null, 0, null, 0);
                        StoreAssist.Open(view.popup.StorePopup.TYPE.RhythmPoint, null);
                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Tap on a member slot in the group card: the cell name indexes both the artist list and
        /// the card list of the selected group.
        /// </summary>
        private void OnGroupCard(UnityEngine.GameObject go)
        {
            SoundFx.Play(control.AssetControl.SOUND_CARDSELECT);

            int cardViewIndex = int.Parse(go.name);
            control.contents.InventoryControl.GroupItem groupItem = control.contents.InventoryControl.DisplayGroupList[control.contents.InventoryControl.SelectedGroupIndex];
            selectedArtistData = groupItem.Group.ArtistList[cardViewIndex];
            // The card entry for that artist may be null, in which case SetStateMain shows
            // NoneView.
            selectedCardItem = groupItem.CardItemList[cardViewIndex];
            isEnterImmediately = false;
            SetStateMain(true);
        }

        /// <summary>
        /// Moves the group scroller one page left or right with animation; the selection itself
        /// changes later through OnUpdateGroupCount when the jump completes.
        /// </summary>
        private void OnGroupArrow(bool isLeft)
        {
            int selectedIndex = control.contents.InventoryControl.SelectedGroupIndex;
            int value = isLeft ? -1 : 1;
            sceneView.GroupView.JumpToDataIndex(selectedIndex + value, true);
        }

        /// <summary>
        /// Tap on a listed card; the action depends on state, and taps in Equip or startup states
        /// do nothing.
        /// </summary>
        private void OnCardItem(UnityEngine.GameObject go)
        {
            try
            {

                if (go != null)
                {
                    // The cell name is the index into displayCardList; a bad name or index throws
                    // and is logged by the catch below.
                    int cardViewIndex = int.Parse(go.name);
                    control.contents.InventoryControl.CardItem cardItem = displayCardList[cardViewIndex];
                    if (cardItem != null)
                    {
                        switch ((STATE)State)
                        {
                            // Opens Main for the tapped card's artist, also moving the group
                            // selection to that card's group when the group is on display
                            // (DisplayIndex is -1 otherwise).
                            case STATE.Default:
                                {
                                    SoundFx.Play(control.AssetControl.SOUND_CARDSELECT);

                                    control.contents.InventoryControl.GroupItem groupItem = control.contents.InventoryControl.FindToGroupItem(cardItem.Card.GroupCode);
                                    if (groupItem.DisplayIndex != -1)
                                    {
                                        control.contents.InventoryControl.SelectedGroupIndex = groupItem.DisplayIndex;
                                    }
                                    selectedArtistData = cardItem.Card.Artist;
                                    selectedCardItem = cardItem;
                                    isEnterImmediately = false;
                                    SetStateMain(true);
                                }
                                break;
                            case STATE.Main:
                                SoundFx.Play(control.AssetControl.SOUND_CARDSELECT);
                                // With no selection or an equipped selection the tapped card
                                // becomes the candidate to equip; with an unequipped selection it
                                // simply replaces the selection.
                                if (selectedCardItem == null || (selectedCardItem != null && selectedCardItem.IsEquip))
                                {
                                    equippedCardItem = cardItem;
                                    SetStateEquip();
                                }
                                else
                                {
                                    selectedCardItem = cardItem;
                                    SetStateMain(true);
                                }
                                break;
                            // Taps toggle a card in or out of the materials; once MaxMaterial are
                            // registered, taps on unregistered cards are ignored without sound.
                            case STATE.Intensify:
                                if (cardItem.IsMaterial)
                                {
                                    SoundFx.Play(control.AssetControl.SOUND_UNEQUIP);

                                    UnregistMaterialCardItem(cardItem);
                                    SetStateIntensify(false);
                                }
                                else
                                {
                                    if (materialCardItemList.Count < control.contents.InventoryControl.MaxMaterial)
                                    {
                                        SoundFx.Play(control.AssetControl.SOUND_EQUIP);

                                        RegistMaterialCardItem(cardItem);
                                        SetStateIntensify(false);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Opens the sort panel showing the filter flag that applies to the current state and the
        /// saved sort type.
        /// </summary>
        private void OnSortOpen()
        {
            bool isSort = (STATE)State != STATE.Intensify ? IsSortGroup : IsSortIntensify;
            SoundFx.Play(control.AssetControl.SOUND_SELECT);
            sceneView.SortView.Open(isSort, (int)sortType);
        }

        private void OnSortClose()
        {
            SoundFx.Play(control.AssetControl.SOUND_SELECT);
            sceneView.SortView.Close((int)sortType);
        }

        /// <summary>
        /// Saves the new sort type and rebuilds whichever interactive state is current so the list
        /// reflects it.
        /// </summary>
        private void OnSortSelect(SORT_TYPE type)
        {
            SoundFx.Play(control.AssetControl.SOUND_SELECT);

            sortType = type;
            sceneView.SortView.Close((int)sortType);

            // Equip has no card list rebuild of its own, so SetStateEquip only redraws the
            // comparison panels.
            switch ((STATE)State)
            {
                case STATE.Default:
                    SetStateDefault(true);
                    break;
                case STATE.Main:
                    SetStateMain(true);
                    break;
                case STATE.Equip:
                    SetStateEquip();
                    break;
                case STATE.Intensify:
                    SetStateIntensify(true);
                    break;
            }
        }

        /// <summary>
        /// Toggles the filter flag for the current context (Intensify or not), then rebuilds the
        /// current state with it.
        /// </summary>
        private void OnSortSwitch()
        {
            SoundFx.Play(control.AssetControl.SOUND_SELECT);

            if ((STATE)State != STATE.Intensify)
            {
                IsSortGroup = !IsSortGroup;
                sceneView.SortView.Refresh(IsSortGroup);
            }
            else
            {
                IsSortIntensify = !IsSortIntensify;
                sceneView.SortView.Refresh(IsSortIntensify);
            }

            switch ((STATE)State)
            {
                case STATE.Default:
                    SetStateDefault(true);
                    break;
                case STATE.Main:
                    SetStateMain(true);
                    break;
                case STATE.Equip:
                    SetStateEquip();
                    break;
                case STATE.Intensify:
                    SetStateIntensify(true);
                    break;
            }
        }

        /// <summary>
        /// Records a tracking event for the store opened from the inventory, then opens the store
        /// on its card pack tab.
        /// </summary>
        private void OnStore()
        {
            SoundFx.Play(control.AssetControl.SOUND_SELECT);

            TapjoyControl.TrackEvent("04_flow", "shopCard", "cardInventory", null,
                "quantity", 1L, null, 0, null, 0);

            StoreAssist.Open(view.popup.StorePopup.TYPE.CardPack, null);
        }
        #endregion
        #region ViewParamFunc

        /// <summary>
        /// Builds the select panel params; deltas are cardItem minus otherCardItem, so score 1200
        /// against 1000 gives +200, and zero when either card is missing.
        /// </summary>
        private view.sub.InvenCardSelectView.Params GetSelectViewData(control.contents.InventoryControl.CardItem cardItem, control.contents.ArtistControl.Data artistData, control.contents.InventoryControl.CardItem otherCardItem = null, bool isSell = false)
        {
            view.sub.InvenCardSelectView.Params ret = new view.sub.InvenCardSelectView.Params();

            ret.themeHeader = control.LocaleControl.GetString(50303001);
            ret.cardParams = control.ViewControl.GetLargeCardViewData(cardItem, artistData);
            ret.statParams = control.ViewControl.GetCardStatInfoViewData(cardItem);
            ret.themeParams = control.ViewControl.GetCardThemeInfoViewData(cardItem);
            if (artistData != null)
            {
                control.contents.GroupControl.Data groupData = control.contents.GroupControl.Find(artistData.GroupCode);
                if (groupData != null)
                {
                    ret.groupName = groupData.Name;
                }
                ret.artistName = artistData.Name;
            }
            // With no card, theme name is null and the equip and sell flags are false, so the
            // panel shows the artist only.
            if (cardItem != null)
            {
                if (otherCardItem != null)
                {
                    ret.deltaScore = cardItem.Score - otherCardItem.Score;
                    ret.deltaEnergy = cardItem.Energy - otherCardItem.Energy;
                }
                else
                {
                    ret.deltaScore = 0;
                    ret.deltaEnergy = 0;
                }
                ret.themeName = cardItem.Card.Theme.Name;
                ret.isEquip = cardItem.IsEquip;
                ret.isSell = isSell;
            }
            else
            {
                ret.deltaScore = 0;
                ret.deltaEnergy = 0;
                ret.themeName = null;
                ret.isEquip = false;
                ret.isSell = false;
            }

            return ret;
        }

        /// <summary>
        /// Button and header texts are always filled; artist details and card flags only when a
        /// card is given.
        /// </summary>
        private view.sub.InvenCardMainView.Params GetMainViewData(control.contents.InventoryControl.CardItem cardItem)
        {
            view.sub.InvenCardMainView.Params ret = new view.sub.InvenCardMainView.Params();

            ret.birthdayHeader = control.LocaleControl.GetString(50403001);
            ret.debutHeader = control.LocaleControl.GetString(50403002);
            ret.debutAlbumHeader = control.LocaleControl.GetString(50403003);
            ret.btnMaxLevelText = control.LocaleControl.GetString(50404006);
            ret.btnRatingUpText = control.LocaleControl.GetString(50404005);
            ret.btnUpgradeText = control.LocaleControl.GetString(50404004);
            ret.btnPowerUpText = control.LocaleControl.GetString(50404003);
            ret.btnEquipText = control.LocaleControl.GetString(50404001);
            ret.btnUnequipText = control.LocaleControl.GetString(50404002);
            if (cardItem != null)
            {
                ret.birthday = cardItem.Card.Artist.Birthday;
                ret.debut = cardItem.Card.Artist.Debut;
                ret.debutAlbum = cardItem.Card.Artist.DebutAlbum;
                ret.isRCard = cardItem.IsRCard;
                ret.isMaxLevel = cardItem.IsMaxLevel;
                ret.isEquip = cardItem.IsEquip;
            }
            return ret;
        }

        /// <summary>
        /// Same layout as GetSelectViewData with the roles reversed: here cardItem is the
        /// candidate, so deltas show what equipping it changes.
        /// </summary>
        private view.sub.InvenCardEquipView.Params GetEquipViewData(control.contents.InventoryControl.CardItem cardItem, control.contents.ArtistControl.Data artistData, control.contents.InventoryControl.CardItem otherCardItem = null)
        {
            view.sub.InvenCardEquipView.Params ret = new view.sub.InvenCardEquipView.Params();

            ret.themeHeader = control.LocaleControl.GetString(50303001);
            ret.btnEquipText = control.LocaleControl.GetString(50304001);
            ret.btnCancelText = control.LocaleControl.GetString(50304002);
            ret.cardParams = control.ViewControl.GetLargeCardViewData(cardItem, artistData);
            ret.statParams = control.ViewControl.GetCardStatInfoViewData(cardItem);
            ret.themeParams = control.ViewControl.GetCardThemeInfoViewData(cardItem);
            if (artistData != null)
            {
                control.contents.GroupControl.Data groupData = control.contents.GroupControl.Find(artistData.GroupCode);
                if (groupData != null)
                {
                    ret.groupName = groupData.Name;
                }
                ret.artistName = artistData.Name;
            }
            if (cardItem != null)
            {
                if (otherCardItem != null)
                {
                    ret.deltaScore = cardItem.Score - otherCardItem.Score;
                    ret.deltaEnergy = cardItem.Energy - otherCardItem.Energy;
                }
                else
                {
                    ret.deltaScore = 0;
                    ret.deltaEnergy = 0;
                }
                ret.themeName = cardItem.Card.Theme.Name;
            }
            else
            {
                ret.deltaScore = 0;
                ret.deltaEnergy = 0;
                ret.themeName = null;
            }

            return ret;
        }

        /// <summary>
        /// Always produces MaxMaterial slot entries, padding with null materials, and picks the
        /// probability text from the target's card type and level.
        /// </summary>
        private view.sub.InvenCardIntensifyView.Params GetIntensifyViewData(control.contents.InventoryControl.CardItem cardItem, List<control.contents.InventoryControl.CardItem> materialItems, double discountRate, int price)
        {
            view.sub.InvenCardIntensifyView.Params ret = new view.sub.InvenCardIntensifyView.Params();
            ret.header = control.LocaleControl.GetString(50503001);
            ret.btnRecommendText = control.LocaleControl.GetString(50504001);
            ret.btnTryText = control.LocaleControl.GetString(50504002);
            ret.price = price;

            int maxMaterial = control.contents.InventoryControl.MaxMaterial;
            ret.materialParams = new List<view.sub.InvenMaterialView.Params>();
            for (int i = 0; i < maxMaterial; i++)
            {
                control.contents.InventoryControl.CardItem materialCardItem = (i < materialItems.Count) ? materialItems[i] : null;
                ret.materialParams.Add(GetMaterialViewData(cardItem, materialCardItem, i));
            }
            if (cardItem != null)
            {
                ret.isRCard = cardItem.IsRCard;
                ret.isMaxLevel = cardItem.IsMaxLevel;

                // A normal card below max level shows a success band; at max level a fixed locale
                // text replaces it; R cards always use the band with their own header.
                if (cardItem.IsRCard == false)
                {
                    if (cardItem.IsMaxLevel == false)
                    {
                        ret.probabilityHeader = control.LocaleControl.GetString(50503002);
                        ProbabilityPercent(discountRate, materialItems.Count, out ret.probability, out ret.isLow);
                    }
                    else
                    {
                        ret.probabilityHeader = control.LocaleControl.GetString(50503003);
                        ret.probability = control.LocaleControl.GetString(50503005);
                    }
                }
                else
                {
                    ret.probabilityHeader = control.LocaleControl.GetString(50503004);
                    ProbabilityPercent(discountRate, materialItems.Count, out ret.probability, out ret.isLow);
                }
            }

            return ret;
        }

        /// <summary>
        /// Maps the average material rate to a text band: rates 0.4 and 0.6 over 2 materials give
        /// 0.5, which is then checked against the four thresholds in order.
        /// </summary>
        private void ProbabilityPercent(double rate, int materialCount, out string probabilityText, out bool isLow)
        {
            probabilityText = string.Empty;
            isLow = false;
            // With no materials the summed rate is 0, so the division is skipped and the percent
            // falls into the lowest band.
            double percent = (0.0 < rate) ? (rate / materialCount) : 0;
            // The two lowest bands set isLow; a percent above Intensify_Percent_4 matches no band
            // and leaves the text empty with isLow false.
            if (percent <= control.contents.InventoryControl.Intensify_Percent_1)
            {
                probabilityText = control.LocaleControl.GetString(50703001);
                isLow = true;
            }
            else if (control.contents.InventoryControl.Intensify_Percent_1 < percent && percent <= control.contents.InventoryControl.Intensify_Percent_2)
            {
                probabilityText = control.LocaleControl.GetString(50703002);
                isLow = true;
            }
            else if (control.contents.InventoryControl.Intensify_Percent_2 < percent && percent <= control.contents.InventoryControl.Intensify_Percent_3)
            {
                probabilityText = control.LocaleControl.GetString(50703003);
                isLow = false;
            }
            else if (control.contents.InventoryControl.Intensify_Percent_3 < percent && percent <= control.contents.InventoryControl.Intensify_Percent_4)
            {
                probabilityText = control.LocaleControl.GetString(50703004);
                isLow = false;
            }
        }


        /// <summary>
        /// Params for one material slot: effect and enabled flags come from the target card, image
        /// and stats from the material if present.
        /// </summary>
        private view.sub.InvenMaterialView.Params GetMaterialViewData(control.contents.InventoryControl.CardItem cardItem, control.contents.InventoryControl.CardItem materialCardItem, int index)
        {
            view.sub.InvenMaterialView.Params ret = new view.sub.InvenMaterialView.Params();

            if (cardItem != null)
            {
                ret.isEffect = cardItem.IsRCard;
                // The conditional operator binds loosest, so this reads as (not max level or first
                // slot) ? true : false.
                ret.isEnabled = !cardItem.IsMaxLevel || index == 0 ? true : false; // 최고 레벨 카드는 첫번째 재료만 입력 가능
            }
            if (materialCardItem != null)
            {
                ret.cardParams = control.ViewControl.GetSmallCardViewData(materialCardItem, null, false);
                ret.score = materialCardItem.Score;
                ret.energy = materialCardItem.Energy;
            }
            return ret;
        }

        /// <summary>
        /// Fills a group card's params, reusing the cell's own params object when the scroller
        /// supplies one instead of allocating.
        /// </summary>
        private view.sub.InvenGroupItemView.Params GetGroupViewData(control.contents.InventoryControl.GroupItem groupItem, view.sub.InvenGroupItemView.Params shared = null)
        {
            view.sub.InvenGroupItemView.Params ret = (shared != null) ? shared : new view.sub.InvenGroupItemView.Params();

            int memberCount = groupItem.Group.MemberCount;
            int summaryCount = groupItem.Group.SummaryCount;

            ret.name = groupItem.Group.Name;
            ret.memberCount = memberCount;
            ret.summaryCount = summaryCount;
            // Indexes CardItemList and ArtistList up to MemberCount, so both must hold at least
            // that many entries; card entries may be null.
            ret.cardParams = new List<view.sub.CardSmallView.Params>(memberCount);
            for (int i = 0; i < memberCount; i++)
            {
                ret.cardParams.Add(control.ViewControl.GetSmallCardViewData(groupItem.CardItemList[i], groupItem.Group.ArtistList[i], false));
            }

            ret.gradeHeader = control.LocaleControl.GetString(50103002);
            ret.gradeEmpty = control.LocaleControl.GetString(50103001);
            ret.gradeValue = groupItem.GradeCode;
            // Shows a plus sign and the bonus formatted by ToCommaSeparatedStringI(3) only for a
            // positive bonus, otherwise an empty string.
            ret.gradeText = (0 < groupItem.GradeBonusValue) ? string.Format("+{0}", groupItem.GradeBonusValue.ToCommaSeparatedStringI(3)) : string.Empty;

            ret.themeHeader = control.LocaleControl.GetString(50103004);
            ret.themeEmpty = control.LocaleControl.GetString(50103003);
            control.contents.ThemeControl.Data theme = control.contents.ThemeControl.Find(groupItem.ThemeCode);
            if (theme != null)
            {
                ret.themeLevel = groupItem.ThemeLevel;
                ret.themePath = theme.LargeNameImagePath;
                // Only theme levels 1 to 3 have a text; any other level leaves themeText untouched
                // by this call.
                switch (groupItem.ThemeLevel)
                {
                    case 1:
                        ret.themeText = control.LocaleControl.GetString(10600101);
                        break;
                    case 2:
                        ret.themeText = control.LocaleControl.GetString(10600102);
                        break;
                    case 3:
                        ret.themeText = control.LocaleControl.GetString(10600103);
                        break;
                }
            }
            else
            {
                ret.themeLevel = 0;
            }

            // Positions other than the three handled are skipped, so the summary can end up
            // shorter than summaryCount.
            ret.summary = new List<string>(summaryCount);
            for (int i = 0; i < summaryCount; i++)
            {
                ClientModel.type.PositionType sum = groupItem.Group.Summary[i];
                switch (sum)
                {
                    case ClientModel.type.PositionType.VOCAL:
                        ret.summary.Add(control.LocaleControl.GetString(51003001));
                        break;
                    case ClientModel.type.PositionType.DANCE:
                        ret.summary.Add(control.LocaleControl.GetString(51003002));
                        break;
                    case ClientModel.type.PositionType.RHYTHM:
                        ret.summary.Add(control.LocaleControl.GetString(51003003));
                        break;
                }
            }

            return ret;
        }
        #endregion
    }
}
