/*
 * Drives the music-selection screen. On open it binds view events and broadcast listeners, then
 * walks a chain of states: headphone prompt, special store, help, list building and texture
 * preload, before the view is shown. SelectMusicControl builds the display list from the sort
 * option, the difficulty and at most one open folder tag, and UpdateMusicList hands that list to
 * the scroller, which asks GetSlotViewData for each cell. Selecting a music stores its code in
 * GameControl, loads ranking asynchronously and refreshes the record, info and start-button views.
 * Start goes through install check, rank loading and ticket consumption to the ingame loading
 * scene, and OnClose undoes what OnOpen bound.
 */
namespace com.quaretra.project.app.scene
{
  using System;
  using System.Collections.Generic;
  using System.Text;

  using UnityEngine;
  using UnityEngine.UI;

  using Ext.Event;
  using Ext.Unity3D;
  using Ext.Unity3D.Cdn;
  using Ext.Unity3D.UI;

  using com.quaretra.project.client.model.account;
  using com.quaretra.project.client.model.type;
  using com.quaretra.project.client.model.asset.custom;
  using com.quaretra.project.app.control;
  using com.quaretra.project.app.control.contents;
  using com.quaretra.project.app.control.based;
  using com.quaretra.project.app.util;
  using com.quaretra.project.app.view;
  using com.quaretra.project.app.view.sub;
  using com.quaretra.project.app.view.scene;

  public class SelectMusicScene : Scene
  {
    /// <summary>
    /// Steps of the scene flow recorded through SetState. Entry runs TakeHeadphone, SpecialStore,
    /// Help, the list-building step, Wait and WaitDone in order, and the start button runs
    /// InstallCheck, LoadRankData and GoToIngame.
    /// </summary>
    public enum STATE : int
    {
      TakeHeadphone = 0,
      SpecialStore,
      Help,
      LoadingData,
      Wait,
      WaitDone,
      InstallCheck,
      LoadRankData,
      GoToIngame,
    }

    private SelectMusicView sceneView;

    private MusicPreviewAssist preview;

    /// <summary>
    /// Current list option, toggled by OnSort. Under OPTION.Sort, UpdateSlots and SelectFolder pass
    /// an open folder tag and AutoSelectMusic picks from inside an opened header; under None no
    /// folder tag is passed.
    /// </summary>
    private SelectMusicControl.OPTION sortType;

    /// <summary>
    /// One-shot sounds prepared in OnOpen and played on music selection and folder toggles. OnClose
    /// closes and nulls them, which is why OnBack checks for null before playing.
    /// </summary>
    private MiniAudioCS SFXSelectFastest;

    private MiniAudioCS SFXOpenFastest;

    private MiniAudioCS SFXCloseFastest;

    /// <summary>
    /// Static, so the last opened folder tag outlives this scene instance and is reused on the next
    /// visit. -1 means no folder, and UpdateSlots only passes it on when it is above -1.
    /// </summary>
    private static int finalFolderTag = -1;

    protected override void OnOpen()
    {
      this.Capabilities.Add("topView", null);

      this.preview = new MusicPreviewAssist();

      this.SFXSelectFastest = SoundFx.Optimize(AssetControl.SOUND_SELECT);
      this.SFXOpenFastest = SoundFx.Optimize(AssetControl.SOUND_SELECT);
      this.SFXCloseFastest = SoundFx.Optimize(AssetControl.SOUND_UNEQUIP);

      // Profile and nickname changes redraw the my-record panel, and card get/equip/unequip redraw
      // the info panel. The same method groups are removed in OnClose, so both lists must stay in
      // step.
      BroadcastTunnel<string, object[]>.Add("com.quaretra.account.user.profile", this.OnUpdateUserInfo);
      BroadcastTunnel<string, object[]>.Add("com.quaretra.account.user.nickname", this.OnUpdateUserInfo);
      BroadcastTunnel<string, object[]>.Add("com.quaretra.inventory.card.get", this.OnUpdateCardInfo);
      BroadcastTunnel<string, object[]>.Add("com.quaretra.inventory.card.equip", this.OnUpdateCardInfo);
      BroadcastTunnel<string, object[]>.Add("com.quaretra.inventory.card.unequip", this.OnUpdateCardInfo);

      // The cast assumes this scene's view component is a SelectMusicView; every later step uses
      // sceneView.
      this.sceneView = (SelectMusicView)this.SceneViewComponent;

      this.sceneView.BindEvent(SelectMusicView.EVENT.Record, (int evt, object arg) =>
      {
        OnRecord();
      });

      this.sceneView.BindEvent(SelectMusicView.EVENT.Info, (int evt, object arg) =>
      {
        OnInfo();
      });

      this.sceneView.BindEvent(SelectMusicView.EVENT.Start, (int evt, object arg) =>
      {
        OnStart();
      });

      this.sceneView.BindEvent(SelectMusicView.EVENT.Sort, (int evt, object arg) =>
      {
        OnSort();
      });

      this.sceneView.BindEvent(SelectMusicView.EVENT.Difficult, (int evt, object arg) =>
      {
        // The Difficult event carries the pressed button's GameObject, whose name OnDifficult
        // parses as 0, 1 or 2.
        UnityEngine.GameObject go = (UnityEngine.GameObject)arg;
        OnDifficult(go);
      });

      this.sceneView.SlotView.BindEvent(SelectMusicSlotView.EVENT.Slot, (int evt, object arg) =>
      {
        UnityEngine.GameObject go = (UnityEngine.GameObject)arg;
        OnSelect(go);
      });

      this.sceneView.BtnStart.Text = LocaleControl.GetString(80104001);

      // The view stays hidden until SetStateWaitDone shows it, after the visible textures are
      // preloaded.
      LoadingIndicator.Complete();
      Fade.Close();
      this.sceneView.Hide();

      // Starts the entry chain; each assist's completion callback advances to the next state.
      this.SetStateTakeHeadphone();
    }

