/*
 * Runs the game's lobby screen. On open it subscribes to broadcast keys and view button events,
 * hides the view, then walks a chain of startup steps in which each step's completion callback
 * starts the next: headphone prompt, tutorial, message fetch, league reward, attendance, update
 * notice, special store, comeback attendance, help, list setup, texture preload and ad check. The
 * final step fills the league header and shows the view. Button handlers play a select sound, then
 * open popups or switch scenes, and OnClose closes the assist popups and drops the registrations
 * made in OnOpen.
 */
#region Namespace

using System;
using System.Collections.Generic;
using Ext.Event;
using Ext.Unity3D.Cdn;

using com.quaretra.project.app.view;
using com.quaretra.project.app.view.scene;
using com.quaretra.project.app.view.sub;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.client.command;
using com.quaretra.project.client.model.type;

using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

#endregion
namespace com.quaretra.project.app.scene
{
	public class LobbyScene : Scene
	{
		/// <summary>
		/// Records which startup step is active. The declared order is not the run order:
		/// UpdateNotice runs before SpecialStore, and ComebackUser runs after it.
		/// </summary>
		public enum STATE
		{
			TakeHeadphone,			//ヘッドフォンを捕るか捕らないか
			Tutorial,				//チュートリアル
			Message,				//メッセージ
			LeagueReward,			//リーグ報酬
			Attendance,				//出席
			SpecialStore,			//スペシャルストア
			UpdateNotice,			//アップデートの告知
			ComebackUser,			//コバック出席
			Help,					//ヘルプ
			LoadingData,			//データのロード
			Wait,					//ロード待ち
			CheckAd,				//広告有無を確認
			WaitDone,				//待ち
		}

		/// <summary>
		/// Set from SceneViewComponent at the start of OnOpen; every handler and step below reads
		/// it without a null check.
		/// </summary>
		private LobbyView sceneView;

