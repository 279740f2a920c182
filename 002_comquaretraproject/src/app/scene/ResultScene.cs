/*
 * Runs the result screen after a play as a chain of states. Each SetStateX method records a STATE,
 * does its work and then calls the next step, in one of three ways: directly, from a server or
 * popup callback, or from a state task that polls an animation until it stops. On open it reads
 * the shared GameControl results and fills the music, card score, note count and score panels, and
 * the touch lock stays up until the chain reaches Complete. The chain reports the stage to the
 * server, settles any challenge mission, plays the star, score and stage animations, and shows the
 * record, leader card and reward popups. Menu, Next or back then start a second chain: it
 * refreshes the weekly league ranking, shows the reversal and headphone popups, and picks a hidden
 * game or the requested scene.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Ext.Collection.AntiGC;
using Ext.String;
using static Ext.Unity3D.Cdn.WWWFile;
using com.quaretra.project.client;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.scene;
using com.quaretra.project.app.view.sub;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.control.contents.model;
using com.quaretra.project.app.util;
using com.quaretra.project.client.model.type;
namespace com.quaretra.project.app.scene {
  public class ResultScene : Scene {
    /// <summary>
    /// Labels passed to SetState as the flow moves on. The declared order is not the run order,
    /// because the League and CheckHidden states run only after Menu or Next starts the leave
    /// chain.
    /// </summary>
    public enum STATE {
      Wait = 0,
      WaitDone,
      CompleteStage,
      CheckChallenge,
      MusicGetRank,
      StarAnim,
      ScoreAnim,
      StageAnim,
      NewRecord,
      RankingLeaderCard,
      ResultReward,
      Complete,
      Leave,
      LeagueWeeklyRank,
      LeagueRankingReversal,
      LeagueRankingReward,
      CheckHidden,
      NextScene,
    }

    /// <summary>
    /// Holds the count-up progress of one card's score. ScoreAnims keeps one per scored card, in
    /// the same index order as CardScoresWithScore. SetStateScoreAnim sets AnimTime, and the card
    /// list callback reads Progress to draw a partial score.
    /// </summary>
    class ScoreAnim {
      public float AnimTime;
      public float Progress;
      public bool IsPlaying;
      public ScoreAnim() {
        AnimTime = 0.0f;
        Progress = 0.0f;
        // IsPlaying starts true, so IngameScoreAnim cannot report done until every card's Progress
        // has reached 1.
        IsPlaying = true;
      }
    }
    ResultView sceneView;
    List<ScoreAnim> ScoreAnims;
    /// <summary>
    /// Snapshot of MyRanking taken before the league ranking is fetched again.
    /// SetStateLeagueRankingReversal compares the new rank with it to detect an overtake.
    /// </summary>
    LeagueControl.WeeklyRanking PrevRanking;
    /// <summary>
    /// World top ranker for the selected music, or null when there is none. It decides whether the
    /// new record popup gets the world record title.
    /// </summary>
    MusicRankingControl.MusicRanking WorldRanker;
    /// <summary>
    /// Count returned by StageComplete. It is the number of headphones granted and the number of
    /// ranking rows below the player that are marked Degrade.
    /// </summary>
    int whelmCount;
    bool isUnlockMission;
    bool isChallengeMission;
    /// <summary>
    /// Read once on open. The challenge checks in CheckChallenge, ScoreAnim and StageAnim all
    /// compare against this value.
    /// </summary>
    int challengeTargetScore;

    protected override void OnOpen() {
      Capabilities.Add(
        "topView", null
      );

      // main bgm 설정
      BgmPlayer.PlaySingle(AssetControl.BGM_RESULT, true);

      GameControl.Results results = GameControl.ResultsInstance;
      // This count sizes ScoreAnims and the card list. InitContents reads index 0 of the list, so
      // an empty list would throw there.
      int validMemberCount = results.CardScoresWithScore.Count;

      sceneView = (ResultView)SceneViewComponent;
      // Each event bound here is removed by the same key in OnClose.
      sceneView.BindEvent(
        (int)ResultView.EVENT.Card,
        (int evt, object arg) => {
          this.OnCard();
        }
      );
      sceneView.BindEvent(
        (int)ResultView.EVENT.Note,
        (int evt, object arg) => {
          this.OnNote();
        }
      );
      sceneView.BindEvent(
        (int)ResultView.EVENT.Menu,
        (int evt, object arg) => {
          this.OnMenu();
        }
      );
      sceneView.BindEvent(
        (int)ResultView.EVENT.Next,
        (int evt, object arg) => {
          this.OnNext();
        }
      );

      MusicControl.Data musicData = GameControl.SelectedMusic;
      // The mission flags are captured once here and reused by later states. SetStateResultReward
      // asks UnlockMission.IsMision again instead of reading this field.
      isUnlockMission = GameControl.UnlockMission.IsMision(
        musicData, GameControl.SelectedDifficult
      );
      isChallengeMission = GameControl.ChallengeMission.IsMision(
        musicData, GameControl.SelectedDifficult
      );
      challengeTargetScore = GameControl.ChallengeMission.TargetScore;

      // InitContents creates ScoreAnims, which SetStateScoreAnim and IngameScoreAnim later index
      // by card.
      InitMusic();
      InitContents(validMemberCount);
      InitNote();
      InitScore();

      sceneView.BtnMenu.Text = LocaleControl.GetString(100704002);
      sceneView.BtnNext.Text = LocaleControl.GetString(100704001);
      // Next stays disabled until SetStateCompete enables it at the end of the result flow.
      sceneView.BtnNext.Interactable = false;

      sceneView.ShowCardList();
      // The touch lock also makes OnBack do nothing until SetStateCompete hides it.
      sceneView.ShowTouchLock();

      SetStateWait();
    }

    protected override void OnClose() {
      // 인게임에서 해금, 조각모으기를 사용할 수 있기 때문에
      // gc를 업데이트 하도록 한다.
      SceneControl.IsUpdateGC = true;

      sceneView.RemoveEvent((int)ResultView.EVENT.Card);
      sceneView.RemoveEvent((int)ResultView.EVENT.Note);
      sceneView.RemoveEvent((int)ResultView.EVENT.Menu);
      sceneView.RemoveEvent((int)ResultView.EVENT.Next);
    }

    protected override void OnBack() {
      // Back is ignored while the result flow is still running. Once the lock is hidden it acts
      // like Next and leaves toward SelectMusic.
      if (sceneView.IsTouchLockActive)
        return;
      OnNext();
    }

    protected override void OnUpdate() {
      // Runs every update. SetStateCompete calls SetSystemSetting once the flow completes.
      SleepTimeoutWrapper.UpdateSystemSetting();
    }

    void InitMusic() {
      MusicControl.Data musicData = GameControl.SelectedMusic;
      GameControl.Results results = GameControl.ResultsInstance;

      ResultMusicView.Params param = new ResultMusicView.Params();
      param.musicParam = ViewControl.GetAlbumItemViewData(musicData);
      param.starCount = results.StarCount;
      param.difficult = (int)GameControl.SelectedDifficult;
      sceneView.MusicView.Refresh(param);
    }

    void InitContents(int memberCount) {
      GameControl.Results results = GameControl.ResultsInstance;
      List<CardScore> cardScoreList = results.CardScoresWithScore;
      // ScoreAnims and the static params list are built side by side, so index i in each refers to
      // the same card.
      ScoreAnims = new List<ScoreAnim>(memberCount);
      List<ResultCardScoreItem.StaticParams> cardScoreItemStaticData =
        new List<ResultCardScoreItem.StaticParams>(memberCount);
      for(int i = 0; i < memberCount; ++i) {
        ScoreAnims.Add(new ScoreAnim());

        // Only the first entry is flagged as leader. The code also treats index 0 as the best
        // score when it scales the rate and animation times.
        bool isLeader = (i == 0);

        cardScoreItemStaticData.Add(
          GetCardScoreItemStaticData(cardScoreList[i], isLeader)
        );
      } // for(int i = 0; i < memberCount; ++i)

      int bestScore = cardScoreList[0].Score;
      // The callback reads cardScoreList and ScoreAnims when it is called, not from a copy. The
      // params it returns therefore follow the current Progress each time the view asks for them.
      sceneView.CardScoreView.SetData(
        cardScoreItemStaticData,
        (ResultCardScoreItem view, int index) => {
          CardScore cardScore = cardScoreList[index];
          ScoreAnim anim = ScoreAnims[index];
          // The view's own params object is passed as shared, so GetCardScoreItemDynamicData fills
          // it in place instead of allocating a new one.
          ResultCardScoreItem.Params param = view.GetParam();
          // 스코어 애니 진행도
          return GetCardScoreItemDynamicData(
            cardScore, bestScore, anim.Progress, param
          );
        }
      );
    }

    void InitNote() {
      GameControl.Results results = GameControl.ResultsInstance;

      // Long notes are taken out of the good count. For example, GoodCount 10 with LongExceptCount
      // 3 shows 7. A negative result is logged and shown as 0.
      int goodCount = results.GoodCount - results.LongExceptCount;
      if(goodCount < 0) {
        Debug.LogWarning(string.Format(
          "BAD GOOD COUNT:{0}", goodCount
        ));
        goodCount = 0;
      }
      // The four slots are filled in a fixed order and then sorted by count. Each Note keeps its
      // Index, so the loop below still writes each count to its own NoteCounts widget whatever the
      // sorted order.
      ResultControl.ClearNoteList();
      FastArray<ResultControl.Note> noteList = ResultControl.NoteList;
      noteList[0].Count = results.SPerfectCount;
      noteList[1].Count = results.PerfectCount;
      noteList[2].Count = goodCount;
      noteList[3].Count = results.MissCount;
      // Returns 1 when the left count is smaller, so larger counts sort first. For example, counts
      // 5, 120, 7, 2 end up as 120, 7, 5, 2. Equal counts compare as 0.
      noteList.Sort(
        (ResultControl.Note l, ResultControl.Note r) => {
          if(l.Count < r.Count)
            return 1;
          if(l.Count > r.Count)
            return -1;
          return 0;
        }
      );

      for(int i = 0; i < noteList.Count; ++i) {
        ResultControl.Note note = noteList[i];
        sceneView.NoteCounts[note.Index].Refresh(note.Count);
      }
    }

    void InitScore() {
      // 최고 기록
      string bestScoreLabel = LocaleControl.GetString(100703002);
      sceneView.ScoreView.Init(bestScoreLabel);

      // 보너스 플레이 미션
      // 이 시점에서는 이미 플레이한 시점이라
      // 달성여부는 알 수 없으며, 설정된 미션 내용만 보여준다.
      const int NON_MISSION = -1;
      // GetGoalsValue returns -1 for no mission and -2 for the played case. Any other id shows the
      // achieve label together with the challenge target score, formatted by
      // ToCommaSeparatedStringI.
      const int PLAYED_MISSION_ID = -2;
      MusicControl.Data musicData = GameControl.SelectedMusic;
      int missionId = GameControl.GetGoalsValue(
        musicData, GameControl.SelectedDifficult
      );
      string missionLabel = string.Empty;
      string missionDetail = string.Empty;
      switch(missionId) {
        case NON_MISSION:
          missionLabel = string.Empty;
          missionDetail = LocaleControl.GetString(100703004);
          break;

        case PLAYED_MISSION_ID:
          missionLabel = LocaleControl.GetString(100703001);
          missionDetail = LocaleControl.GetString(100703005);
          break;

        default:
          missionLabel = LocaleControl.GetString(100703006); // 달성하기
          missionDetail = challengeTargetScore.ToCommaSeparatedStringI(
            digitCount: 3
          );
          break;
      }
      sceneView.ScoreView.SetMission(
        missionLabel, missionDetail, missionId
      );
    }

    /// <summary>
    /// Turns on the loading indicator, then registers a task that moves to WaitDone once the view
    /// hierarchy reports it is done.
    /// </summary>
    void SetStateWait() {
      SetState(STATE.Wait);

      LoadingIndicator.Active();
      AddStateTask(new Action(() => {
        // While IsDoneHierarchy is false, a run of this task does nothing and the state stays
        // Wait.
        if(sceneView.IsDoneHierarchy) {
          LoadingIndicator.Complete();
          SetStateWaitDone();
        }
      }));
    }

    void SetStateWaitDone() {
      SetState(STATE.WaitDone);
      LoadingIndicator.Complete();

      // The fade is closed only after the view is ready. The server step starts immediately
      // afterwards.
      Fade.Close();

      SetStateCompleteStage();
    }

    void SetStateCompleteStage() {
      SetState(STATE.CompleteStage);

      GameControl.Results results = GameControl.ResultsInstance;
      MusicControl.Data selectedMusicData = GameControl.SelectedMusic;
      LoadingIndicator.Active();
      // Reports the stage result to the server. On Ok, the rewards under three keys go into
      // ProvideControl, the count is stored as whelmCount, and the free rhythm points are summed
      // for tracking. Any other result goes to ApiExceptControl, and the chain does not advance.
      GameControl.StageComplete(
        (
          API_RESULT result,
          List<ProvideControl.Data> list,
          int count
        ) => {
          LoadingIndicator.Complete();
          switch(result) {
            case API_RESULT.Ok:
              // Cleared first, so ProvideControl holds only this stage's rewards under the
              // clearReward, burningTime and combackBonus keys.
              ProvideControl.Clear();
              ProvideControl.AddRewards(list, "clearReward");
              ProvideControl.AddRewards(list, "burningTime");
              ProvideControl.AddRewards(list, "combackBonus");

              whelmCount = count;

              // Sums FreeRhythmPoint from whichever provides exist. For example, clearReward 30
              // plus burningTime 10 with no comeback gives 40. The burning time and comeback
              // bonuses also add their bonus rhythm points under the clearReward key.
              int rhythmPoint = 0;
              ProvideControl.Provide clearReward =
                ProvideControl.FindProvide("clearReward");
              if(null != clearReward) {
                rhythmPoint += clearReward.FreeRhythmPoint;
              }
              ProvideControl.Provide burningTime =
                ProvideControl.FindProvide("burningTime");
              if(null != burningTime) {
                rhythmPoint += burningTime.FreeRhythmPoint;
                ProvideControl.AddBurningTimeBonusRhythmPoint(
                  burningTime.Data, "clearReward"
                );
              }
              ProvideControl.Provide comebackBonus =
                ProvideControl.FindProvide("combackBonus");
              if(null != comebackBonus) {
                rhythmPoint += comebackBonus.FreeRhythmPoint;
                ProvideControl.AddComebackBonusRhythmPoint(
                  comebackBonus.Data, "clearReward"
                );
              }

              // A challenge play logs the rhythm point pair tagged FREE_playChallenge plus a pair
              // for one headphone. A normal play logs only the rhythm point pair tagged
              // FREE_playNormal.
              if(isChallengeMission) {
                TapjoyControl.TrackEvent(
                  "01_economy", "01_earnRhythmPoint", "normal", null,
                  "quantity", (long)rhythmPoint,
                  "FREE_playChallenge", (long)rhythmPoint,
                  null, 0
                );
                TapjoyControl.TrackEvent(
                  "01_economy", "01_earnRhythmPoint", "normal", null,
                  "FREE_quantity", (long)rhythmPoint,
                  null, 0,
                  null, 0
                );
                TapjoyControl.TrackEvent(
                  "01_economy", "07_earnHeadphone", "normal", null,
                  "quantity", 1,
                  "FREE_playChallenge", 1,
                  null, 0
                );
                TapjoyControl.TrackEvent(
                  "01_economy", "07_earnHeadphone", "normal", null,
                  "FREE_quantity", 1,
                  null, 0,
                  null, 0
                );
              } else {
                TapjoyControl.TrackEvent(
                  "01_economy", "01_earnRhythmPoint", "normal", null,
                  "quantity", (long)rhythmPoint,
                  "FREE_playNormal", (long)rhythmPoint,
                  null, 0
                );
                TapjoyControl.TrackEvent(
                  "01_economy", "01_earnRhythmPoint", "normal", null,
                  "FREE_quantity", (long)rhythmPoint,
                  null, 0,
                  null, 0
                );
              }

              SetStateCheckChallenge();
              break;

            default:
              // The loading indicator is already cleared above. No next state is called on this
              // path.
              ApiExceptControl.Except(
                Client.NetworkHandler.lastErrorCode,
                null
              );
              break;
          } // switch(API_RESULT)
        }
      );
    }

    void SetStateCheckChallenge() {
      SetState(STATE.CheckChallenge);

      if(isChallengeMission) {
        // Uses TotalScore with <=, so a total equal to the target counts as a success. For
        // example, target 500000 with total 500000 succeeds.
        bool isChallengeSucceed =
          challengeTargetScore <= GameControl.ResultsInstance.TotalScore;
        if(!isChallengeSucceed) {
          SpecialStoreControl.Increase(PrintSight.RESULT,
            ActionType.CHALLENGE_FAILED);
          GameControl.ChallengeMission.IsSucceed = false;
          LoadingIndicator.Active();
          // GiveUp is asynchronous. The indicator stays active until its callback runs, and only
          // then does the chain continue.
          GameControl.ChallengeMission.GiveUp(() => {
            LoadingIndicator.Complete();
            SetStateMusicGetRank();
          });
        } else {
          GameControl.ChallengeMission.IsSucceed = true;
          SpecialStoreControl.Increase(PrintSight.RESULT,
            ActionType.CHALLENGE_SUCCEED);
          GameControl.ChallengeMission.Clear();
          SetStateMusicGetRank();
        }
      } else {
        // Outside a challenge, IsSucceed is reset to false and the special store counts either an
        // unlock mission or a plain game clear.
        GameControl.ChallengeMission.IsSucceed = false;

        if(isUnlockMission == true) {
          SpecialStoreControl.Increase(PrintSight.RESULT, ActionType.UNLOCK_MISSION);
        } else if(isChallengeMission == false) {
          SpecialStoreControl.Increase(PrintSight.RESULT, ActionType.GAME_CLEAR);
        }

        SetStateMusicGetRank();
      } // ChallengeMission
    }

    void SetStateMusicGetRank() {
      SetState(STATE.MusicGetRank);

      MusicControl.Data musicData = GameControl.SelectedMusic;

      // 월드 랭커 정보 세팅
      if(null != MusicRankingControl.Map && 0 < MusicRankingControl.Map.Count) {
        MusicRankingControl.Data rankingData;
        if(MusicRankingControl.Map.TryGetValue(musicData.Code, out rankingData)) {
          WorldRanker = (null == rankingData) ? null : rankingData.WorldRanker;
        }
      } else {
        WorldRanker = null;
      }//if/else

      SetStateStarAnim();
    }

    void SetStateStarAnim() {
      SetState(STATE.StarAnim);

      GameControl.Results gameResult = GameControl.ResultsInstance;

      sceneView.MusicView.StartAnim(gameResult.StarCount);

      // The progress callback plays the star sound once per earned star. It waits until the
      // current star's scale drops to 3 or below, plays the sound and moves to the next star, then
      // stops the Wait after StarCount stars.
      if(0 < gameResult.StarCount) {
        int playIndex = 0;
        Wait.ActiveWithProgress(999f, false,
          (Wait.Data waitData) => {
            if(null == this) {
              Wait.Stop(waitData);
              return;
            }//if

            Transform star = sceneView.MusicView.GetStarTrans(playIndex);
            if(star.localScale.x <= 3f) {
              SoundFx.Play(AssetControl.SOUND_STAR
                , 1f);

              playIndex++;
              if(gameResult.StarCount <= playIndex) {
                Wait.Stop(waitData);
              }//if
            }//if
          }
        );
      }//if

      // The next state waits on the star base animation, not on the sound loop above.
      AddStateTask(new Action(() => {
        if(false == sceneView.MusicView.StarAniBase.animation.isPlaying) {
          SetStateScoreAnim();
        }
      }));
    }

    void SetStateScoreAnim() {
      SetState(STATE.ScoreAnim);

      MusicControl.Data musicData = GameControl.SelectedMusic;
      int missionId = GameControl.GetGoalsValue(
        musicData, GameControl.SelectedDifficult
      );

      // The cheer or mission-failed sound is chosen from IngameScore against the target. The score
      // counting sound plays in every case.
      if(isChallengeMission) {
        bool isChallengeSucceed =
          challengeTargetScore <= GameControl.ResultsInstance.IngameScore;
        string soundEffect
          = (isChallengeSucceed
            ? AssetControl.SOUND_RESULTCHEER
            : AssetControl.SOUND_MISSIONFAILED
          );
        SoundFx.Play(soundEffect);
      } else {
        SoundFx.Play(AssetControl.SOUND_RESULTCHEER);
      }
      SoundFx.Play(AssetControl.SOUND_RESULTSCORE2S);

      GameControl.Results gameResult = GameControl.ResultsInstance;
      List<CardScore> cardScoreList = gameResult.CardScoresWithScore;
      float bestScore = cardScoreList[0].Score;
      for(int i = 0; i < cardScoreList.Count; ++i) {
        CardScore cardScore = cardScoreList[i];
        // 각 순위 마다 카드 점수 애니메이션이 다르게 보이도록
        // 최고 점수 기준으로 시간 계산
        ScoreAnim anim = ScoreAnims[i];
        // Animation time scales with score over best. For example, ScoreAnimTime 2 s, best 10000
        // and a card score of 5000 gives 1 s. Every card therefore counts up at the same points
        // per second, and lower scores stop sooner. A zero score gets the full time.
        anim.AnimTime = (0 < cardScore.Score)
                        ? (sceneView.ScoreAnimTime * (cardScore.Score / bestScore))
                        : sceneView.ScoreAnimTime;
      }
      // 토탈 스코어 애니 세팅
      sceneView.ScoreView.SetTotalScoreActive();
      float totalScoreProgress = 0.0f;

      bool isIngameScoreDone = false;
      bool isTotalScoreDone = false;
      // One start time drives both animations. Each part is latched once done, so it is not run
      // again, and the chain moves on when both are done.
      float startTime = Time.time;
      AddStateTask(new Action(() => {
        float currTime = Time.time - startTime;
        if(false == isIngameScoreDone) {
          isIngameScoreDone = IngameScoreAnim(currTime);
        }
        if(false == isTotalScoreDone) {
          isTotalScoreDone = TotalScoreAnim(out totalScoreProgress,
            currTime);
        }

        if(true == isIngameScoreDone
           && true == isTotalScoreDone) {
          SetStateStageAnim();
        }
      }));
    }

    bool IngameScoreAnim(float time) {
      bool done = false;

      foreach(ScoreAnim anim in ScoreAnims) {
        // Progress is elapsed time over AnimTime, clamped to 0–1. For example, 0.5 s into a 1 s
        // animation gives 0.5. A card stops playing once it reaches 1.
        anim.Progress = Mathf.Clamp01(time / anim.AnimTime);
        if(1.0f <= anim.Progress) {
          anim.IsPlaying = false;
        }
      }
      // done becomes true only when no animation is still playing. With no entries at all the loop
      // never runs and done stays false.
      foreach(ScoreAnim anim in ScoreAnims) {
        if(true == anim.IsPlaying) {
          done = false;
          break;
        }
        done = true;
      }

      // Redraws the card list, which pulls fresh params from the callback set in InitContents.
      sceneView.CardScoreView.Refresh();

      // 모든 점수 애니가 끝나면
      return done;
    }

    bool TotalScoreAnim(out float progress, float time) {
      bool done = false;

      GameControl.Results results = GameControl.ResultsInstance;
      // The total score uses the same clamped ratio against TotalAnimTime and is done at 1.
      progress = Mathf.Clamp01(time / sceneView.TotalAnimTime);
      sceneView.ScoreView.SetTotalScore(results.TotalScore, progress);

      if(1.0f <= progress) {
        done = true;
      }

      return done;
    }

    void SetStateStageAnim() {
      SetState(STATE.Wait);

      // Failure can only happen in a challenge, using the same TotalScore against target check as
      // CheckChallenge. The excellent sound plays only outside a challenge.
      bool isFailed = false;
      if(isChallengeMission) {
        bool isChallengeSucceed =
          GameControl.ResultsInstance.TotalScore >=
          challengeTargetScore;
        if(!isChallengeSucceed) {
          isFailed = true;
        }
      } else {
        SoundFx.Play(AssetControl.SOUND_EXCELLENT);
      }

      ResultScoreView.StageType stateType = isFailed
                                            ? ResultScoreView.StageType.FAILED
                                            : ResultScoreView.StageType.CLEARED;
      sceneView.ScoreView.SetSuccess(stateType);

      // Moves on once the stage base animation has stopped playing.
      AddStateTask(new Action(() => {
        if(false == sceneView.ScoreView.StageBase.animation.isPlaying) {
          SetStateNewRecord();
        }
      }));
    }

    void SetStateNewRecord() {
      SetState(STATE.NewRecord);

      GameControl.Results gameResult = GameControl.ResultsInstance;
      MusicControl.Data musicData = GameControl.SelectedMusic;
      // On a new record, the profile and album textures are preloaded before the popup opens.
      // Closing the popup with any button continues to the leader card state.
      if(true == gameResult.IsNewRecord
         && null != musicData) {
        SoundFx.Play(AssetControl.SOUND_NEWRECORD);

        DownloadPath profilePath = ViewControl.ToProfilePath(
          UserControl.ProfileArtistCode
        );

        List<DownloadPath> pathList = new List<DownloadPath>();
        AssetControl.AddPathSafe(pathList, profilePath);
        AssetControl.AddPathSafe(pathList, musicData.AlbumImagePath);

        LoadingIndicator.Active();
        AssetControl.PreloadTexture(pathList,
          () => {
            LoadingIndicator.Complete();

            NewRecordPopup.Params param
              = new NewRecordPopup.Params();
            param.icon = LocaleControl.GetString(100101001);
            param.btnOkText = LocaleControl.GetString(100104001);

            // 프로필 설정
            param.profilePath = profilePath;
            param.nickname = UserControl.Nickname;
            param.trophyIndex = (int)LeagueControl.LeagueClass;
            param.className = LeagueControl.ClassName;

            // 곡 설정
            param.albumPath = musicData.AlbumImagePath;
            param.musicName = musicData.MusicName;

            param.score = gameResult.TotalScore.ToCommaSeparatedStringI(
              digitCount: 3
            );

            // A missing world ranker, or a score at or above theirs, gets the world record title.
            // For example, ranker 900000 and score 900000 counts as a world record.
            if(null == WorldRanker
               || WorldRanker.Score <= gameResult.TotalScore) {
              // 월드랭커보다 높거나 없는 경우
              param.title = LocaleControl.GetString(100102001);
              param.isWorldRecord = true;
            } else {
              param.title = LocaleControl.GetString(100102002);
              param.isWorldRecord = false;
            }

            Popup.Open(
              "Custom/Popup_New_Record",
              param: param,
              callback: (Popup pop, Popup.Result btn) => {
                SetStateRankingLeaderCard();
              }
            );
          }
        );
      } else {
        SetStateRankingLeaderCard();
      }
    }

    void SetStateRankingLeaderCard() {
      SetState(STATE.RankingLeaderCard);

      GameControl.Results gameResult = GameControl.ResultsInstance;
      LeagueControl.WeeklyRanking myRanking = LeagueControl.MyRanking;

      // A leader card is offered only when a weekly ranking exists and either it has no card yet
      // or its top record is not above this total. For example, top 800000 and total 820000 shows
      // the popup.
      InventoryControl.CardItem leaderCard = null;
      if(null != myRanking) {
        // 주간 랭킹 기록이 없는 경우
        // 주간 제한 시간이 넘은 경우
        // 내 주간 랭킹에 적어도 기록은 있어야 방해가 안된다.
        if(null == myRanking.CardItem
           || (null != myRanking.CardItem && // 주간 기간내에서 만큼은 이전 점수도 본다.
               null != myRanking.TopRecord &&
               myRanking.TopRecord.Score <= gameResult.TotalScore)
          ) {
          leaderCard = gameResult.LeaderCard;
        }
      }

      if(null != leaderCard) {
        List<DownloadPath> pathList = new List<DownloadPath>();
        if(null != myRanking) {
          myRanking.ExtractPath(pathList);
        }
        leaderCard.ExtractSmallImagePath(pathList);

        LoadingIndicator.Active();
        AssetControl.PreloadTexture(pathList,
          () => {
            LoadingIndicator.Complete();

            LeagueLeaderCardPopup.Params param
              = new LeagueLeaderCardPopup.Params();
            param.icon = LocaleControl.GetString(100401001);
            param.title = LocaleControl.GetString(100402001);
            param.btnOkText = LocaleControl.GetString(100404001);

            param.profilePath = ViewControl.ToProfilePath(myRanking.ProfileArtistCode);
            param.nickname = UserControl.Nickname;
            param.score = gameResult.TotalScore;

            param.prevCardParams = ViewControl.GetSmallCardViewData(myRanking.CardItem);
            param.nextCardParams = ViewControl.GetSmallCardViewData(leaderCard);

            Popup.Open(
              "Custom/Popup_League_LeaderCard",
              param: param,
              callback: (Popup pop, Popup.Result btn) => {
                SetStateResultReward();
              }
            );
          }
        );
      } else {
        SetStateResultReward();
      }
    }

    /// <summary>
    /// Registers popup params for the card and the gold rewards, plus ticket in challenge mode and
    /// unlock for an unlock mission. It then opens the clearReward provide and moves to Complete
    /// when that closes.
    /// </summary>
    void SetStateResultReward() {
      SetState(STATE.ResultReward);

      GameControl.Results gameResult = GameControl.ResultsInstance;

      string cardTitle = LocaleControl.GetString(120101001);
      string cardMessage = LocaleControl.GetString(120102001);
      string cardButtonText = LocaleControl.GetString(120104001);
      string rewardTitle = LocaleControl.GetString(100501001);
      string rewardMessage = LocaleControl.GetString(100502001);
      string rewardButtonText = LocaleControl.GetString(100504001);

      //standard mission
      ProvideControl.AddParams(
        new ProvideControl.Param(
          ProvideControl.TYPE.Card, cardTitle, cardMessage, cardButtonText));
      //challenge mission
      if(gameResult.IsChallengeMode) {
        ProvideControl.AddParams(
          new ProvideControl.Param(
            ProvideControl.TYPE.Ticket, rewardTitle, 
            rewardMessage, rewardButtonText));
      }
      //unlock mission
      if(GameControl.UnlockMission.IsMision(GameControl.SelectedMusic, GameControl.SelectedDifficult)) {
        ProvideControl.AddParams(
          new ProvideControl.Param(
            ProvideControl.TYPE.Unlock, rewardTitle, 
            rewardMessage, rewardButtonText));
      }
      //gold
      ProvideControl.AddParams(
        new ProvideControl.Param(
          ProvideControl.TYPE.Gold, rewardTitle,
          rewardMessage, rewardButtonText));
      ProvideControl.Open(
        () => {
          SetStateCompete();
        }
        , "clearReward"
      );
    }

    /// <summary>
    /// Ends the result flow: hides the touch lock, enables Next and applies the system sleep
    /// setting. After this, only Menu, Next or back move the scene on.
    /// </summary>
    void SetStateCompete() {
      SetState(STATE.Complete);

      sceneView.HideTouchLock();
      sceneView.BtnNext.Interactable = true;
      SleepTimeoutWrapper.SetSystemSetting();
    }

    /// <summary>
    /// Starts the leave chain with the requested destination. The indicator switched on here stays
    /// up through GetRank.
    /// </summary>
    void SetStateLeave(SceneControl.SCENE_TYPE sceneType) {
      SetState(STATE.Leave);

      LoadingIndicator.Active();

      SetStateLeagueWeeklyRank(sceneType);
    }

    public void SetStateLeagueWeeklyRank(
      SceneControl.SCENE_TYPE sceneType
    ) {
      SetState(STATE.LeagueWeeklyRank);

      // 현재 랭킹 기억
      PrevRanking = LeagueControl.MyRanking; // not null

      // 최신 랭킹
      LeagueControl.GetRank(
        (API_RESULT result) => {
          // Only Ok continues. Any other result shows the exception popup, which restarts the
          // game.
          switch(result) {
            // Only Ok moves on to the reversal check.
            case API_RESULT.Ok:
              SetStateLeagueRankingReversal(sceneType);
              break;
            default:
              ApiExceptControl.Except(
                Client.NetworkHandler.lastErrorCode,
                null
              );
              break;
          } // switch
        }
      );
    }

    // 랭킹 변동 시 안내 창
    void SetStateLeagueRankingReversal(
      SceneControl.SCENE_TYPE sceneType
    ) {
      SetState(STATE.LeagueRankingReversal);

      // 최신 랭킹
      LeagueControl.WeeklyRanking myRanking = LeagueControl.MyRanking; // not null
      // 이전 랭킹 기록보다 떨어졌다면.
      // 패배자 정보를 얻는다.
      LeagueControl.WeeklyRanking ranking = null;
      // A smaller Rank means a higher place. When the rank improved, the entry at index Rank + 1
      // is taken as the player who was overtaken. For example, moving from 5 to 3 reads
      // RankingList[4].
      if(myRanking.Rank < PrevRanking.Rank) { // 현재 등수가 높을 때
        ranking = LeagueControl.RankingList[myRanking.Rank + 1];
      }

      // 프로필 설정 완료
      if(null != ranking
         && TutorialControl.IsProfileSettingCompleted == true) {
        // The reversal popup appears only when someone was overtaken and profile setting is
        // complete. Otherwise the chain goes straight to the reward step.
        List<DownloadPath> pathList = new List<DownloadPath>();
        myRanking.ExtractPath(pathList);
        ranking.ExtractPath(pathList);

        // Its callback completes the indicator that SetStateLeave activated, before the popup
        // opens.
        AssetControl.PreloadTexture(pathList,
          () => {
            LoadingIndicator.Complete();

            // 순위 변동 안내창 띄우기
            LeagueRankingReversalPopup.Params param
              = new LeagueRankingReversalPopup.Params();
            param.icon = LocaleControl.GetString(100201001);
            param.title = LocaleControl.GetString(100202001);
            param.btnOkText = LocaleControl.GetString(100204001);

            param.highItemParams = ViewControl.GetRankingItemViewData(
              myRanking, RankingItem.TYPE.Me
            );
            param.lowItemParams = ViewControl.GetRankingItemViewData(
              ranking, RankingItem.TYPE.None
            );

            Popup.Open(
              "Custom/Popup_League_Ranking_Reversal",
              param: param,
              callback: (Popup pop, Popup.Result btn) => {
                SetStateLeagueRankingReward(sceneType);
              }
            );
          }
        );
      } else {
        SetStateLeagueRankingReward(sceneType);
      }
    }

    // 승진 / 강등 경고창 및 보상 지급
    void SetStateLeagueRankingReward(
      SceneControl.SCENE_TYPE sceneType
    ) {
      SetState(STATE.LeagueRankingReward);

      // 패배 횟수 만큼 보상을 얻도록 구성한다

      if(0 < whelmCount) {
        // Runs only when StageComplete returned a positive count. It preloads every ranking
        // entry's images, because the popup lists the whole ranking.
        List<DownloadPath> pathList = new List<DownloadPath>();
        for(int i = 0; i < LeagueControl.RankingList.Count; ++i) {
          LeagueControl.WeeklyRanking ranking = LeagueControl.RankingList[i];
          ranking.ExtractPath(pathList);
        }

        LoadingIndicator.Active();
        AssetControl.PreloadTexture(pathList,
          () => {
            LoadingIndicator.Complete();

            GiveHeadphonePopup.Params p
              = new GiveHeadphonePopup.Params();

            p.icon = LocaleControl.GetString(37001001);
            p.title = LocaleControl.GetString(37002001);
            p.message = LocaleControl.GetString(37003001);
            p.btnOkText = LocaleControl.GetString(37004001);

            p.useBtnX = true;

            p.promote = LeagueControl.Promote;
            p.degrade = LeagueControl.Degrade;
            p.headphone = whelmCount;

            int currRank = LeagueControl.MyRanking.Rank;
            int totalCount = LeagueControl.RankingList.Count;
            p.itemParams = new RankingItem.Params[totalCount];
            for(int i = 0; i < totalCount; ++i) {
              LeagueControl.WeeklyRanking ranking =
                LeagueControl.RankingList[i];
              if(null != ranking) {
                RankingItem.TYPE itemType = RankingItem.TYPE.None;
                if(ranking.IsMe) {
                  itemType = RankingItem.TYPE.Me;
                } else if(i > currRank && i <= currRank + whelmCount) {
                  itemType = RankingItem.TYPE.Degrade;
                }

                p.itemParams[i] = ViewControl.GetRankingItemViewData(
                  ranking: ranking,
                  type: itemType
                );
              }
            }

            Popup.Open(
              "Custom/Popup_Give_Headphone",
              param: p,
              callback: (Popup pop, Popup.Result btn) => {
                // The grant is capped at MaxHeadphone. For example, 8 held, max 10 and whelmCount
                // 5 gives 13 over the cap, so only 2 are added and logged. If the player is
                // already at the cap, nothing is added or logged.
                int retHeadphone = UserControl.Headphone + whelmCount;
                if(UserControl.MaxHeadphone < retHeadphone) {
                  // 주간 지급 리스너의 최대 수를 넘어서는 경우.
                  int overflow = UserControl.MaxHeadphone -
                                 UserControl.Headphone;
                  if(overflow > 0) {
                    UserControl.FreeHeadphone += overflow;
                    TapjoyControl.TrackEvent(
                      "01_economy",
                      "07_earnHeadphone",
                      "normal",
                      null,
                      "quantity",
                      (long)overflow,
                      "FREE_leagueOvertake",
                      (long)overflow,
                      null, 0
                    );
                  }
                } else {
                  UserControl.FreeHeadphone += p.headphone;
                  TapjoyControl.TrackEvent(
                    "01_economy",
                    "07_earnHeadphone",
                    "normal",
                    null,
                    "quantity",
                    (long)p.headphone,
                    "FREE_leagueOvertake",
                    (long)p.headphone,
                    null, 0
                  );
                }
                // The chain continues whichever button closed the popup.
                SetStateCheckHidden(sceneType);
              }
            );
          }
        );
      } else {
        SetStateCheckHidden(sceneType);
      }
    }

    void SetStateCheckHidden(
      SceneControl.SCENE_TYPE sceneType
    ) {
      SetState(STATE.CheckHidden);

      // The flag is set before either path below is taken.
      ViewControl.IsEscapeResult = true;

      // The hidden game is cleared and the requested scene opens when hidden games are disabled or
      // none is returned. Otherwise the play mode switches and a 2 second black fade leads to
      // IngameLoading instead of sceneType.
      if(false == HiddenGameControl.IsEnabled) {
        GameControl.SelectedHiddenGame = null;
        SetStateNextScene(sceneType);
        return;
      }

      GameControl.SelectedHiddenGame = HiddenGameControl.GetHiddenGame();

      if(null == GameControl.SelectedHiddenGame) {
        SetStateNextScene(sceneType);
        return;
      }

      GameControl.PlayMode = GameControl.PLAYMODE_TYPE.HiddenGame;
      // 히든 모드 설정 후 인게임 리소스 로딩 시작
      Fade.Out(Color.black, 2.0f,
        () => {
          SetStateOpenScene(
            SceneControl.SCENE_TYPE.IngameLoading
          );
        },
        0.0f
      );
    }

    void SetStateNextScene(SceneControl.SCENE_TYPE sceneType) {
      SetState(STATE.NextScene);

      // The indicator is activated again before the requested scene opens.
      LoadingIndicator.Active();
      SetStateOpenScene(sceneType);
    }

    // ---------------------------------------------------------
    // Utility
    // ---------------------------------------------------------

    // 카드 점수가 변하지 않는 정적인 데이터
    ResultCardScoreItem.StaticParams GetCardScoreItemStaticData(
      CardScore cardScore, bool isLeader
    ) {
      // A null cardScore returns empty params. A card without CardItem gets a fallback theme
      // label, and artistName stays unset when there is no ArtistData.
      ResultCardScoreItem.StaticParams param
        = new ResultCardScoreItem.StaticParams();
      if(null != cardScore) {
        param.cardParams = ViewControl.GetSmallCardViewData(cardScore.CardItem,
          cardScore.ArtistData, true);
        param.isLeader = isLeader;
        if(null != cardScore.CardItem) {
          param.themeName = cardScore.CardItem.Card.Theme.Name;
        } else {
          param.themeName = LocaleControl.GetString(100703003);
        }
        if(null != cardScore.ArtistData) {
          param.artistName = cardScore.ArtistData.Name;
        }
      }

      return param;
    }

    // 카드 점수 애니 진행에 따른 동적인 데이터
    ResultCardScoreItem.Params GetCardScoreItemDynamicData(
      CardScore cardScore, float bestScore, float progress,
      ResultCardScoreItem.Params shared = null
    ) {
      // Reuses the caller's params object when one is given, so the per-refresh callback does not
      // allocate a new one.
      ResultCardScoreItem.Params param = (null != shared)
                                         ? shared
                                         : new ResultCardScoreItem.Params();

      if(null != cardScore) {
        // Rate is the card score over the best score, and both score and rate scale by progress
        // until it reaches 1. For example, score 5000, best 10000 and progress 0.5 gives score
        // 2500 and rate 0.25. At full progress the exact values are used.
        float rateMax = cardScore.Score / bestScore;
        if(progress < 1.0f) {
          param.score = (int)(cardScore.Score * progress);
          param.rate = rateMax * progress;
        } else {
          param.score = cardScore.Score;
          param.rate = rateMax;
        }
      }

      return param;
    }

    void OnCard() {
      SoundFx.Play(AssetControl.SOUND_SELECT);
      this.sceneView.ShowCardList();
    }

    void OnNote() {
      SoundFx.Play(AssetControl.SOUND_SELECT);
      this.sceneView.ShowNoteCount();
    }

    /// <summary>
    /// Menu leaves toward the Lobby through the league checks.
    /// </summary>
    void OnMenu() {
      SoundFx.Play(AssetControl.SOUND_SELECT);
      SetStateLeave(SceneControl.SCENE_TYPE.Lobby);
    }

    /// <summary>
    /// Reached from the Next button and from OnBack once unlocked. It leaves toward SelectMusic
    /// through the league checks.
    /// </summary>
    void OnNext() {
      SoundFx.Play(AssetControl.SOUND_SELECT);
      SetStateLeave(SceneControl.SCENE_TYPE.SelectMusic);
    }
  } // End of Class
} // End of Namespace
