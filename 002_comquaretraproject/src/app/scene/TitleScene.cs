/*
 * Drives the title screen as a chain of states: each SetState... method records its state and then
 * calls the next state directly, waits on a popup or view callback, or registers a per-frame check
 * with AddStateTask. The usual path is network check, optional language choice, intro, terms
 * agreement and asset loading. From there it goes to the main menu, auto login or the lobby. When
 * the network is not ready, the check is repeated after a one-second wait, and isRetry sends the
 * second failed check to a popup. sceneView is set in OnOpen before the first state runs and is
 * cleared in OnClose, so every state method depends on OnOpen having run first.
 */
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.util;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.view.sub;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.scene;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace com.quaretra.project.app.scene {
/// <summary>
/// Scene whose state progress is kept in the STATE values passed to SetState; view events are bound
/// once per view and guarded by FindEvent, so returning to a state does not add duplicate handlers.
/// </summary>
public class TitleScene : Scene
{
	public enum STATE
	{
		NetworkStatusCheck,					//オンラインチェック
		SelectLanguage,						//言語選択
		Intro,								//イントロアニメーション
		TermsAndPolicy,						//利用規約・プライバシーポリシー
		Loading,                            //ローディング中
		LoadingDone,						//データ・モデルのローディング完了
		Main,								//メイン
		CreateUser,							//ユーザー作成
		NewGame,							//ゲーム開始
		Login,								//ログイン
		AutoLogin,							//オートログイン
		NextScene,                          //次のシーンへ遷移
	}

	/// <summary>
	/// Cast from SceneViewComponent in OnOpen and nulled in OnClose; every state method
	/// dereferences it without a null check.
	/// </summary>
	TitleView sceneView;						//ビュー
	string versionString;						//バージョン表記情報
	/// <summary>
	/// Set to true by the default server-state branch after its one-second wait, so that the next
	/// failed network check opens the not-connected popup instead of waiting again; cleared when
	/// that popup's OK path rechecks.
	/// </summary>
	bool isRetry;								//リトライ
	/// <summary>
	/// Index into the two-element terms arrays; it is reset to 0 on entering the terms state, and
	/// agreeing advances it.
	/// </summary>
	int termsPage;								//利用規約　現在表示ページ
	/// <summary>
	/// Last AssetControl state acted on by the loading task; comparing it to the current state
	/// makes each switch case run once per change instead of every frame.
	/// </summary>
	AssetControl.STATE loadingState;			//ローディング状態
	/// <summary>
	/// Set once the store product-info read finishes; it adds 0.25 to the loading gauge value.
	/// </summary>
	bool isDoneReadProductInfos;				//情報購入リトライ実行済みフラグ
	/// <summary>
	/// Guards CheckTryDownload so the mobile-data warning popup is open at most once at a time; the
	/// popup's callback clears it.
	/// </summary>
	bool isOpenTryDownloadPopup;				//リトライ中かどうか

	//--------------------------------private method--------------------------------
	//起動.
	protected override void OnOpen(/*params*/){
		//BGM
		BgmPlayer.PlaySingle( AssetControl.BGM_MAIN, true, 1.0f, true, true );
		//スリープ禁止設定
		SleepTimeoutWrapper.SetNeverSleep();
		//ビュー取得
		sceneView = (TitleView)SceneViewComponent;
		//イニシャル設定
		sceneView.DownloadWaitText.text = LocaleControl.GetString( 101 );
		// Locale ids 101 to 104 fill the four loading-label texts before any loading view is
		// shown.
		sceneView.DownloadText.text = LocaleControl.GetString( 102 );
		sceneView.UpdatingText.text = LocaleControl.GetString( 104 );
		sceneView.LoadingText.text = LocaleControl.GetString( 103 );
		//バージョン表記情報取得
		versionString = VersionControl.VersionStringDistribution;
		//最初の状態へ移行
		SetStateNetworkStatusCheck();
	}


	//終了.
	protected override void OnClose(/*params*/){
		//ビュー取得解除
		sceneView = null;
		//GC
		SceneControl.IsUpdateGC = true;
	}


	//戻るキー操作発生.
	protected override void OnBack(){
		//ゲーム終了ポップアップを開く
		ViewControl.OpenExitPopup();
	}


	//ステート「ネットワーク状態チェック」に移行する.
	void SetStateNetworkStatusCheck(){
		//ステート設定
		SetState( STATE.NetworkStatusCheck );
		//ネットワークが有効な状態か？
		if( NetworkControl.IsValid ){
			//アカウントが存在しないまたは、ログインが可能でない場合
			if( !LoginControl.IsAccountExists || !LoginControl.IsLoginAvailable ){
				//ステート「言語選択」に移行する
				SetStateSelectLanguage();
			}
			else{
				//ステート「イントロアニメーション」に移行する
				SetStateIntro();
			}
		}
		//ネットワークが有効な状態でない場合
		else{
			//機内モードに設定されている場合、または、リトライモードである場合
			if( Application.internetReachability == NetworkReachability.NotReachable || isRetry ){
				//ネットワークが接続出来ない旨のポップアップを開く
				ViewControl.OpenNetworkNotConnectedPopup( delegate( Popup pop, Popup.Result btn ) {
					//OKボタンが押された場合
					if( btn.isOk ){
						//ネットワーク処理を開いてステート「ネットワーク状態チェック」に移行する
						NetworkControl.Open();
						//ローディングインジケータ表示
						LoadingIndicator.Active();
						//指定時間アイドル状態を維持
						Wait.Active( 1.0f, true, delegate( Wait.Data _ ) {
							//リトライしないように設定
							isRetry = false;
							//ローディングインジケータ非表示
							LoadingIndicator.Complete();
							//ステート「ネットワーク状態チェック」に移行する
							SetStateNetworkStatusCheck();
						} );
					}
					//アプリ終了
					else{
						// Any non-OK answer on the not-connected popup ends the application
						// instead of retrying.
						Application.Quit();
					}
				} );
			}
			else{
				//サーバの状態で処理振り分け
				switch ( NetworkControl.ServerState ) {
					// Maintenance does not reset the system; it builds candidate notice URLs and
					// loads them in a coroutine.
					case NetworkControl.SERVER_STATE.Maintenance :			//サーバメンテナンス
						//サーバメンテナンスのWebViewを開く
						SetMaintenanceNoticeURL();
						
						break;
					
					// An HTTP failure passes its status to the popup, and closing the popup resets
					// the system functions.
					case NetworkControl.SERVER_STATE.Failed :				//HTTPリクエストエラー
						//サーバーで通信が行えなくなった旨のポップアップを開く
						ViewControl.OpenHttpIrreducibleErrorPopup( NetworkControl.ServerStateErrHttpStatus, delegate( Popup pop, Popup.Result btn ){
							//システム機能リセット
							SystemControl.Reset();
						});
						
						break;
					
					// Time-out and server error share one popup that is fed ServerStateErrCode,
					// and both end in a system reset.
					case NetworkControl.SERVER_STATE.TimeOut :			//タイムアウト
					case NetworkControl.SERVER_STATE.Error :			//サーバエラー
						//ゲーム継続不可能なネットワークエラーが発生した旨のポップアップを開く
						ViewControl.OpenNetworkIrreducibleFailedPopup( NetworkControl.ServerStateErrCode, delegate( Popup pop, Popup.Result btn ){
							//システム機能リセット
							SystemControl.Reset();
						}, null );
						
						break;
						
					// An outdated client only opens the update popup; no further state is entered
					// from here.
					case NetworkControl.SERVER_STATE.Updated :				//クライアントバージョンが古い場合
						//クリアンバージョンが古いのでインストアに誘導するポップアップを開きます。
						ViewControl.OpenClientUpdatedPopup();
						
						break;

					// The enum member spelled Unknwon is matched as it stands and shown through
					// the debug popup before a reset.
					case NetworkControl.SERVER_STATE.Unknwon :				//Unknown
						//意図しないエラーが発生したことを示すポップアップを開きます。
						ViewControl.OpenDebugPopup( "CLIENT ERROR", "SERVER_STATE.Unknwon", "Title Scene", delegate( Popup pop, Popup.Result btn ){
							//システム機能リセット
							SystemControl.Reset();
						});
						
						break;
										
					// Any other server state waits one second with the loading indicator, sets
					// isRetry, and reruns this check; if the network is still not valid on that
					// rerun, the isRetry test above opens the not-connected popup.
					default :												//通常状態
						//ローディングインジケータ表示
						LoadingIndicator.Active();
						//指定時間アイドル状態を維持
						Wait.Active( 1.0f, true, delegate( Wait.Data _ ) {
							//リトライ状態
							isRetry = true;
							//ローディングインジケータ非表示
							LoadingIndicator.Complete();
							//ステート「ネットワーク状態チェック」に移行する
							SetStateNetworkStatusCheck();
						} );
						
						break;
				}
			}
		}
	}
	
	
	//サーバ情報WebViewを開く
	void SetMaintenanceNoticeURL(){
		//URL判定用リスト作成
		List<string> urlList = new List<string>();
		//URL情報作成
		string language = "i";
		// The value assigned here replaces the one on the line above, so every URL built below
		// uses "a" as its language part.
		language = "a";
		string region;
		// Users without an account, or without login availability, get region "none"; otherwise a
		// built-in Japanese language gives "jp" and every other language gives "kr".
		if( !LoginControl.IsAccountExists || !LoginControl.IsLoginAvailable ){
			region = "none";
		}
		else if( LocaleControl.LanguageBuiltInType == LocaleControl.LANGUAGE_BUILT_IN_TYPE.JA ){
			region = "jp";
		}
		else{
			region = "kr";
		}
		// One builder is reused for all three URLs, and rollback stores the prefix length so each
		// candidate restarts from the same prefix.
		StringBuilder pathBuilder = new StringBuilder();
		int rollback = 0;
		pathBuilder.Append("http://notices.example/MaintenanceNotice/");
		// Truncating to this length removes the previous file name while keeping the prefix.
		rollback = pathBuilder.Length;
		pathBuilder
			.Append(VersionControl.VersionString).Append(".")
			.Append(language).Append(".")
			.Append(region).Append(".notice.html");
		// The first candidate is version-specific: prefix + VersionString + "." + language + "." +
		// region + ".notice.html".
		urlList.Add(pathBuilder.ToString());
		pathBuilder.Length = rollback;
		pathBuilder
			.Append("common").Append(".")
			.Append(language).Append(".")
			.Append(region).Append(".notice.html");
		// The second candidate replaces the version with "common" and keeps language and region.
		urlList.Add(pathBuilder.ToString());
		pathBuilder.Length = rollback;
		pathBuilder
			.Append("common").Append(".")
			.Append(region).Append(".notice.html");
		// The last candidate is the most general and has no language part; candidates are tried
		// from most to least specific.
		urlList.Add(pathBuilder.ToString());

		//メンテナンス処理コルーチン発行
		CoroutineTaskManager.AddTask(
			OpenServerMainternanceView(urlList.ToArray())
			);
	}

	//サーバメンテナンスHTMLを表示する
	System.Collections.IEnumerator OpenServerMainternanceView( string[] noticeURLs ){
		// Fetches each URL in turn; the first one that loads without an error is shown, and later
		// URLs are not requested.
		for( int i = 0; i < noticeURLs.Length; ++i ){
			//WWWファイル読込
			WWW wwwViewFile = new WWW(noticeURLs[i]);
			yield return wwwViewFile;

			// An empty error string is treated as success.
			if( string.IsNullOrEmpty( wwwViewFile.error ) ) {
				// Closing the web view quits the system, so maintenance always ends the session.
				Webview.WebviewManager.Show( noticeURLs[i], delegate() {
					//ゲーム終了
					SystemControl.Quit();
				} );
				// Stops the coroutine so the fallback popup below opens only when every URL failed
				// or the array is empty.
				yield break;
			}
		}
		//メンテナンス中のポップアップを開く
		ViewControl.OpenServerMainternancePopup( delegate( Popup pop, Popup.Result btn ){
			//ゲーム終了
			SystemControl.Quit();
		});
	}

	//ステート「言語選択」に移行する.
	void SetStateSelectLanguage(/*params*/){
		//ステート設定
		SetState( STATE.SelectLanguage );
		//言語別のテキストを取得してセットする
		LanguagePopup.Params popupParams = new LanguagePopup.Params();
		// These popup texts are fetched in the current language before the user picks one.
		popupParams.icon = LocaleControl.GetString( 40801001 );
		popupParams.title = LocaleControl.GetString( 40802001 );
		popupParams.message = LocaleControl.GetString( 40803001 );
		popupParams.btnOkText = LocaleControl.GetString( 40804001 );
		// Locks the back button, so the popup can only close through OK and the language flow
		// cannot be skipped.
		popupParams.backBtnLock = true;
		popupParams.language = -1;
		// Called while the user browses languages; it plays a sound and previews message 40803001
		// in the chosen language through Refresh without changing LocaleControl yet.
		popupParams.updateCallback = delegate( LanguagePopup pop, short language ){
			//選択音
			SoundFx.Play( AssetControl.SOUND_SELECT );
			//選択した言語に現在のテキストを更新
			string message = LocaleControl.GetStringWantlang( 40803001, language );
			pop.Refresh( language, message );
		};
		//言語選択ポップアップを開く
		Popup.Open( "Custom/Popup_Language", popupParams, delegate( Popup pop, Popup.Result btn ){
			//OKボタンが押された(必ず押される)、かつ言語変更が行われた場合
			if( btn.isOk ){
				LanguagePopup.Result res = (LanguagePopup.Result)btn;
				if(res.isChanged)
				{
					// The language is committed only when the popup reports a change, and the
					// intro follows either way.
					LocaleControl.LanguageCode = res.language;
				}

				//ステート「イントロアニメーション」に移行する
				SetStateIntro();
			}
		} );
	}
	
	
	//ステート「イントロアニメーション」に移行する.
	void SetStateIntro(/*params*/){
		//ステート設定
		SetState( (int)STATE.Intro );
		// A logged-in user with ResetCard set goes straight to new-game creation; the return also
		// skips registering the intro wait task below.
		if(LoginControl.IsLogined && LoginControl.ResetCard)
		{
			SetStateNewGame();
			return;
		}
		else
		{
			//イントロアニメーションビューを表示
			int emblemCount = EmblemInfo.OrderList.Count;
			// Capacity is preset to the emblem count, because exactly one path is added per
			// emblem.
			List<Ext.Unity3D.Cdn.WWWFile.DownloadPath>  downloadPathList = new List<global::Ext.Unity3D.Cdn.WWWFile.DownloadPath>(emblemCount);
			// A random start index rotates the emblem order: for 4 emblems and offset 2 the
			// indices are 2, 3, 0, 1. With zero emblems the loop never runs, so the modulo by zero
			// is never evaluated.
			int offset = UnityEngine.Random.Range(0, emblemCount);
			for(int i = 0; i < emblemCount; ++i)
			{
				int index = (offset + i) % emblemCount;
				downloadPathList.Add(EmblemInfo.OrderList[index].DownloadPath);
			}
			sceneView.ShowIntro(downloadPathList);
		}
		//イントロアニメーションの完了を待つ
		AddStateTask( delegate() {
			//イントロアニメーションビューのフェードが終了
			if( sceneView.IsIntroAnimCompleted ){
				//ステート「利用規約・プライバシーポリシー」に移行する
				SetStateTermsAndPolicy();
			}
		} );
	}
	
	
	//ステート「利用規約・プライバシーポリシー」に移行する.
	void SetStateTermsAndPolicy(/*params*/){
		//ステート設定
		SetState( STATE.TermsAndPolicy );

		//ユーザーが存在するなら(過去の利用規約プライバシーポリシーをクライアント側で同意しているから
		if( NetworkControl.IsTermsAndPolicy )
		{
			//ネットワーク上に利用規約プライバシーポリシーが同意されているなら次のシーンへ
			SetStateLoading();
		}
		else
		{
			//テキスト
			string[] termsTexts = new string[]{
				LocaleControl.GetString(200103004),
				LocaleControl.GetString(200103008),
			};
			//リンクURL
			string[] termsUrls = new string[] {
				LocaleControl.GetString(200103005),
				LocaleControl.GetString(200103009),
			};
			//チェックスプライト
			string[] termsCheckSprites = new string[] {
				LocaleControl.GetString(200103006),
				LocaleControl.GetString(200103010),
			};
			//アンチェックスプライト
			string[] termsUncheckSprites = new string[] {
				LocaleControl.GetString(200103007),
				LocaleControl.GetString(200103011),
			};

			//現在のページ
			termsPage = 0;
			//利用規約情報を表示する
			sceneView.ShowTerms( termsTexts[termsPage], termsCheckSprites[termsPage], termsUncheckSprites[termsPage] );

			//未設定の場合のみ
			if( null == sceneView.FindEvent<TitleView.EVENT>( TitleView.EVENT.CheckTerms ) ){
				//利用規約情報イベント
				Action<int,object> termsCallback = delegate( int evt, object arg ){
					//選択音
					SoundFx.Play( AssetControl.SOUND_SELECT );
					
					// Cases 0 to 3 are handled as link, check, uncheck and agree; check and
					// uncheck only play the select sound.
					switch( evt ){
					case 0 :	//ネットワーク外へリンク
						//WebViewで対象URLにアクセスさせる
						ViewControl.OpenWebBrowser(termsUrls[termsPage], 1f, true);
						break;
					case 1 :	//チェック
						break;
					case 2 :	//チェック解除
						break;
					case 3 :	//同意
						// Trace: the first agree moves to page 1 and shows the second text; the
						// second agree makes termsPage 2, hides the terms, and because 2 < 3
						// records agreement and starts loading.
						++termsPage;
						if(termsPage < 2)
						{
							//利用規約情報を表示する
							sceneView.ShowTerms( termsTexts[termsPage], termsCheckSprites[termsPage], termsUncheckSprites[termsPage] );
						}
						else 
						{
							//利用規約情報を非表示する
							sceneView.HideTerms();
							//判定する
							if(termsPage < 3)
							{
								//利用規約プライバシーポリシーの同意を更新する
								NetworkControl.IsTermsAndPolicy = true;

								//ステート「ローディング」へ移行する
								SetStateLoading();
							}
						}
						break;
					default :
						break;
					}
				};
			
				//イベント契約
				sceneView.BindEvent<TitleView.EVENT>( TitleView.EVENT.LinkTerms, termsCallback );
				// The same callback is bound to all four terms events and tells them apart by evt;
				// the binding happens only when CheckTerms has no handler yet.
				sceneView.BindEvent<TitleView.EVENT>( TitleView.EVENT.CheckTerms, termsCallback );
				sceneView.BindEvent<TitleView.EVENT>( TitleView.EVENT.UncheckTerms, termsCallback );
				sceneView.BindEvent<TitleView.EVENT>( TitleView.EVENT.AgreeTerms, termsCallback );
			}
		}
	}
	
	
	//ステート「ローディング」に移行する.
	void SetStateLoading(/*params*/){
		//ステート設定
		SetState( STATE.Loading );
		//バージョン表記情報を表示
		sceneView.ShowVersion( versionString );
		//ローディング情報を表示
		sceneView.ShowLoading((AssetControl.InstalledAssetVersion == 0) ? TitleView.LOADING_TYPE.Download : TitleView.LOADING_TYPE.Loading);
		//ローディングゲージ開始
		sceneView.StartLoadingGauge();
		//ティップス表示
		sceneView.Tip.Setup( 0.0f, ViewControl.LoadingTipTerm, delegate() { return ViewControl.GetLoadingTip(); } );
		//ローディング準備
		loadingState = AssetControl.STATE.None;
		// The flags and loadingState are cleared on every entry, including the retry path from the
		// Except case, so the gauge bonus, the popup guard and the state switch start fresh.
		isDoneReadProductInfos = false;
		isOpenTryDownloadPopup = false;
		//ローディング開始(Wi-Fi接続でない場合に真を渡す)
		AssetControl.Open( Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork );
		//ローディング状態を待つ
		AddStateTask( delegate(){
			//ローディングゲージ更新
			sceneView.UpdateLoadingGauge( AssetControl.Progress * 0.975f + ((isDoneReadProductInfos)?0.25f:0.0f) );
			//再取得判定
			CheckTryDownload();
	
			//ローディング状態が変わった時に、必要な分だけ処理を走らせる
			if( loadingState != AssetControl.State ){
				// Records the state before acting on it, so each branch below fires once per
				// transition.
				loadingState = AssetControl.State;
				// Within this switch, only OpenStorage, Done, Except and UpdatedClientVersion act.
				switch( AssetControl.State ){
					case AssetControl.STATE.None : break;
					case AssetControl.STATE.Network : break;
					case AssetControl.STATE.OpenStorage :
						//更新中に切り替える(ダウンロード中は切り替えない) 
						if(AssetControl.InstalledAssetVersion != 0 && AssetControl.IsUpdating)
						{
							// The label changes to Updating only when assets were installed
							// before; a first install (version 0) keeps the Download label chosen
							// when loading began.
							sceneView.ShowLoading( TitleView.LOADING_TYPE.Updating );
						}
						break;
					case AssetControl.STATE.OpenContents : break;
					case AssetControl.STATE.Download : break;
					//クエスト情報をダウロード終了
					case AssetControl.STATE.Done : {
							//情報購入
							StoreControl.StartReadProductInfos( StoreControl.ReadProductTimeout, delegate(StoreControl.READ_PRODUCT_INFOS_RESULT ret) {
								
								//情報購入済みフラグ
								isDoneReadProductInfos = true;
								//指定時間待機
								Wait.Active( 0.5f, false, delegate( Wait.Data _ ) { 
		
									//ローディング情報を非表示
									sceneView.HideLoading();
									//ティップス非表示
									sceneView.Tip.Stop();
									//ステート「ローディング完了」に移行する
									SetStateLoadingDone();
			
								} );
							} );

						} break;
					// On a load error, OK closes any visible indicator and reruns SetStateLoading,
					// which clears the flags and reopens AssetControl; any other answer resets the
					// system.
					case AssetControl.STATE.Except :
						// ロードの時エラーになった場合はリトライポップアップ
						ViewControl.OpenDownloadFailedPopup(delegate( Popup pop, Popup.Result btn ){
							//リトライ
							if(btn.isOk){
								// ローディングインジケータが表示中なら閉じる
								if(LoadingIndicator.IsActive)
								{
									LoadingIndicator.Complete();
								}

								// そのまま
								SetStateLoading();
								// Runs after SetStateLoading has already started the new asset
								// load.
								LocaleControl.Open();
							}
							//システム機能リセット
							else 
							{
								SystemControl.Reset();
							}
						});
						break;
					case AssetControl.STATE.UpdatedClientVersion :
						//クリアンバージョンが古いのでインストアに誘導するポップアップを開きます。
						ViewControl.OpenClientUpdatedPopup();
						break;
				}
			}
		} );
	}
	
	/// <summary>
	/// Runs every frame from the loading task and only acts when a re-download is requested while
	/// downloading. Off Wi-Fi it asks the user first, and OK retries while cancel quits; on Wi-Fi
	/// it retries at once.
	/// </summary>
	void CheckTryDownload(){
		//処理中なら抜ける
		if( isOpenTryDownloadPopup ){
			return;
		}

		//再ダウンロード要求がされているなら。
		if(AssetControl.IsRequireTryDownload && AssetControl.IsDownloading){
			//モバイルネットワークに繋がっている場合抜ける。
			if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork) {
				// Always true here because of the early return above; it sets the guard before the
				// popup opens, so the next frames skip this block.
				if( !isOpenTryDownloadPopup ){
					isOpenTryDownloadPopup = true;
					ViewControl.OpenDownloadByDataWarningPopup_WithSetupWifi(delegate( Popup pop, Popup.Result btn ){
						isOpenTryDownloadPopup = false;

						if(btn.isOk){
							AssetControl.TryDownload();
						}else{
							//データダウンロードしない場合はゲーム終了		
							SystemControl.Quit();
						}
					});
				}
			}else{
				//再ダウンロードする。
				AssetControl.TryDownload();
			}
		}
	}
	
	//ステート「ローディング完了」に移行する.
	void SetStateLoadingDone(/*params*/){
		//ステート設定
		SetState( STATE.LoadingDone );
		//バックボタン効果を有効にする
		SceneControl.IsEnableBackButton = true;
		
		//アカウントが存在しないまたは、ログインが可能でない場合
		if( !LoginControl.IsAccountExists || !LoginControl.IsLoginAvailable ){
			//ステート「メイン」に移行する
			SetStateMain();
		}
		else{
			//ログイン済みの場合
			if( LoginControl.IsLogined ){
				//ステート「ゲーム開始」に移行する
				SetStateNextScene();
			}
			else{
				//ステート「オートログイン」に移行する
				SetStateAutoLogin();
			}
		}
	}

	//ステート「メイン」に移行する.
	void SetStateMain(/*params*/){
		//ステート設定
		SetState( STATE.Main );
		//メイン情報を表示
		sceneView.ShowMain();
		//タイトルイントロ表示がされていなければ
		if( !sceneView.IsShowTitleIntro ) {
			//イントロアニメーションビューを表示
			int emblemCount = EmblemInfo.OrderList.Count;
			// Unlike the intro state, the main menu uses the emblem order as listed, with no
			// random offset.
			List<Ext.Unity3D.Cdn.WWWFile.DownloadPath>  downloadPathList = new List<global::Ext.Unity3D.Cdn.WWWFile.DownloadPath>(emblemCount);
			for(int i = 0; i < emblemCount; ++i)
			{
				downloadPathList.Add(EmblemInfo.OrderList[i].DownloadPath);
			}
			sceneView.ShowIntro(downloadPathList);
		}
		//バージョン表記情報を表示する場合
		if( sceneView.IsShowVersion ){
			//バージョン表記情報を表示
			sceneView.ShowVersion( versionString );
		}

		//未設定の場合のみ
		if( null == sceneView.FindEvent<TitleView.EVENT>( TitleView.EVENT.NewGame ) ){
			//ゲーム新規開始イベント
			sceneView.BindEvent<TitleView.EVENT>( TitleView.EVENT.NewGame, delegate( int evt, object go ){
				//選択音
				SoundFx.Play( AssetControl.SOUND_SELECT );
				//ステート「ゲーム開始」に移行する
				SetStateNewGame();
			} );
			//ゲームアカウント引き継ぎイベント
			sceneView.BindEvent<TitleView.EVENT>( TitleView.EVENT.Login, delegate( int evt, object go ){
				//選択音
				SoundFx.Play( AssetControl.SOUND_DECIDE );
				//ステート「ログイン」に移行する
				SetStateLogin();
			} );
		}
	}
	
	
	//ステート「ゲーム開始」に移行する.
	void SetStateNewGame(/*params*/){
		//ステート設定
		SetState( STATE.NewGame );
		//ユーザー作成開始
		CreateUserAssist.Open( delegate( bool isOk ){
			//OKの場合
			if( isOk ){
				//メイン情報を非表示とする
				sceneView.HideMain();
				//ステート「オートログイン」に移行する
				SetStateAutoLogin();
			}
			else{
				//ステート「メイン」に移行する
				SetStateMain();
			}
		} );
	}
	
	
	//ステート「ログイン」に移行する.
	void SetStateLogin(/*params*/){
		//ステート設定
		SetState( STATE.Login );
		//ログイン開始
		LoginAssist.OpenLogin( false, delegate( bool isOk ){
			//OKの場合
			if( isOk ){
				//アプリ終了抑止
				ViewControl.IsEscapeTitle = true;
				//ローディングインジケータ表示
				LoadingIndicator.Active();
				//ロビー画面に遷移する
				SceneControl.OpenScene( SceneControl.SCENE_TYPE.Lobby );
			}
			//以降の遷移処理は、LoginSceneが遷移させてくれるか、またはタイトルが表示されたままとなる。
		} );
	}

	//ステート「オートログイン」に移行する.
	void SetStateAutoLogin(/*params*/){
		//ステート設定
		SetState( STATE.AutoLogin );
		//ログイン通信中のローディングインジケータ表示
		LoadingIndicator.Active();
		//オートログイン開始
		LoginControl.LoginAuto( delegate( API_RESULT result, List<ProvideControl.Data> list ) {

			//ローディングインジケータ非表示
			LoadingIndicator.Complete();
			
			// Only a successful login with a non-null reward list shows reward popups; a null list
			// goes straight to SetStateNextScene.
			switch( result ) {
				case API_RESULT.Ok:		//オートログイン成功
					{
						//プレゼントの表示を行います。
						if(null != list)
						{
							// Splits the rewards by Tag: entries tagged "buyDiamond" are purchase
							// rewards, and every other entry goes to othersList.
							List<ProvideControl.Data> buyDiamondList = new List<ProvideControl.Data>();
							List<ProvideControl.Data> othersList     = new List<ProvideControl.Data>();
							foreach( ProvideControl.Data data in list)
							{
								if(data.Tag == "buyDiamond")
								{
									buyDiamondList.Add(data);
								}
								else
								{
									othersList.Add(data);
								}
							}

							//アイテム以外
							UnityEngine.Events.UnityAction othersAction = delegate() {
								// Shows the other rewards with a generic title and moves to the
								// next scene when that popup closes; with none, it moves on at
								// once.
								if(0 < othersList.Count) {
									//リワード処理を全部クリア.
									ProvideControl.Clear();
		
									//リワード授与完了後、すぐに遷移できるとゲームが落ちるので、最後に遷移することにしました。
									//GameにもRadarにも伝搬しないように.
									ProvideControl.AddRewards(othersList, string.Empty);
									// Locale ids 30121001, 30122001 and 30124001 give the title,
									// body and closing text of this reward popup.
									string titleStr = LocaleControl.GetString(30121001);
									string bodyStr  = LocaleControl.GetString(30122001);
									string endStr   = LocaleControl.GetString(30124001);
									ProvideControl.AddParams( new ProvideControl.Param( ProvideControl.TYPE.All, titleStr, bodyStr, endStr, null ) );
		
									ProvideControl.Open( delegate() {
										//ステート「ゲーム開始」に移行する
										SetStateNextScene();
									}, string.Empty);
								}
								else {
									//ステート「ゲーム開始」に移行する
									SetStateNextScene();
								}
							};
							// アイテム購入
							UnityEngine.Events.UnityAction itemAction = delegate() {
								// Purchase rewards are shown first, using the first entry's Tag as
								// the source tag, and othersAction is chained from their close
								// callback.
								if(0 < buyDiamondList.Count) {
									//リワード処理を全部クリア.
									ProvideControl.Clear();
									//リワード授与完了後、すぐに遷移できるとゲームが落ちるので、最後に遷移することにしました。
									//GameにもRadarにも伝搬しないように.
									ProvideControl.AddRewards(buyDiamondList, buyDiamondList[0].Tag);
									string titleStr = LocaleControl.GetString(60201001);
									string bodyStr  = LocaleControl.GetString(60202001);
									string endStr   = LocaleControl.GetString(60204001);
									ProvideControl.AddParams( new ProvideControl.Param( ProvideControl.TYPE.All, titleStr, bodyStr, endStr, null ) );

									ProvideControl.Open( delegate() {
										othersAction();
									} , buyDiamondList[0].Tag);
								}
								else {
									othersAction();
								}
							};
							// Starts the chain: purchase popup, then other rewards, then
							// SetStateNextScene, so the scene changes only after every popup
							// closes.
							itemAction();
						}
						else
						{
							//ステート「ゲーム開始」に移行する
							SetStateNextScene();
						}
					}
					break;
				// The server has no user for this account, so user creation starts.
				case API_RESULT.UserNotFound :		//ユーザー未作成
					{
						//ステート「ゲーム開始」に移行する
						SetStateNewGame();
					} break;
				// The recovery popup's flag is true once IncompletePurchaseFailedCount reaches 3;
				// declining sets ForceFinishIncompletePurchase, and both answers reset the system.
				case API_RESULT.IapExcept:
				{
					//ステート「IAP復帰失敗」に移行する
					LoginAssist.OpenIapRecoveryFaieldPopup((bool isOk) =>{
						//IAP復帰失敗時、リセット
						if (!isOk){
							//リセット時、IAP復帰失敗リトライしない
							LoginControl.ForceFinishIncompletePurchase = true;
						}
						//システム機能リセット
						SystemControl.Reset();
					}, (3 <= LoginControl.IncompletePurchaseFailedCount));
				}break;
				// Every other result clears the stored account, then shows the main menu so the
				// user can start over or sign in.
				default :							//その他
				{
					//アカウント情報の削除
					LoginControl.ClearAccount();

					//ステート「メイン」に移行する
					SetStateMain();
				}break;
			}
		} );
	}
	
	
	//ステート「ゲーム開始」に移行する.
	void SetStateNextScene(/*params*/){
		//ステート設定
		SetState( STATE.NextScene );
		//リセットカードが有効である場合
		if( LoginControl.ResetCard ){
			//ステート「ゲーム開始」に移行する
			SetStateNewGame();
		}
		else{
			//自動でチュートリアル遷移をオファーし、失敗した場合
			if( !TutorialControl.PlayTutorialAutoSync() )
			{
				//アプリ終了抑止
				ViewControl.IsEscapeTitle = true;
				//ローディングインジケータ表示
				LoadingIndicator.Active();
				//ステート「シーン遷移」とする
				SetStateOpenScene(SceneControl.SCENE_TYPE.Lobby);
			}
		}
	}
}
}