		protected override void OnOpen()
		{
			Capabilities.Add("topView", null);
			BgmPlayer.PlaySingle(AssetControl.BGM_MAIN, true, 1.0f, true, true);

			// The handlers take params object[], which matches the tunnel payload. OnUpdateRanking
			// listens on both the nickname key and the profile key, and OnClose removes each pair
			// with the same key and delegate.
			BroadcastTunnel<String,object[]>.Add("com.quaretra.news.update", OnUpdateNews);
			BroadcastTunnel<String,object[]>.Add("com.quaretra.account.user.nickname", OnUpdateRanking);
			BroadcastTunnel<String,object[]>.Add("com.quaretra.account.user.profile", OnUpdateRanking);
			BroadcastTunnel<String,object[]>.Add("com.quaretra.account.user.league", OnUpdateLeague);

			sceneView = (LobbyView)SceneViewComponent;
			// The lambdas discard the event and its argument; only the Item events further down
			// cast the argument to the tapped GameObject.
			sceneView.BindEvent(LobbyView.EVENT.Ready, (evt,arg)=>{ OnReady(); });
			sceneView.BindEvent(LobbyView.EVENT.Inventory, (evt,arg)=>{ OnInventory(); });
			sceneView.BindEvent(LobbyView.EVENT.CardBook, (evt,arg)=>{ OnCardBook(); });
			sceneView.BindEvent(LobbyView.EVENT.Store, (evt,arg)=>{ OnStore(); });
			sceneView.BindEvent(LobbyView.EVENT.Message, (evt,arg)=>{ OnMessage(); });
			sceneView.BindEvent(LobbyView.EVENT.Present, (evt,arg)=>{ OnPresent(); });

			//リーグビューボタン登録
			sceneView.LeagueView.BindEvent(LobbyLeagueView.EVENT.Item, (evt,arg)=>{ OnRankingItem((GameObject)arg); });
			//ニュース
			sceneView.NewsView.BindEvent(LobbyNewsView.EVENT.Item, (evt,arg)=>{ OnNewsItem((GameObject)arg); });
			//その他
			sceneView.MoreView.BindEvent(LobbyMoreView.EVENT.More, (evt,arg)=>{ SoundFx.Play(AssetControl.SOUND_SELECT); });
			sceneView.MoreView.BindEvent(LobbyMoreView.EVENT.Help, (evt,arg)=>{ OnHelp(); });
			sceneView.MoreView.BindEvent(LobbyMoreView.EVENT.Attendance, (evt,arg)=>{ OnAttendance(); });
			sceneView.MoreView.BindEvent(LobbyMoreView.EVENT.UpdateNotice, (evt,arg)=>{ OnUpdateNotice(); });

			//NewMarkの状態を反映
			sceneView.CardBookNewMark.gameObject.SetActive(CardBookControl.IsNewMark);
			sceneView.MessageNewMark.gameObject.SetActive(MessageControl.IsNewMark);

			//ボタンテキスト
			sceneView.BtnReady.Text = LocaleControl.GetString(30103001);

			// The loading indicator and fade are closed, but the view stays hidden until
			// SetStateWaitDone, so the startup popups appear over an empty lobby.
			LoadingIndicator.Complete();
			Fade.Close();
			sceneView.Hide();

			SetStateTakeHeadphone();
		}
		protected override void OnClose()
		{
			SceneControl.IsUpdateGC = true;

			// Closes the assist popups that the startup chain or the buttons may have opened, so
			// none stays up after the scene closes.
			TakeHeadphoneAssist.Close();
			TutorialAssist.Close();
		    LeagueRewardAssist.Close();
			AttendanceAssist.Close();
			UpdateNoticeAssist.Close();
			ComebackAttendanceAssist.Close();
			HelpAssist.Close();
			MessageAssist.Close();

			sceneView.RemoveEvent(LobbyView.EVENT.Ready);
			sceneView.RemoveEvent(LobbyView.EVENT.Inventory);
			sceneView.RemoveEvent(LobbyView.EVENT.CardBook);
			sceneView.RemoveEvent(LobbyView.EVENT.Store);
			sceneView.RemoveEvent(LobbyView.EVENT.Message);
			sceneView.LeagueView.RemoveEvent(LobbyLeagueView.EVENT.Item);
			sceneView.NewsView.RemoveEvent(LobbyNewsView.EVENT.Item);
			sceneView.MoreView.RemoveEvent(LobbyMoreView.EVENT.More);
			sceneView.MoreView.RemoveEvent(LobbyMoreView.EVENT.Help);
			sceneView.MoreView.RemoveEvent(LobbyMoreView.EVENT.Attendance);

			BroadcastTunnel<String,object[]>.Remove("com.quaretra.news.update", OnUpdateNews);
			BroadcastTunnel<String,object[]>.Remove("com.quaretra.account.user.nickname", OnUpdateRanking);
			BroadcastTunnel<String,object[]>.Remove("com.quaretra.account.user.profile", OnUpdateRanking);
			BroadcastTunnel<String,object[]>.Remove("com.quaretra.account.user.league", OnUpdateLeague);
		}
		protected override void OnBack()
		{
			ViewControl.OpenExitPopup();
		}
		/// <summary>
		/// Runs every frame. It only turns the new marks on; the message mark is turned off in
		/// OnMessage's popup callback.
		/// </summary>
		protected override void OnUpdate()
		{
			//CardBook
			if(CardBookControl.IsNewMark && !sceneView.CardBookNewMark.gameObject.activeSelf)
			{
				sceneView.CardBookNewMark.gameObject.SetActive(true);
			}
			if(MessageControl.IsNewMark && !sceneView.MessageNewMark.gameObject.activeSelf)
			{
				sceneView.MessageNewMark.gameObject.SetActive(true);
			}

			DateTime now = TimeControl.CurrentTime;
			//リーグイベント
			if(now < LeagueControl.EndTime)
			{
				TimeSpan ts = LeagueControl.EndTime - now;
				sceneView.LeagueView.UpdateRemainingTime(ts);
			}
		}

