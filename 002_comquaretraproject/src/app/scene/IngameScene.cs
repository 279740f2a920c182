/*
 * Runs the rhythm-game play scene. On open it sets the view's difficulty, input, orientation lock
 * and network dispose flag, then registers handlers for the view's numbered events. Each way out
 * (clear, leave, lobby, retry, game over) records a STATE index. Clears first build results in
 * WriteResultData; the other exits fade out through FireLeave. Some paths play a full-screen ad
 * before NextScene unloads the view and opens the target scene, or quits when not logged in.
 * OnClose restores what OnOpen changed, and static fields hold the challenge give-up status and
 * the return scene.
 */
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.control.contents.model;
using com.quaretra.project.app.util;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.view.scene;
using static com.quaretra.project.client.Client;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.type;
using Ext.Unity3D.Cdn;
using System;
using System.Collections.Generic;
using UnityEngine;
using Vdt;

namespace com.quaretra.project.app.scene
{
	public class IngameScene : Scene
	{
		/// <summary>
		/// SetState receives integer indices in this declaration order, so index 8 passed by view
		/// event 6 is DeprecatedInterface_TutorialClear and Retry is 6; reordering members changes
		/// what those calls mean.
		/// </summary>
		public enum STATE
		{
			Ingame,
			StageClear,
			ForceClear,
			ChallengeClear,
			Leave,
			Lobby,
			Retry,
			GameOver,
			DeprecatedInterface_TutorialClear
		}

		private IngameView MainView;

		/// <summary>
		/// Scene that view event 6 returns to after setting state 8; starts as Lobby.
		/// </summary>
		public static SceneControl.SCENE_TYPE DeprecatedInterface_AutoSyncPrevScene = SceneControl.SCENE_TYPE.Lobby;

		public static SceneControl.SCENE_TYPE NoneNetworkNextScene;

		/// <summary>
		/// False only while a challenge mission is pending. While it is false, events 1 and 2 call
		/// GiveUp and a stage clear counts as a challenge clear. WriteResultData sets it back to
		/// true.
		/// </summary>
		public static bool IsDoneGiveUpChallenge;

		/// <summary>
		/// Guards LockAutoRotate so a repeated call with the same value does nothing and the saved
		/// autorotate flags are not overwritten.
		/// </summary>
		private bool isLockAutorotate;

		/// <summary>
		/// This and the next three fields hold the Screen autorotate flags saved when locking;
		/// unlocking writes them back.
		/// </summary>
		private bool oldAutorotateToLandscapeLeft;

		private bool oldAutorotateToLandscapeRight;

		private bool oldAutorotateToPortrait;

		private bool oldAutorotateToPortraitUpsideDown;

		private bool oldDefaultInvisibleScene;

		/// <summary>
		/// Value of NetworkHandler.updateDisposeEnabled before this scene disabled it; OnClose
		/// restores it.
		/// </summary>
		private bool oldUpdateClientDispose;

		/// <summary>
		/// Makes SendOver run once per scene instance, since game over and a later leave can both
		/// reach it.
		/// </summary>
		private bool isAlreadySendOver;