    protected override void OnClose()
    {
      // Teardown runs in reverse of OnOpen: preview, cached sounds, view events, then broadcast
      // listeners.
      this.preview.StopPreview();

      if (null != this.SFXSelectFastest)
      {
        this.SFXSelectFastest.Close();
        this.SFXSelectFastest = null;
      }

      if (null != this.SFXOpenFastest)
      {
        this.SFXOpenFastest.Close();
        this.SFXOpenFastest = null;
      }

      if (null != this.SFXCloseFastest)
      {
        this.SFXCloseFastest.Close();
        this.SFXCloseFastest = null;
      }

      this.sceneView.RemoveEvent(SelectMusicView.EVENT.Record);
      this.sceneView.RemoveEvent(SelectMusicView.EVENT.Info);
      this.sceneView.RemoveEvent(SelectMusicView.EVENT.Start);
      this.sceneView.RemoveEvent(SelectMusicView.EVENT.Sort);
      this.sceneView.RemoveEvent(SelectMusicView.EVENT.Difficult);
      this.sceneView.SlotView.RemoveEvent(SelectMusicSlotView.EVENT.Slot);

      BroadcastTunnel<string, object[]>.Remove("com.quaretra.account.user.profile", this.OnUpdateUserInfo);
      BroadcastTunnel<string, object[]>.Remove("com.quaretra.account.user.nickname", this.OnUpdateUserInfo);
      BroadcastTunnel<string, object[]>.Remove("com.quaretra.inventory.card.get", this.OnUpdateCardInfo);
      BroadcastTunnel<string, object[]>.Remove("com.quaretra.inventory.card.equip", this.OnUpdateCardInfo);
      BroadcastTunnel<string, object[]>.Remove("com.quaretra.inventory.card.unequip", this.OnUpdateCardInfo);

      SceneControl.IsUpdateGC = true;
    }

    protected override void OnBack()
    {
      // Back is ignored while the view reports a touch lock. Otherwise it plays the close sound
      // and opens the lobby scene.
      if (this.sceneView.IsTouchLockActive)
      {
        return;
      }

      if (null != this.SFXCloseFastest)
      {
        this.SFXCloseFastest.Play();
      }

      LoadingIndicator.Active();
      this.SetStateOpenScene(SceneControl.SCENE_TYPE.Lobby, null);
    }

    protected override void OnUpdate()
    {
      // Both calls run on each scene update: the sleep-timeout setting is reapplied and the
      // preview's stop volume is advanced.
      SleepTimeoutWrapper.UpdateSystemSetting();
      this.preview.UpdateStopPreviewVolume();
    }

    private void OnUpdateUserInfo(params object[] args)
    {
      // -1 means no music is selected, so there is no record to redraw.
      if (-1 != GameControl.SelectedMusicCode)
      {
        Record record = GameControl.GetRecord(GameControl.SelectedMusicCode);
        this.sceneView.MyRecordView.Refresh(this.GetMyRecordViewData(record));
      }
    }

    private void OnUpdateCardInfo(params object[] args)
    {
      // Unity's bool conversion on components also rejects destroyed objects. GetInfoViewData
      // returns null when SelectedMusic is null, and Refresh then receives null. SelectMusic also
      // calls this method directly with no arguments.
      if (this.sceneView && this.sceneView.InfoView)
      {
        this.sceneView.InfoView.Refresh(this.GetInfoViewData(GameControl.SelectedMusic));
      }
    }

    private void SetStateTakeHeadphone()
    {
      this.SetState(SelectMusicScene.STATE.TakeHeadphone);

      TakeHeadphoneAssist.Open(() =>
      {
        SetStateSpecialStore();
      });
    }