		//ヘッドフォン訴求
		private void SetStateTakeHeadphone()
		{
			SetState(STATE.TakeHeadphone);

			//リザルトまたはタイトルからこの画面に戻ってきた場合
			DateTime now = TimeControl.CurrentTime;
			// The prompt shows after coming back from a result, or after coming back from the
			// title when no league reward is due at the current time. Otherwise the chain goes
			// straight to the tutorial.
			if(ViewControl.IsEscapeResult || (ViewControl.IsEscapeTitle && !LeagueControl.IsReward(now)))
			{
				TakeHeadphoneAssist.Open(()=>{ SetStateTutorial(); });
			}
			else
			{
				SetStateTutorial();
			}
		}

		//チュートリアル
		private void SetStateTutorial()
		{
			SetState(STATE.Tutorial);

			// If isReset is true, the chain stops here and the title scene opens. CreNow is
			// cleared before sign-up so the next pass does not reopen it, and the sign-up result
			// is ignored.
			TutorialAssist.Open( (bool isReset)=>{
				if(isReset)
				{
					//リセットが必要なので、タイトルへ戻る
					SceneControl.OpenScene(SceneControl.SCENE_TYPE.Title);
				}
				else if(LoginControl.CreNow)
				{
					//アカウント登録を選んだので、登録へ
					LoginControl.CreNow = false;
					SignUpAssist.Open((bool isOk)=>{ SetStateMessage(); });
				}
				else
				{
					SetStateMessage();
				}
			});
		}

		//メッセージ
		private void SetStateMessage()
		{
			SetState(STATE.Message);

			//メッセージ一覧をサーバから取得
			LoadingIndicator.Active();
			// The API result is not checked, so the chain moves on to the league reward even when
			// the fetch fails.
			MessageControl.GetMessageList(true, (API_RESULT result)=> {
				LoadingIndicator.Complete();

				SetStateLeagueReward();
			});
		}

		//リーグ
		private void SetStateLeagueReward()
		{
			SetState(STATE.LeagueReward);

			//未受け取りのチェック
			LeagueRewardAssist.Open(()=>{
				SetStateAttendance();
			});
		}

		//出席
		private void SetStateAttendance()
		{
			SetState(STATE.Attendance);

			//未受け取りのチェック
			AttendanceAssist.Open(false,()=>{
				SetStateUpdateNotice();
			});
		}

		//App更新告知
		private void SetStateUpdateNotice()
		{
			SetState(STATE.UpdateNotice);

			// Passes whether the player came back from the title. ShowCount goes up only when the
			// popup reports isOk, and the chain continues either way.
			bool isBack = ViewControl.IsEscapeTitle;
			UpdateNoticeAssist.Open(isBack,(bool isOk)=>{
				if(isOk){
					UpdateNoticeControl.ShowCount++;
				}
				SetStateSpecialStore();
			});
		}

		//スペシャルストア
		private void SetStateSpecialStore()
		{
			SetState(STATE.SpecialStore);

			//ロビー入場回数を+1加算
			SpecialStoreControl.Increase(PrintSight.LOBBY, ActionType.ENTRY);
			// The lobby entry count for the special store is raised just before the store helper
			// opens. The trailing false is the same flag position that other helpers use for a
			// manual open.
			SpecialStoreAssist.Open(()=>{
				SetStateCombackAttendance();
			}, false);
		}

		//コバック出席
		private void SetStateCombackAttendance()
		{
			SetState(STATE.ComebackUser);

			//未受け取りのチェック
			ComebackAttendanceAssist.Open(()=>{
				SetStateHelp();
			});
		}

		//ヘルプ
		private void SetStateHelp()
		{
			SetState(STATE.Help);

			//ヘルプ表示チェック
			HelpAssist.Open(HelpControl.STATE.League, ()=>{
				SetStateLoadingData();
			});
		}