		protected override void OnOpen()
		{
			MainView = (IngameView)MainViewComponent;
			MainView.SetLoadingDatas(IngameLoadingScene.Datas);
			// Maps the selected difficulty onto the view's mode; a value other than EASY, NORMAL
			// or HARD leaves the view's mode unchanged.
			Difficult selectedDifficult = GameControl.SelectedDifficult;
			if (selectedDifficult != Difficult.EASY)
			{
				if (selectedDifficult != Difficult.NORMAL)
				{
					if (selectedDifficult == Difficult.HARD)
					{
						MainView.SetDifficult(IngameView.DIFFICULT_MODE.Hard);
					}
				}
				else
				{
					MainView.SetDifficult(IngameView.DIFFICULT_MODE.Normal);
				}
			}
			else
			{
				MainView.SetDifficult(IngameView.DIFFICULT_MODE.Easy);
			}
			SleepTimeoutWrapper.SetNeverSleep();
			VideoTexture.Close();
			WWWFile.StopTasks();
			BgmPlayer.StopAll();
			ScreenReducer.ResetResolution(Setting.Quality);
			Input.multiTouchEnabled = true;
			if ((bool)Startup.Instance)
			{
				Startup.Instance.MainUICamera.allowMultiTouch = true;
			}
			// UI touch and other processing stay off during play; only the logged-in branch of
			// NextScene turns them back on.
			UICamera.EnableProcessTouch = false;
			UICamera.EnableProcessOthers = false;
			LockAutoRotate(on: true);
			// Save before overriding so OnClose can put the original value back.
			oldUpdateClientDispose = NetworkHandler.updateDisposeEnabled;
			NetworkHandler.updateDisposeEnabled = false;
			MusicControl.Data selectedMusic = GameControl.SelectedMusic;
			if (LoginControl.IsLogined)
			{
				Popup.Active = false;
			}
			// A challenge is pending only when missions are enabled, the user is logged in, and
			// the music and difficulty are a challenge mission but not an unlock mission; in every
			// other case no GiveUp is sent.
			if (IngameView.EnableMission && LoginControl.IsLogined)
			{
				Popup.Active = false;
				if (!GameControl.UnlockMission.IsMision(selectedMusic, GameControl.SelectedDifficult) && GameControl.ChallengeMission.IsMision(selectedMusic, GameControl.SelectedDifficult))
				{
					IsDoneGiveUpChallenge = false;
				}
				else
				{
					IsDoneGiveUpChallenge = true;
				}
			}
			else
			{
				IsDoneGiveUpChallenge = true;
			}
			// Handlers are registered by event id: 0 clear, 1 leave, 2 game over, 7 continue
			// popup, 3 lobby, 4 retry, 5 tutorial-next flag, 6 deprecated return.
			MainView.AddEvent(0, delegate
			{
				SetStateStageClear();
			});
			MainView.AddEvent(1, delegate
			{
				if (!IsDoneGiveUpChallenge)
				{
					GameControl.ChallengeMission.GiveUp(null);
				}
				SetStateLeave();
			});
			// Game over does not change scene here. It frees rotation and popups so the game-over
			// popup can show, gives up a pending challenge, records the failed stage and reports
			// it once when networked and logged in.
			MainView.AddEvent(2, delegate
			{
				LockAutoRotate(on: false);
				Popup.Active = true;
				if (!IsDoneGiveUpChallenge)
				{
					GameControl.ChallengeMission.GiveUp(null);
				}
				MainView.ShowGameOverPopup();
				SpecialStoreControl.Increase(PrintSight.INGAME, ActionType.GAME_OVER);
				GameControl.StageFailed(GameControl.SelectedMusicCode, GameControl.SelectedDifficult);
				if (IngameView.EnableNetwork && LoginControl.IsLogined)
				{
					SendOver();
				}
			});
			MainView.AddEvent(7, delegate
			{
				MainView.ShowContinuePopup();
			});
			MainView.AddEvent(3, delegate
			{
				SetStateLobby();
			});
			MainView.AddEvent(4, delegate
			{
				SetStateRetry();
			});
			MainView.AddEvent(5, delegate
			{
				IngameView.IsTutorialNext = true;
			});
			MainView.AddEvent(6, delegate
			{
				SetState(8);
				NextScene(DeprecatedInterface_AutoSyncPrevScene);
			});
			// Play starts only after every handler is registered.
			SetStateIngame();
		}

		/// <summary>
		/// Undoes the multitouch, rotation lock and dispose-flag changes from OnOpen; multitouch is
		/// reset only if the Startup instance still exists.
		/// </summary>
		protected override void OnClose()
		{
			base.OnClose();
			Startup instance = Startup.Instance;
			if ((bool)instance)
			{
				Input.multiTouchEnabled = false;
				if ((bool)instance.MainUICamera)
				{
					instance.MainUICamera.allowMultiTouch = false;
				}
			}
			LockAutoRotate(on: false);
			NetworkHandler.updateDisposeEnabled = oldUpdateClientDispose;
			MiniAudioCS.Reset();
			SceneControl.IsUpdateGC = true;
		}

		protected override void OnAppSuspend()
		{
			MainView.AppSuspend();
		}

		protected override void OnAppResume()
		{
			MainView.AppResume();
		}