    private void SetStateSpecialStore()
    {
      this.SetState(SelectMusicScene.STATE.SpecialStore);

      // Records an entry event for this screen before the special store popup opens.
      SpecialStoreControl.Increase(PrintSight.SELECT_MUSIC, ActionType.ENTRY);
      SpecialStoreAssist.Open(() =>
      {
        SetStateHelp();
      }, false);
    }

    private void SetStateHelp()
    {
      this.SetState(SelectMusicScene.STATE.Help);

      HelpAssist.Open(HelpControl.STATE.Music, () =>
      {
        SetStateLoadingData();
      });
    }

    private void SetStateLoadingData()
    {
      this.SetState(SelectMusicScene.STATE.LoadRankData);

      // Counts how many times the state task below has run.
      int idleFrame = 0;

      BgmPlayer.StopAll();

      SleepTimeoutWrapper.SetSystemSetting();

      // Order matters here. UpdateSlots builds DisplayList, UpdateMusicList sizes the scroller
      // from it, AutoSelectMusic picks from it, and the final call scrolls to the pick.
      MusicControl.UpdateDisplayList();
      GameControl.UnlockMission.Update();

      this.UpdateSlots();
      this.UpdateMusicList();
      this.AutoSelectMusic();
      this.UpdateAndScrollToSelectedMusic(false);

      // On the first run idleFrame is 0 and only increments; on the second run it is 1, so
      // SetStateWait fires. This leaves one update between building the list and reading the
      // scroller's visible range.
      this.AddStateTask(() =>
      {
        if (1 <= idleFrame)
        {
          this.SetStateWait();
        }

        idleFrame++;
      });
    }

    private void SetStateWait()
    {
      this.SetState(SelectMusicScene.STATE.Wait);

      List<WWWFile.DownloadPath> pathList = new List<WWWFile.DownloadPath>();
      // Collects download paths only for the slots in the scroller's current visible range.
      if (0 < SelectMusicControl.DisplayList.Count)
      {
        int startDataIndex = this.sceneView.SlotView.Scroller.StartDataIndex;
        int endDataIndex = this.sceneView.SlotView.Scroller.EndDataIndex;
        int slotCount = this.sceneView.SlotView.Scroller.NumberOfCells;

        // Walks from StartDataIndex, wrapping modulo NumberOfCells, and stops on reaching
        // EndDataIndex, which is itself not visited. Example: start 3, end 7, 20 cells visits 3,
        // 4, 5 and 6; start 18, end 2 visits 18, 19, 0 and 1.
        for (int musicIndex = startDataIndex; ; )
        {
          SelectMusicControl.Slot slot = SelectMusicControl.DisplayList[musicIndex];
          if (null != slot)
          {
            slot.ExtractPath(pathList);
          }

          musicIndex++;
          musicIndex = (0 != slotCount) ? musicIndex % slotCount : 0;
          if (endDataIndex == musicIndex)
          {
            break;
          }
        }
      }

      LoadingIndicator.Active();
      // The loading indicator stays active until every collected texture is preloaded, and then
      // the view is shown.
      AssetControl.PreloadTexture(pathList, () =>
      {
        LoadingIndicator.Complete();
        this.SetStateWaitDone();
      });
    }

    private void SetStateWaitDone()
    {
      this.SetState(SelectMusicScene.STATE.WaitDone);

      sceneView.Show();
      sceneView.Anim.ForcePlay(true);

      // Reapplies the stored difficulty to refresh the difficulty buttons and background video,
      // then resets sortType to None and the sort button with it.
      this.SetDifficult(GameControl.SelectedDifficult);
      this.SetSortState(SelectMusicControl.OPTION.None);
    }

    private void SetStateInstallCheck()
    {
      this.SetState(SelectMusicScene.STATE.InstallCheck);

      // When the callback reports false, the scene stays in InstallCheck and nothing further
      // happens.
      InstallMusicAssist.Open((bool isOk) =>
      {
        if (isOk)
        {
          this.SetStateLoadRankData();
        }
      }, false);
    }

    private void SetStateLoadRankData()
    {
      this.SetState(SelectMusicScene.STATE.LoadRankData);

      DateTime now = TimeControl.CurrentTime;
      MusicControl.Data musicData = GameControl.SelectedMusic;

      LoadingIndicator.Active();
      // Forces a fresh summary ranking load for the selected music. Only after it returns does the
      // start sound play and the ticket-consumption animation run, passing one less than the
      // current headphone count.
      MusicRankingControl.LoadRankData(musicData.Code, true, MusicRank.Type.Summary, (MusicRankingControl.Data rankData) =>
      {
        LoadingIndicator.Complete();

        SoundFx.Play(AssetControl.SOUND_START);

        TopView.PlayConsumeTicket((UserControl.Headphone - 1), () =>
        {
          this.SetStateGoToIngame();
        });
      }, true);
    }