		//動的なレコード読み込み
		private void SetStateLoadingData()
		{
			SetState(STATE.LoadingData);

			// Gives the list the item count and a factory that builds each row from
			// RankingList[index]. The player's own row gets the League_Me type.
			sceneView.LeagueView.SetData(LeagueControl.RankingList.Count,(RankingItem view, int index)=>{
				RankingItem.TYPE rankind_type = LeagueControl.RankingList[index].IsMe ? RankingItem.TYPE.League_Me : RankingItem.TYPE.League;
				return ViewControl.GetRankingItemViewData(LeagueControl.RankingList[index], rankind_type, view.GetParam(), true);
			});

			//ニュース
			OnUpdateNews(null);

			// News is filled by calling OnUpdateNews directly, so that DisplayList is current
			// before SetStateWait collects its image paths.
			SetStateWait();
		}

		//UIで使うリソースの待ち
		private void SetStateWait()
		{
			SetState(STATE.Wait);

			//画像ロード
			List<WWWFile.DownloadPath> assetPaths = new List<WWWFile.DownloadPath>();
			//ランキング画像
			if(0 < LeagueControl.RankingList.Count)
			{
				// Only the ranking rows the scroller currently shows have their images preloaded.
				// The rest are left to the list.
				int startIndex = sceneView.LeagueView.Scroller.StartDataIndex;
				int endIndex = sceneView.LeagueView.Scroller.EndDataIndex;
				int cellViewsCount = sceneView.LeagueView.Scroller.NumberOfCells;
				//表示中のセルを巡回
				int i = startIndex;
				// The walk starts at StartDataIndex and wraps modulo NumberOfCells until it
				// reaches EndDataIndex. For example, start 8, end 1 and 10 cells visits 8, 9 and
				// 0. Because it is a do-while, the start index is always visited; with start equal
				// to end on 5 cells, say both 2, it visits 2, 3, 4, 0 and 1.
				do
				{
					//front
					var cellView_Front = LeagueControl.RankingList[i];
					if(cellView_Front != null)
					{
						cellView_Front.ExtractPath(assetPaths);
					}
					//Loop
					++i;
					i = cellViewsCount != 0 ? i % cellViewsCount : 0;
				} while(i != endIndex);
			}
			//ニュース
			for(int i = 0; i < NewsControl.DisplayList.Count; ++i)
			{
				NewsControl.Data data = NewsControl.DisplayList[i];
				if(data != null)
				{
					// News images are added with AddPathSafe here, while OnUpdateNews adds them to
					// its own list with a plain Add.
					AssetControl.AddPathSafe(assetPaths, data.ImagePath);
				}
			}
			//ローディング開始
			LoadingIndicator.Active();
			// The ad check starts only after every collected texture has finished preloading.
			AssetControl.PreloadTexture(assetPaths, ()=>{
				LoadingIndicator.Complete();

				//それから、広告が存在するかをサーバに確認
				SetStateCheckAd();
			});
		}
		//広告があるかを確認
		private void SetStateCheckAd()
		{
			SetState(STATE.CheckAd);

	        // The server is asked about an ad only when the ad player reports isPlay. Otherwise
	        // the present flag is forced false and the chain finishes at once.
	        if(AdFullyControl.Instance.isPlay())
	        {
	            Home.checkAd((handle, flg) => {
	                sceneView.AdFlg = flg;
	                SetStateWaitDone();
	            });
	        }
	        else
	        {
	            sceneView.AdFlg = false;
	            SetStateWaitDone();
	        }

		}
		//終了したので準備完了にする
		private void SetStateWaitDone()
		{
            //ステータス
            OnUpdateLeague(null);
			// SetState is not called in this step, so the recorded state stays CheckAd after the
			// view is shown.
			sceneView.Show();
		}