		/// <summary>
		/// Fills GameControl.Results from the view's counters: judgements, per-member card scores,
		/// leader card, reward money, stars, grade and record. It invokes callback synchronously at
		/// the end.
		/// </summary>
		private void WriteResultData(bool isCleared, bool isForceClear, bool isChallengeClear, System.Action callback)
		{
			IngameView ingameView = MainView;
			MusicControl.Data selectedMusic = GameControl.SelectedMusic;
			GroupControl.Data group = selectedMusic.Group;
			InventoryControl.GroupItem groupItem = InventoryControl.FindToGroupItem(selectedMusic.GroupCode);
			Record record = GameControl.GetRecord(selectedMusic.Code);
			GameControl.Results results = GameControl.OpenResults();
			results.IsStageClear = isCleared;
			results.IsForceClear = isForceClear;
			results.IsChallengeMode = isChallengeClear;
			results.MissCount = ingameView.JudgementCount[0];
			results.GoodCount = ingameView.JudgementCount[1];
			results.PerfectCount = ingameView.JudgementCount[2];
			results.SPerfectCount = ingameView.JudgementCount[3];
			results.NoteCount = ingameView.PlayNoteCount;
			// Notes that got no judgement; e.g. 500 notes with 10 miss, 40 good, 200 perfect and
			// 240 super-perfect gives 10.
			results.NoneCount = ingameView.PlayNoteCount - (results.MissCount + results.GoodCount + results.PerfectCount + results.SPerfectCount);
			results.MaxCombo = (int)ingameView.ComboCountMax;
			results.LongExceptCount = ingameView.LongExceptCount;
			results.GemNormal = ingameView.GemNormalTouch;
			results.GemSpecial = ingameView.GemSpecialTouch;
			results.GemEvent1 = ingameView.GemEve1Touch;
			results.GemEvent2 = ingameView.GemEve2Touch;
			ingameView.Score.CalcIngameScore(out var _, out var totalScore, out var _);
			System.Collections.Generic.List<double> list = new System.Collections.Generic.List<double>(ingameView.Score.MemberScores.Count);
			for (int i = 0; i < ingameView.Score.MemberScores.Count; i++)
			{
				list.Add(ingameView.Score.MemberScores[i]);
			}
			results.IngameScore = totalScore;
			results.TotalScore = totalScore;
			// Member score j is paired by index with group.ArtistList[j] and
			// groupItem.CardItemList[j], so both must have at least as many entries as
			// MemberScores or indexing throws; a null card still gets entries in the first two
			// lists.
			for (int j = 0; j < list.Count; j++)
			{
				ArtistControl.Data artistData = group.ArtistList[j];
				InventoryControl.CardItem cardItem = groupItem.CardItemList[j];
				results.CardScoresWithOrderIndex.Add(new CardScore((int)list[j], artistData, cardItem));
				results.CardScoresWithScore.Add(new CardScore((int)list[j], artistData, cardItem));
				if (cardItem != null)
				{
					results.CardScoresWithExistsCard.Add(new CardScore((int)list[j], artistData, cardItem));
				}
			}
			// Orders by artist Index ascending, breaking ties by artist Name.
			results.CardScoresWithOrderIndex.Sort((CardScore l, CardScore r) => (l.ArtistData.Index >= r.ArtistData.Index) ? ((l.ArtistData.Index <= r.ArtistData.Index) ? l.ArtistData.Name.CompareTo(r.ArtistData.Name) : 1) : (-1));
			// Orders by score descending, then owned cards before missing ones, then higher grade,
			// then higher level, then artist Name.
			results.CardScoresWithScore.Sort(delegate(CardScore l, CardScore r)
			{
				if (l.Score > r.Score)
				{
					return -1;
				}
				if (l.Score < r.Score)
				{
					return 1;
				}
				if (l.CardItem != null && r.CardItem == null)
				{
					return -1;
				}
				if (l.CardItem == null && r.CardItem != null)
				{
					return 1;
				}
				if (l.CardItem != null && r.CardItem != null)
				{
					if (l.CardItem.Grade > r.CardItem.Grade)
					{
						return -1;
					}
					if (l.CardItem.Grade < r.CardItem.Grade)
					{
						return 1;
					}
					if (l.CardItem.Level > r.CardItem.Level)
					{
						return -1;
					}
					if (l.CardItem.Level < r.CardItem.Level)
					{
						return 1;
					}
				}
				return l.ArtistData.Name.CompareTo(r.ArtistData.Name);
			});
			// Same order as above without null checks, because only entries with a card were added
			// to this list.
			results.CardScoresWithExistsCard.Sort(delegate(CardScore l, CardScore r)
			{
				if (l.Score > r.Score)
				{
					return -1;
				}
				if (l.Score < r.Score)
				{
					return 1;
				}
				if (l.CardItem.Grade > r.CardItem.Grade)
				{
					return -1;
				}
				if (l.CardItem.Grade < r.CardItem.Grade)
				{
					return 1;
				}
				if (l.CardItem.Level > r.CardItem.Level)
				{
					return -1;
				}
				if (l.CardItem.Level < r.CardItem.Level)
				{
					return 1;
				}
				return l.ArtistData.Name.CompareTo(r.ArtistData.Name);
			});
			// The top-scoring owned card is the leader candidate; with no owned cards it is null.
			InventoryControl.CardItem leaderCard = ((0 < results.CardScoresWithExistsCard.Count) ? results.CardScoresWithExistsCard[0].CardItem : null);
			results.LeaderCard = GameControl.CalcLeaderCard(results.TotalScore, leaderCard);
			if (UserControl.IsOpened)
			{
				if (results.LeaderCard != null)
				{
					UserControl.Me.leaderCard = GameControl.ToLeaderCard(results.LeaderCard.Raw);
				}
				else
				{
					UserControl.Me.leaderCard = null;
				}
			}
			// Picks the judgement weight from the largest of the three counts. Super-perfect is
			// used when it is not exceeded, otherwise perfect or good. E.g. super-perfect 100,
			// perfect 150, good 20 gives Perfect; super-perfect 100, perfect 50, good 120 gives
			// Good.
			float judgementScore = IngameView.JudgementScoreSuperPerfect;
			if (results.PerfectCount > results.SPerfectCount)
			{
				judgementScore = ((results.GoodCount <= results.PerfectCount) ? IngameView.JudgementScorePerfect : IngameView.JudgementScoreGood);
			}
			else if (results.GoodCount > results.SPerfectCount)
			{
				judgementScore = IngameView.JudgementScoreGood;
			}
			int difficultBonus = ((GameControl.SelectedDifficult != Difficult.HARD) ? ((GameControl.SelectedDifficult != Difficult.NORMAL) ? GameControl.RPBonusEasy : GameControl.RPBonusNormal) : GameControl.RPBonusHard);
			// levelBonusPoint equals rewardPoint, so money splits as ceil(r) level bonus and
			// round(2r) minus that as game money. With r = 10.3: bonus 11, total 21, game money
			// 10.
			float rewardPoint = (float)results.TotalScore / (float)GameControl.RPBonusRevision + GameControl.RPBonus + (float)difficultBonus * judgementScore;
			float levelBonusPoint = rewardPoint;
			int levelBonus = Mathf.CeilToInt(levelBonusPoint);
			int totalMoney = Mathf.RoundToInt(rewardPoint + levelBonusPoint);
			int gameMoney = totalMoney - levelBonus;
			results.GameMoney = gameMoney;
			results.GameMoneyLevelBonus = levelBonus;
			if (!IsDoneGiveUpChallenge)
			{
				IsDoneGiveUpChallenge = true;
			}
			ScoreGrade? easyGrade = null;
			ScoreGrade? normalGrade = null;
			ScoreGrade? hardGrade = null;
			// Miss percentage of all notes; e.g. 5 misses in 200 notes is 2.5. Zero misses gives 0
			// without dividing.
			float missRate = ((results.MissCount != 0) ? ((float)results.MissCount / (float)results.NoteCount * 100f) : 0f);
			// Force clear always gets one star. Otherwise the thresholds are tried from three
			// stars down, and a rate above all three leaves StarCount as OpenResults set it.
			if (results.IsForceClear)
			{
				results.StarCount = 1;
			}
			else if (selectedMusic.ThreeStarMaxMiss >= missRate)
			{
				results.StarCount = 3;
			}
			else if (selectedMusic.TwoStarMaxMiss >= missRate)
			{
				results.StarCount = 2;
			}
			else if (selectedMusic.OneStarMaxMiss >= missRate)
			{
				results.StarCount = 1;
			}
			// Assumes ToScoreGrade returns a value; Value throws if it is null.
			ScoreGrade grade = GameControl.ToScoreGrade(results.StarCount, GameControl.SelectedDifficult).Value;
			// Only the played difficulty's grade is passed to the record; the other two stay null.
			if (GameControl.SelectedDifficult == Difficult.EASY)
			{
				easyGrade = grade;
			}
			else if (GameControl.SelectedDifficult == Difficult.NORMAL)
			{
				normalGrade = grade;
			}
			else if (GameControl.SelectedDifficult == Difficult.HARD)
			{
				hardGrade = grade;
			}
			// Record time is 0 when TimeControl is not opened.
			long date = 0L;
			if (TimeControl.IsOpened)
			{
				date = TimeControl.RealTimeMs;
			}
			results.IsNewRecord = GameControl.SetRecord_ForClient(selectedMusic.Code, results.TotalScore, date, easyGrade, normalGrade, hardGrade);
			callback?.Invoke();
		}