    private void SetStateGoToIngame()
    {
      this.SetState(SelectMusicScene.STATE.GoToIngame);

      // The 0.7 s preview fade-out runs alongside the 0.5 s black screen fade. The video is closed
      // and the play mode is set only once the screen is black.
      this.preview.StopPreviewWithFadeOut(0.7f);

      Fade.Out(Color.black, 0.5f, () =>
      {
        BackgroundVideo.Close();

        // game
        GameControl.PlayMode = GameControl.PLAYMODE_TYPE.Game;
        this.SetStateOpenScene(SceneControl.SCENE_TYPE.IngameLoading, null);
      });
    }

    private void SetDifficult(Difficult difficult)
    {
      // Stored in GameControl so the choice persists across scenes. This does not rebuild the
      // list; OnDifficult calls UpdateSlots afterwards.
      GameControl.SelectedDifficult = difficult;

      this.sceneView.RefreshDifficult((int)GameControl.SelectedDifficult);

      BackgroundVideo.Open((int)ViewControl.GetMovieType(SceneControl.SCENE_TYPE.SelectMusic), true);
    }

    private void SetSortState(SelectMusicControl.OPTION sort)
    {
      // Only the field and the sort button change here; callers rebuild the list themselves.
      sortType = sort;

      this.sceneView.RefreshSort(sortType == SelectMusicControl.OPTION.Sort);
    }

    private void UpdateSlots()
    {
      // null folderTags means no folder is opened.
      int[] folderTags = null;
      if (sortType == SelectMusicControl.OPTION.Sort)
      {
        MusicControl.Data selectedMusic = GameControl.SelectedMusic;
        if (null != selectedMusic)
        {
          // In Sort mode with a selected music, a music not cleared on the current difficulty
          // opens folder tag 200000, and a cleared one opens its own folder. With no selection,
          // finalFolderTag keeps its last value but is not passed on.
          if (!GameControl.IsCleared(selectedMusic, GameControl.SelectedDifficult))
          {
            finalFolderTag = 200000;
          }
          else
          {
            finalFolderTag = SelectMusicControl.ToFolderTag(selectedMusic);
          }

          if (-1 < finalFolderTag)
          {
            folderTags = new int[] { finalFolderTag };
          }
        }
      }
      SelectMusicControl.Open(sortType, GameControl.SelectedDifficult, folderTags);
    }

    // 정렬 조건, 잠금해제조건, 데이터 없는 경우 자동 선택 함.
    private short AutoSelectMusic()
    {
      // Selection priority: a forced code, which is consumed once and reset to -1; then the unlock
      // mission's music for this difficulty; then the challenge mission's music; then a random
      // pick.
      GameControl.SelectedMusicCode = -1;

      // 강제 선택값 설정되어 있을 경우
      if (0 <= GameControl.ForceSelectedMusicCode)
      {
        GameControl.SelectedMusicCode = GameControl.ForceSelectedMusicCode;
        GameControl.ForceSelectedMusicCode = -1;
      }

      if (0 > GameControl.SelectedMusicCode)
      {
        GameControl.SelectedMusicCode = GameControl.UnlockMission.GetMusicCode(GameControl.SelectedDifficult);
      }

      if (0 > GameControl.SelectedMusicCode)
      {
        GameControl.SelectedMusicCode = GameControl.ChallengeMission.MusicCode;
      }

      if (0 > GameControl.SelectedMusicCode)
      {
        if (sortType == SelectMusicControl.OPTION.None)
        {
          // In the flat list, the code becomes a random integer in [0, DisplayList.Count).
          GameControl.SelectedMusicCode = (short)UnityEngine.Random.Range(0, SelectMusicControl.DisplayList.Count);
        }
        else
        {
          int headerIndex = SelectMusicControl.FindFirstOpenedHeaderIndex(0, SelectMusicControl.DisplayList.Count);
          if (-1 < headerIndex)
          {
            SelectMusicControl.Slot headerSlot = SelectMusicControl.DisplayList[headerIndex];
            SelectMusicControl.FoldableData foldable = (SelectMusicControl.FoldableData)headerSlot.Data;

            // The integer Random.Range excludes its upper bound, so the offset from the header is
            // 1 to SubSlotCount - 1. If that slot has no music, the code stays -1.
            int otherIndex = UnityEngine.Random.Range(1, foldable.SubSlotCount);

            SelectMusicControl.Slot musicSlot = SelectMusicControl.DisplayList[headerIndex + otherIndex];
            MusicControl.Data musicData = musicSlot.Music;
            if (null != musicData)
            {
              GameControl.SelectedMusicCode = musicData.Code;
            }
          }
        }
      }

      // The scene generation is captured so a ranking reply that arrives after a scene change is
      // dropped instead of touching this view.
      int generation = SceneControl.Generation;
      MusicRankingControl.LoadRankData(GameControl.SelectedMusicCode, false, MusicRank.Type.Summary, (MusicRankingControl.Data rankData) =>
      {
        if (SceneControl.Generation != generation)
        {
          return;
        }

        Record myRecord = GameControl.GetRecord(GameControl.SelectedMusicCode);
        MusicRankingControl.MusicRanking ranking = (null != rankData) ? rankData.CalcWorldRanker(UserControl.Me, myRecord) : null;

        this.sceneView.WorldRecordView.Refresh(this.GetWorldRecordViewData(ranking));
        this.sceneView.MyRecordView.Refresh(this.GetMyRecordViewData(myRecord));
      }, true);

      return GameControl.SelectedMusicCode;
    }