		//ランキングアイテムが選択された
		private void OnRankingItem(GameObject go)
		{
			try{
				if(go != null)
				{
					// Each row's GameObject name holds its index. A non-numeric name throws, and
					// the catch below logs it.
					int index = int.Parse(go.name);
					LeagueControl.WeeklyRanking content = LeagueControl.Find(index);
					// Rows whose user ObjectID is -1 get no sound and no popup.
					if(content != null && content.User.ObjectID != -1)
					{
						SoundFx.Play(AssetControl.SOUND_SELECT);
						if(content.IsMe)
						{
							InfoAssist.Open(content, InfoPopup.TYPE.Player);
						}
						else
						{
							InfoAssist.Open(content, InfoPopup.TYPE.LeagueRanking);
						}
					}
				}
			}catch(Exception e) { Debug.LogError(e.ToString()); }
		}

		private void OnNewsItem(GameObject go)
		{
			try{
				if(go != null)
				{
					SoundFx.Play(AssetControl.SOUND_SELECT);
					// The select sound plays before the parse, so it still plays when the name is
					// not a valid index. An index outside DisplayList throws and is logged.
					int index = int.Parse(go.name);
					NewsControl.Data content = NewsControl.DisplayList[index];
					if(content != null)
					{
						UriExecuteControl.OpenUri(content.Uri);
					}
				}
			}catch(Exception e) { Debug.LogError(e.ToString()); }
		}

		private void OnInventory()
		{
			SoundFx.Play(AssetControl.SOUND_SELECT);
			// Clearing IsEscapeTitle changes the headphone and update-notice decisions the next
			// time the lobby opens. Help and Ready do the same before leaving.
			if(ViewControl.IsEscapeTitle)
			{
				ViewControl.IsEscapeTitle = false;
			}
			LoadingIndicator.Active();
			SetStateOpenScene(SceneControl.SCENE_TYPE.Inventory);
		}

		private void OnCardBook()
		{
			SoundFx.Play(AssetControl.SOUND_SELECT);
			if(ViewControl.IsEscapeTitle)
			{
				ViewControl.IsEscapeTitle = false;
			}
            // MyInfo is copied into SharedInfo before the CardBook scene opens.
            CardBookControl.SharedInfo = CardBookControl.MyInfo;
            TapjoyControl.TrackEvent("04_flow", "cardBook", "lobby");
			LoadingIndicator.Active();
			SetStateOpenScene(SceneControl.SCENE_TYPE.CardBook);
		}

		private void OnStore()
		{
			SoundFx.Play(AssetControl.SOUND_SELECT);

			//リコメンドを更新を表示
			RecommendStoreControl.UpdateDisplayList();
			// The recommendation list is refreshed first. The recommend tab opens when it has
			// entries and the diamond tab otherwise, and each case sends its own tracking event.
			if(0 < RecommendStoreControl.DisplayList.Count){
	            TapjoyControl.TrackEvent("04_flow", "shopRecommend", "lobby");
				StoreAssist.Open(StorePopup.TYPE.Recommend);
			}else{
	            TapjoyControl.TrackEvent("04_flow", "shopDiamond", "lobby");
				StoreAssist.Open(StorePopup.TYPE.Diamond);
			}
		}

		private void OnMessage()
		{
			SoundFx.Play(AssetControl.SOUND_SELECT);
			MessageAssist.Open((Popup pop, Popup.Result btn)=>{
				// This runs for whichever button closes the popup, so opening messages always
				// clears the new mark.
				MessageControl.IsNewMark = false;
				sceneView.MessageNewMark.gameObject.SetActive(false);
			});
		}

		private void OnHelp()
		{
			SoundFx.Play(AssetControl.SOUND_SELECT);
			if(ViewControl.IsEscapeTitle)
			{
				ViewControl.IsEscapeTitle = false;
			}
			LoadingIndicator.Active();
			SetStateOpenScene(SceneControl.SCENE_TYPE.Help);
		}

		/// <summary>
		/// Opens the attendance popup with true, where the startup chain passes false, and gives no
		/// completion callback.
		/// </summary>
		private void OnAttendance()
		{
			SoundFx.Play(AssetControl.SOUND_SELECT);
			//出席ポップアップを表示
			AttendanceAssist.Open(true);
		}