		/// <summary>
		/// Locking assigns the current orientation back to Screen.orientation, which pins it.
		/// Face-up, face-down or unknown orientations are left as they are. It then saves the
		/// autorotate flags. Unlocking returns to AutoRotation and restores those flags.
		/// </summary>
		private void LockAutoRotate(bool on)
		{
			if (on != isLockAutorotate)
			{
				isLockAutorotate = on;
				if (on)
				{
					switch (Screen.orientation)
					{
						case ScreenOrientation.Portrait:
							Screen.orientation = ScreenOrientation.Portrait;
							break;
						case ScreenOrientation.PortraitUpsideDown:
							Screen.orientation = ScreenOrientation.PortraitUpsideDown;
							break;
						case ScreenOrientation.LandscapeLeft:
							Screen.orientation = ScreenOrientation.LandscapeLeft;
							break;
						case ScreenOrientation.LandscapeRight:
							Screen.orientation = ScreenOrientation.LandscapeRight;
							break;
					}
					oldAutorotateToLandscapeLeft = Screen.autorotateToLandscapeLeft;
					oldAutorotateToLandscapeRight = Screen.autorotateToLandscapeRight;
					oldAutorotateToPortrait = Screen.autorotateToPortrait;
					oldAutorotateToPortraitUpsideDown = Screen.autorotateToPortraitUpsideDown;
				}
				else
				{
					Screen.orientation = ScreenOrientation.AutoRotation;
					Screen.autorotateToLandscapeLeft = oldAutorotateToLandscapeLeft;
					Screen.autorotateToLandscapeRight = oldAutorotateToLandscapeRight;
					Screen.autorotateToPortrait = oldAutorotateToPortrait;
					Screen.autorotateToPortraitUpsideDown = oldAutorotateToPortraitUpsideDown;
				}
			}
		}