    private void UpdateAndScrollToSelectedMusic(bool scrollAnim)
    {
      if (-1 < GameControl.SelectedMusicCode)
      {
        // force is true so the current code is still refreshed and scrolled to even though it is
        // unchanged.
        this.SelectMusic(GameControl.SelectedMusicCode, true, true, scrollAnim);
      }
      else
      {
        this.DeselectMusic(false);
      }
    }

    private void SelectMusic(short musicCode, bool force, bool scroll, bool isTween)
    {
      // A non-forced pick of the already selected code, such as tapping the selected item again,
      // does nothing.
      if (!(force) && (musicCode == GameControl.SelectedMusicCode))
      {
        return;
      }

      GameControl.SelectedMusicCode = musicCode;
      if (-1 < GameControl.SelectedMusicCode)
      {
        int musicIndex = SelectMusicControl.FindMusicIndex(GameControl.SelectedMusicCode);
        // The selected code may sit inside a folder that is currently collapsed, or be absent
        // under the current sort. The slots are rebuilt once and the lookup is repeated. If it is
        // still absent after the rebuild, the selection is cleared.
        if (-1 == musicIndex)
        {
          this.UpdateSlots();
          this.UpdateMusicList();
          musicIndex = SelectMusicControl.FindMusicIndex(GameControl.SelectedMusicCode);
          if (-1 == musicIndex)
          {
            this.DeselectMusic(false);
            return;
          }
        }

        SelectMusicControl.Slot slot = SelectMusicControl.DisplayList[musicIndex];

        MusicControl.Data musicData = slot.Music;
        int generation = SceneControl.Generation;
        // Ranking is loaded without forcing. The preview starts only when this reply arrives for
        // the same scene generation.
        MusicRankingControl.LoadRankData(musicData.Code, false, MusicRank.Type.Summary, (MusicRankingControl.Data rankData) =>
        {
          // When the scene has changed, the record views are left alone and no preview is started.
          if (SceneControl.Generation != generation)
          {
            return;
          }

          Record myRecord = GameControl.GetRecord(musicData.Code);
          MusicRankingControl.MusicRanking ranking = (null != rankData) ? rankData.CalcWorldRanker(UserControl.Me, myRecord) : null;

          this.sceneView.WorldRecordView.Refresh(this.GetWorldRecordViewData(ranking));
          this.sceneView.MyRecordView.Refresh(this.GetMyRecordViewData(myRecord));
          preview.PlayPreview(musicData);
        }, true);

        // GameControl.SelectedMusicCode is already updated here, so the info panel and slot
        // highlights follow the new selection.
        this.OnUpdateCardInfo();
        this.sceneView.SlotView.Refresh();

        if (scroll)
        {
          this.sceneView.SlotView.JumpToDataIndex(musicIndex, isTween);
        }

        // The start button's state depends on the music's lock and on the current difficulty.
        this.SetButton(slot.Music);
      }
      else // musicCode가 -1
      {
        this.DeselectMusic(false);
      }
    }