		private void OnUpdateNotice()
		{
			SoundFx.Play(AssetControl.SOUND_SELECT);
			UpdateNoticeAssist.Open(true);
		}

		private void OnReady()
		{
			SoundFx.Play(AssetControl.SOUND_SELECT);
			if(ViewControl.IsEscapeTitle)
			{
				ViewControl.IsEscapeTitle = false;
			}
			LoadingIndicator.Active();
			SetStateOpenScene(SceneControl.SCENE_TYPE.SelectMusic);
		}


		//お知らせの更新
		private void OnUpdateNews(params object[] args)
		{
			//ニュース
			NewsControl.UpdateDisplayList();
			//データ用意
			int displayCount = NewsControl.DisplayList.Count;
			// Entries that are null are skipped, so the path list can be shorter than DisplayList.
			List<WWWFile.DownloadPath> path = new List<WWWFile.DownloadPath>();
			for(int i = 0; i < displayCount; ++i)
			{
				NewsControl.Data data = NewsControl.DisplayList[i];
				if(data != null)
				{
					path.Add(data.ImagePath);
				}
			}
			// PageJumpComplete is replaced on each refresh rather than added to, so only one page
			// sound handler is ever attached.
			sceneView.NewsView.SetNews(path, NewsControl.RefreshTime);

			//ページ切り替え完了時にSEを鳴らす
			sceneView.NewsView.PageJumpComplete = (int pageIndex)=>{
				SoundFx.Play(AssetControl.SOUND_SLIDEGROUPLIST);
			};
		}

		//ユーザー情報更新を考慮した更新
		private void OnUpdateRanking(params object[] args)
		{
			//ランキング
			sceneView.LeagueView.Refresh();
		}

		//リーグ情報の更新
		private void OnUpdateLeague(params object[] args)
		{
			// The league class enum is cast to its int value to pick the trophy image.
			sceneView.LeagueView.TrophyIndex = (int)LeagueControl.LeagueClass;
			sceneView.LeagueView.ClassName = LeagueControl.ClassName;
			sceneView.LeagueView.Header = LocaleControl.GetString(30203002);
		}

		//プレゼント
		private void OnPresent()
		{
			SoundFx.Play(AssetControl.SOUND_SELECT);
			//広告視聴の確認
			ViewControl.OpenPresentPopup((Popup pop, Popup.Result btn)=>
			{
				// The wait popup and the cleared AdFlg apply to every outcome, including cancel.
				// Each branch below ends with takeAdReward, and the wait popup is aborted inside
				// that call's callback.
				Popup popup = ViewControl.OpenWaitPopup(null);
				sceneView.AdFlg = false;

				//確認が選択された
				if(btn.isOk)
				{
					// BGM is paused before the video and resumed in the play callback, whatever
					// the play result.
					BgmPlayer.PauseAll();
					//ここで動画再生開始
					AdFullyControl.Instance.play((isSuccess)=>{
						//SDKがBGMを止めるので再開させる
						BgmPlayer.ResumeAll();
						//動画再生に成功か
						if(isSuccess)
						{
			                // This is the only branch that passes true. It then refetches
			                // messages, ignoring the result, and shows the reward finish popup.
			                Home.takeAdReward((handle) => {
			                    LoadingIndicator.Active();
			                    MessageControl.GetMessageList(true, (API_RESULT result)=> {
			                        LoadingIndicator.Complete();
			                        popup.Abort();
			                        Popup receivePopup = ViewControl.OpenRewardFinishPopup();
			                    });
			                }, true);
						}
						else
						{
			                // A failed video reports false and only closes the wait popup.
			                Home.takeAdReward((handle) => {
			                    popup.Abort();
			                }, false);
						}
					});
				}
				//キャンセル
				else
				{
	                // Cancelling also calls takeAdReward with false before closing the wait popup.
	                Home.takeAdReward((handle) => {
	                    popup.Abort();
	                }, false);
				}
			});
		}
	}
}