		private void SetStateIngame()
		{
			SetState(0);
			MainView.Load();
		}

		/// <summary>
		/// A clear counts as a challenge clear when the challenge was still pending;
		/// WriteResultData then marks it done.
		/// </summary>
		private void SetStateStageClear()
		{
			SetState(1);
			bool isChallengeClear = false;
			if (!IsDoneGiveUpChallenge)
			{
				isChallengeClear = true;
			}
			WriteResultData(isCleared: true, isForceClear: false, isChallengeClear, delegate
			{
				// An ad plays only after a continue and when the ad control can play; BGM is
				// paused around it and the scene change waits for the ad's completion callback.
				if (GameControl.IsContinued && AdFullyControl.Instance.isPlay())
				{
					BgmPlayer.PauseAll();
					AdFullyControl.Instance.play(delegate
					{
						BgmPlayer.ResumeAll();
						NextScene(SceneControl.SCENE_TYPE.Result);
					});
				}
				else
				{
					NextScene(SceneControl.SCENE_TYPE.Result);
				}
			});
		}

		/// <summary>
		/// One star is forced by WriteResultData, and a forced clear is never a challenge clear.
		/// </summary>
		private void SetStateForceClear()
		{
			SetState(2);
			WriteResultData(isCleared: true, isForceClear: true, isChallengeClear: false, delegate
			{
				NextScene(SceneControl.SCENE_TYPE.Result);
			});
		}

		private void SetStateChallengeClear()
		{
			SetState(3);
			WriteResultData(isCleared: true, isForceClear: false, isChallengeClear: true, delegate
			{
				NextScene(SceneControl.SCENE_TYPE.Result);
			});
		}