    private void SelectFolder(int slotIndex, SelectMusicControl.Slot slot, bool open)
    {
      SelectMusicControl.FoldableData foldableInfo = (SelectMusicControl.FoldableData)slot.Data;

      // Scroll position is kept so the list does not jump when it is rebuilt with a different
      // folder open.
      float lastPosition = this.sceneView.SlotView.ScrollPosition;
      int[] openFolders = null;

      if (open)
      {
        finalFolderTag = foldableInfo.FolderTag;
        // Only one folder tag is passed, so opening one folder collapses any other; closing passes
        // null.
        openFolders = new int[] { finalFolderTag };
        int currentlyOpenedIndex = SelectMusicControl.FindFirstOpenedHeaderIndex(0, SelectMusicControl.DisplayList.Count);
        // If the folder being collapsed lies above the clicked header, its cells vanish above the
        // view, so the position is pulled back. Example: an open folder with 4 songs and Space 120
        // gives (4 + 1) × 120 = 600 removed.
        if ((currentlyOpenedIndex != -1) && (currentlyOpenedIndex < slotIndex))
        {
          SelectMusicControl.Slot currentlyOpenedSlot = SelectMusicControl.DisplayList[currentlyOpenedIndex];
          SelectMusicControl.FoldableData currentlyOpendFoldableData = (SelectMusicControl.FoldableData)currentlyOpenedSlot.Data;
          int currentlyOpenedCellCount = currentlyOpendFoldableData.SubSlotCount + 1;
          lastPosition = lastPosition - ((currentlyOpenedCellCount) * sceneView.SlotView.Space);
        }
      }

      SelectMusicControl.Open(sortType, GameControl.SelectedDifficult, openFolders);
      this.UpdateMusicList(lastPosition, true);

      if (open)
      {
        // After the rebuild, the slot right after the opened header is its first music, and it is
        // selected and scrolled to.
        int headerIndex = SelectMusicControl.FindHeaderIndex(finalFolderTag);
        SelectMusicControl.Slot foldableSlot = SelectMusicControl.DisplayList[headerIndex + 1];

        MusicControl.Data firstMusicData = foldableSlot.Music;
        if (null != firstMusicData)
        {
          this.SelectMusic(firstMusicData.Code, true, true, true);
        }
        else
        {
          this.DeselectMusic(false);
        }
      }
      else if (-1 == SelectMusicControl.FindMusicIndex(GameControl.SelectedMusicCode))
      {
        // 현재 선택해제
        this.DeselectMusic(false);
      }
    }

    private void SetButton(MusicControl.Data musicData)
    {
      // Start is enabled for unlocked music. For locked music it is enabled only when that music
      // is the unlock mission for the current difficulty or has been cleared on it.
      bool isUnLock = GameControl.IsUnlock(musicData);
      // 버튼만 처리함
      if (isUnLock)
      {
        this.sceneView.BtnStart.Interactable = true;
      }
      else
      {
        Difficult selectedDifficult = GameControl.SelectedDifficult;
        bool isUnlockMission = GameControl.UnlockMission.IsMision(musicData, selectedDifficult);
        bool isCleared = GameControl.IsCleared(musicData, selectedDifficult);

        this.sceneView.BtnStart.Interactable = (isUnlockMission || isCleared);
      }
    }

    private void DeselectMusic(bool stopMusic)
    {
      // The preview is stopped only when stopMusic is true; the record panels, info panel and
      // start button are reset in every case.
      if (stopMusic)
      {
        this.preview.StopPreviewWithFadeOut(0.7f);
      }

      GameControl.SelectedMusicCode = -1;

      this.sceneView.WorldRecordView.Refresh(this.GetWorldRecordViewData(null));
      this.sceneView.MyRecordView.Refresh(this.GetMyRecordViewData(null));
      this.sceneView.InfoView.Refresh(null);
      this.sceneView.BtnStart.Interactable = false;
    }

    private void OnSelect(UnityEngine.GameObject go)
    {
      try
      {
        if (null != go)
        {
          // A cell's GameObject name holds its display-list index. A bad name or index throws and
          // is logged by the catch below.
          int slotIndex = int.Parse(go.name);

          SelectMusicControl.Slot slot = SelectMusicControl.DisplayList[slotIndex];
          if (slot.Type.Equals(SelectMusicControl.TYPE.Music))
          {
            this.SFXSelectFastest.Play();
            this.SelectMusic(slot.Music.Code, false, true, true);
          }
          else if (slot.Type == SelectMusicControl.TYPE.Header)
          {
            SelectMusicControl.FoldableData foldableData = (SelectMusicControl.FoldableData)slot.Data;
            // Tapping a header toggles it: a closed folder opens with the open sound, an open one
            // closes with the close sound.
            bool open = !foldableData.IsOpened;

            if (open)
            {
              this.SFXOpenFastest.Play();
            }
            else
            {
              this.SFXCloseFastest.Play();
            }

            this.SelectFolder(slotIndex, slot, open);
          }
        }
      }
      catch (Exception e)
      {
        Debug.LogError(e.ToString());
      }
    }

    private void OnRecord()
    {
      SoundFx.Play(AssetControl.SOUND_SELECT);

      MusicRankingAssist.Open(null);
    }

    private void OnInfo()
    {
      SoundFx.Play(AssetControl.SOUND_SELECT);
      
      // Passes the selected music's group so the inventory scene opens on it.
      InventoryControl.SelectedGroupCode = GameControl.SelectedMusic.GroupCode;


      LoadingIndicator.Active();
      this.SetStateOpenScene(SceneControl.SCENE_TYPE.Inventory, null);
    }

    private void OnStart()
    {
      SoundFx.Play(AssetControl.SOUND_SELECT);

      // 튜토리얼 단계중 프로필 설정이 완료되었다면 시작시 체험권 체크
      if ((TutorialControl.IsProfileSettingCompleted) && (0 >= UserControl.Headphone))
      {
        SpecialStoreControl.Increase(PrintSight.SELECT_MUSIC, ActionType.SHORTAGE_HEADPHONE);

        SpecialStoreAssist.Open(() =>
        {
          // HeadphoneShortage
          ViewControl.OpenHeadphoneShortagePopup(() =>
          {
            TapjoyControl.TrackEvent("04_flow", "shopHeadphone", "lackHeadphone", null, "quantity", 1);

            StoreAssist.Open(view.popup.StorePopup.TYPE.Headphone, null);
          });

        }, false);
      }
      else
      {
        // 게임 시작
        this.SetStateInstallCheck();
      }
    }

    private void OnSort()
    {
      SoundFx.Play(AssetControl.SOUND_SELECT);

      // Toggles between Sort and None, then rebuilds and returns to the current selection without
      // scroll animation.
      this.SetSortState((SelectMusicControl.OPTION.Sort == sortType) ? SelectMusicControl.OPTION.None : SelectMusicControl.OPTION.Sort);
      this.UpdateSlots();
      this.UpdateMusicList();
      this.UpdateAndScrollToSelectedMusic(false);
    }

    private void OnDifficult(UnityEngine.GameObject go)
    {
      // Button names 0, 1 and 2 map to easy, normal and hard. Any other value changes nothing, but
      // the list is still rebuilt.
      int name = int.Parse(go.name);

      switch (name)
      {
        case 0:
          SoundFx.Play(AssetControl.SOUND_EASY);
          this.SetDifficult(Difficult.EASY);
          break;
        case 1:
          SoundFx.Play(AssetControl.SOUND_NORMAL);
          this.SetDifficult(Difficult.NORMAL);
          break;
        case 2:
          SoundFx.Play(AssetControl.SOUND_HARD);
          this.SetDifficult(Difficult.HARD);
          break;
      }

      // Folder contents and lock states depend on difficulty, so the slots are rebuilt and the
      // selection is looked up again.
      this.UpdateSlots();
      this.UpdateMusicList();
      this.UpdateAndScrollToSelectedMusic(false);
    }

    private void UpdateMusicList(float lastPosition = -1, bool isAnimation = false)
    {
      int slotCount = SelectMusicControl.DisplayList.Count;
      // The scroller receives the slot count and a factory. Each cell's own Param object is passed
      // as shared so GetSlotViewData fills it instead of allocating.
      this.sceneView.SlotView.SetSlot(slotCount, (SelectMusicSlotCellView view, int index) =>
      {
        return GetSlotViewData(SelectMusicControl.DisplayList[index], view.GetParam());
      });
    }

    // GetParams.
    private SelectMusicRecordView.Params GetWorldRecordViewData(MusicRankingControl.MusicRanking ranking)
    {
      SelectMusicRecordView.Params viewData = new SelectMusicRecordView.Params();

      viewData.isWorldRecord = true;
      string noRecordText = LocaleControl.GetString(80303002);

      // With no ranking, the panel shows a placeholder nickname, score 0 and no profile image.
      if (null != ranking)
      {
        viewData.profilePath = ViewControl.ToProfilePath(ranking.ProfileArtistCode);
        viewData.nickname = ranking.Name;
        viewData.score = ranking.Score;
        viewData.noRecord = noRecordText;
      }
      else
      {
        viewData.profilePath = null;
        viewData.nickname = LocaleControl.GetString(80303001);
        viewData.score = 0;
        viewData.noRecord = noRecordText;
      }

      return viewData;
    }

    private SelectMusicRecordView.Params GetMyRecordViewData(Record record)
    {
      SelectMusicRecordView.Params viewData = new SelectMusicRecordView.Params();

      viewData.isWorldRecord = false;

      // The user's profile image and nickname are shown only when UserControl.IsOpened; otherwise
      // the same placeholder as the world panel is used.
      if (UserControl.IsOpened)
      {
        viewData.profilePath = ViewControl.ToProfilePath(UserControl.ProfileArtistCode);
        viewData.nickname = UserControl.Nickname;
      }
      else
      {
        viewData.profilePath = null;
        viewData.nickname = LocaleControl.GetString(80303001);
      }

      string noRecordText = LocaleControl.GetString(80303002);
      if (null != record)
      {
        viewData.score = record.highscore;
        viewData.noRecord = noRecordText;
      }
      else
      {
        viewData.score = 0;
        viewData.noRecord = noRecordText;
      }

      return viewData;
    }