		/// <summary>
		/// Leave reports once, fades for 0.6 s, then shows a one-second progress wait before the
		/// optional ad and the lobby.
		/// </summary>
		private void SetStateLeave()
		{
			SetState(4);
			if (IngameView.EnableNetwork && LoginControl.IsLogined)
			{
				SendOver();
			}
			FireLeave(delegate
			{
				Wait.Active(1f, isShowProgress: true, delegate
				{
					if (GameControl.IsContinued && AdFullyControl.Instance.isPlay())
					{
						BgmPlayer.PauseAll();
						AdFullyControl.Instance.play(delegate
						{
							BgmPlayer.ResumeAll();
							NextScene(SceneControl.SCENE_TYPE.Lobby);
						});
					}
					else
					{
						NextScene(SceneControl.SCENE_TYPE.Lobby);
					}
				});
			}, 0.6f);
		}

		/// <summary>
		/// Lobby and retry use a shorter 0.4 s fade and no extra wait.
		/// </summary>
		private void SetStateLobby()
		{
			SetState(5);
			FireLeave(delegate
			{
				if (GameControl.IsContinued && AdFullyControl.Instance.isPlay())
				{
					BgmPlayer.PauseAll();
					AdFullyControl.Instance.play(delegate
					{
						BgmPlayer.ResumeAll();
						NextScene(SceneControl.SCENE_TYPE.Lobby);
					});
				}
				else
				{
					NextScene(SceneControl.SCENE_TYPE.Lobby);
				}
			}, 0.4f);
		}

		private void SetStateRetry()
		{
			SetState(6);
			FireLeave(delegate
			{
				if (GameControl.IsContinued && AdFullyControl.Instance.isPlay())
				{
					BgmPlayer.PauseAll();
					AdFullyControl.Instance.play(delegate
					{
						BgmPlayer.ResumeAll();
						NextScene(SceneControl.SCENE_TYPE.SelectMusic);
					});
				}
				else
				{
					NextScene(SceneControl.SCENE_TYPE.SelectMusic);
				}
			}, 0.4f);
		}

		/// <summary>
		/// The fade's completion only sets a local flag. A very long progress wait polls that flag,
		/// and once it is set the wait stops and callback runs. A fade time of zero or less sets
		/// the flag at once. The wait collider is enabled before the wait starts.
		/// </summary>
		private void FireLeave(System.Action callback, float fadeOutTime)
		{
			bool isFadeOut = false;
			if (0f < fadeOutTime)
			{
				Fade.Out(Color.black, fadeOutTime, delegate
				{
					isFadeOut = true;
				}, -100f);
			}
			else
			{
				isFadeOut = true;
			}
			MainView.WaitCollider.gameObject.SetActive(value: true);
			Wait.ActiveWithProgress(999999f, isShowProgress: false, delegate(Wait.Data waitData)
			{
				if (isFadeOut)
				{
					Wait.Stop(waitData);
					callback?.Invoke();
				}
			});
		}

		/// <summary>
		/// Only the first call gets past this guard, because the flag is set before any other
		/// check.
		/// </summary>
		private void SendOver()
		{
			if (isAlreadySendOver)
			{
				return;
			}
			isAlreadySendOver = true;
			if (IngameView.EnableNetwork && IngameView.EnableAnalytics)
			{
				MusicControl.Data selectedMusic = GameControl.SelectedMusic;
				if (selectedMusic == null)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Always disables multitouch and unloads the view. When logged in it restores popups and
		/// UI input, opens the video texture and the target scene's background video, and closes
		/// that video after a continue. When not logged in it quits the app.
		/// </summary>
		private void NextScene(SceneControl.SCENE_TYPE scene)
		{
			Input.multiTouchEnabled = false;
			Startup.Instance.MainUICamera.allowMultiTouch = false;
			MainView.Unload();
			if (LoginControl.IsLogined)
			{
				Popup.Active = true;
				UICamera.EnableProcessTouch = true;
				UICamera.EnableProcessOthers = true;
				VideoTexture.Open(2);
				VideoTexture.Update(0.03333333507180214);
				BackgroundVideo.Open((int)ViewControl.GetMovieType(scene), true);
				if (GameControl.IsContinued)
				{
					BackgroundVideo.Close();
				}
				if (scene != SceneControl.SCENE_TYPE.Result)
				{
					// The hidden-game selection is kept only when moving to the Result scene.
					GameControl.SelectedHiddenGame = null;
				}
				// Loading data and resolution are reset only once the new scene's open completes.
				SetStateOpenScene(scene, null, delegate
				{
					IngameLoadingScene.Datas.Clear();
					ScreenReducer.ResetResolution(-1);
				});
			}
			else
			{
				SystemControl.Quit();
			}
		}
	}
}