    private SelectMusicInfoView.Params GetInfoViewData(MusicControl.Data musicData)
    {
      if (null != musicData)
      {
        SelectMusicInfoView.Params viewData = new SelectMusicInfoView.Params();

        InventoryControl.GroupItem groupItem = InventoryControl.FindToGroupItem(musicData.GroupCode);
        GroupControl.Data group = groupItem.Group;

        // 멤버 정보 투입
        short memberCount = group.MemberCount;
        viewData.memberCount = memberCount;
        viewData.cardParams = new List<CardSmallView.Params>();
        // Pairs CardItemList[i] with ArtistList[i] for each member, so both lists need at least
        // MemberCount entries.
        for (int index = 0; index < memberCount; index++)
        {
          viewData.cardParams.Add(ViewControl.GetSmallCardViewData(groupItem.CardItemList[index], group.ArtistList[index]));
        }

        // 등급보너스 정보 투입
        int gradeBonusValue = groupItem.GradeBonusValue;
        // The grade bonus is shown only when positive; zero or negative hides it.
        if (0 < gradeBonusValue)
        {
          viewData.isGrade = true;
          viewData.gradeBonusSign = "+";
          viewData.gradeBonusValue = gradeBonusValue;
        }
        else
        {
          viewData.isGrade = false;
        }

        // Theme levels 1 to 3 choose a text; any other level leaves themeText unset.
        switch (groupItem.ThemeLevel)
        {
          case 1:
            viewData.themeText = LocaleControl.GetString(10600101);
            break;

          case 2:
            viewData.themeText = LocaleControl.GetString(10600102);
            break;

          case 3:
            viewData.themeText = LocaleControl.GetString(10600103);
            break;
        }

        return viewData;
      }

      return null;
    }

    private SelectMusicSlotCellView.Param GetSlotViewData(SelectMusicControl.Slot slot, SelectMusicSlotCellView.Param shared = null)
    {
      // Because a reused Param is filled, fields of the other slot type keep their previous
      // values; a header cell, for example, may still hold an old itemParams.
      SelectMusicSlotCellView.Param viewData = (null != shared) ? shared : new SelectMusicSlotCellView.Param();

      switch (slot.Type)
      {
        case SelectMusicControl.TYPE.Header:
          {
            SelectMusicControl.FoldableData foldable = (SelectMusicControl.FoldableData)slot.Data;

            viewData.type = SelectMusicSlotCellView.TYPE.Header;
            viewData.isOpened = foldable.IsOpened;
            viewData.headerParams = this.GetFoldingOpenViewData(slot);
          }
          break;

        case SelectMusicControl.TYPE.Music:
          {
            viewData.type = SelectMusicSlotCellView.TYPE.Music;

            viewData.itemParams = this.GetMusicItemViewData(slot.Music);
          }
          break;
      }

      return viewData;
    }

    private SelectMusicFoldingView.Param GetFoldingOpenViewData(SelectMusicControl.Slot slot)
    {
      SelectMusicControl.FoldableData foldableInfo = (SelectMusicControl.FoldableData)slot.Data;

      // A locked folder gets no emblem path.
      bool isFolderLocked = SelectMusicControl.FolderTagIsLocked(foldableInfo.FolderTag);
      return new SelectMusicFoldingView.Param()
      {
        emblemPath = (isFolderLocked ? null : slot.GroupItem.Group.EmblemImagePath),
        difficult = (int)GameControl.SelectedDifficult,
        playListHeader = LocaleControl.GetString(80103007),
        playListCount = foldableInfo.SubSlotCount,
        starCount = string.Format(LocaleControl.GetString(80901001), foldableInfo.StarCurrent, foldableInfo.StarMax),
      };
    }

    private SelectMusicItemView.Params GetMusicItemViewData(MusicControl.Data musicData)
    {
      Difficult difficult = GameControl.SelectedDifficult;
      SelectMusicItemView.Params viewData = new SelectMusicItemView.Params();

      {
        viewData.musicCode = musicData.Code;
        // The lambda reads GameControl.SelectedMusicCode when it is called, so a cell redrawn
        // after the selection changes shows the new highlight without rebuilding its params.
        viewData.isSelectedFunc = (short musicCode) =>
        {
          return (musicCode == GameControl.SelectedMusicCode);
        };

        viewData.isMission = GameControl.UnlockMission.IsMision(musicData, difficult);
        viewData.isChallenge = GameControl.ChallengeMission.IsMision(musicData, difficult);
        viewData.challengeCount = GameControl.ChallengeMission.TryCount;

        {
          bool isUnlock = GameControl.IsUnlock(musicData);
          bool isCleared = GameControl.IsCleared(musicData, difficult);
          // A music counts as locked only when it is neither unlocked nor cleared on the current
          // difficulty.
          viewData.isLocked = (!(isUnlock) && !(isCleared));
        }

        viewData.albumPath = musicData.AlbumImagePath;

        viewData.itemParams = ViewControl.GetAlbumItemViewData(musicData);
      }

      return viewData;
    }
  }
}
