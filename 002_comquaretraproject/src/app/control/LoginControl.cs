/*
 * Keeps the player's sign-in credentials in PlayerPrefs and runs the asynchronous sign-up, login,
 * credential-change and token-renewal sequences against client.command.Account. Login is a chain
 * of callbacks: a successful server login stores the auth object ID and opens UserControl, then
 * loads the card list, stage status, card book, pending store purchases, own effects, league rank,
 * store events, card book registration and buy counts in that order, and a failure at any step
 * jumps to LoginStepFinal. Rewards returned by the purchase and effect steps collect in the shared
 * LoginProvideList, which LoginStepFinal hands to the caller and then resets. Sign-up first
 * creates an authentication when no account code is stored, then creates the account, and
 * CreateNow marks that the account was just made on this device until a login succeeds.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using com.quaretra.project.app.control.contents;

namespace com.quaretra.project.app.control
{
	// ユーザー認証やライフサイクル（登録する、ログインする、ログアウトする）に関連する情報や
	// 段取りを制御したいときは、ここにやらせるようにしていきます。
	public static class LoginControl
	{
		private const string CLASSNAME = "LoginControl";

		public static int GamePlayCount;


		/// <summary>
		/// ローカルでの作成かどうか
		/// </summary>
		private static bool CreateNow=false;

		/// <summary>
		/// Rewards gathered across login steps by AddProvideList; null means none have been
		/// gathered yet. LoginStepFinal takes it and sets it back to null, and ClearAccount also
		/// sets it to null.
		/// </summary>
		private static List<ProvideControl.Data> LoginProvideList;



		public static bool IsOpened { get; private set; }

		/// <summary>
		/// Gives other code read and write access to the private CreateNow flag, which SignUp,
		/// Login and UpdateAccessToken also change.
		/// </summary>
		public static bool CreNow
		{
			get { return CreateNow; }
			set { CreateNow = value; }
		}
		
		/// <summary>
		/// Calls Close first and then sets the flag, so IsOpened ends up true whatever it was
		/// before, and calling Open twice does no harm.
		/// </summary>
		public static void Open() {
			LoginControl.Close ();
			LoginControl.IsOpened = true;
		}

		public static void Close() {
			if (LoginControl.IsOpened == true)
			{
				LoginControl.IsOpened = false;
			}
		}

		public static DateTime LastSendTime
		{
			get
			{
				// Stored through UserControl.Prefs as Unix milliseconds in a string. When nothing
				// has been saved, the default "-1" is parsed and converted. Int64.Parse throws if
				// the stored text is not a number.
				string time=UserControl.Prefs.GetString("last_send_time", "-1");
				return System.TimeExtension.MsToDateTime((long)Int64.Parse(time));
			}
			set
			{
				
				UserControl.Prefs.SetString("last_send_time",System.TimeExtension.DateTimeToUnixTimeMs(value).ToString(), false);
			}

		}
		/// <summary>
		/// おまかせログインより手動でログインしたばあいを設定する。
		/// </summary>
		/// <param name="auth">Auth.</param>
		/// <param name="accountCode">Account code.</param>
		/// <param name="accessToken">Access token.</param>
		public static void SetupAccount(client.model.type.AuthProvider auth, string accountCode, string accessToken) {
			// Writes straight into the PlayerPrefs-backed properties, so the values outlive an app
			// restart. Login calls this only after a manual login succeeds, so a rejected attempt
			// never overwrites the stored credentials.
			LoginControl.Auth = auth;
			LoginControl.AccountCode  = accountCode;
			LoginControl.LoginAccessToken = accessToken;

		}

		/// <summary>
		/// Puts everything back to a guest state. Auth becomes TEMP, so IsGuestMember turns true,
		/// and the empty AccountCode makes IsAccountExists false, which makes the next SignUp
		/// create a fresh authentication.
		/// </summary>
		public static void ClearAccount() {
			UserControl.Close();    // 自分の情報の破棄（情報処理のコードから見て、残ってても特に不利益はないですが、クリアしておきましょう）
			TutorialControl.Step = client.model.type.TutorialStep.NONE;    // チュートリアルの進捗を初期値に戻します

			// ローカルのデータはすべて初期化します
			LoginControl.Auth            = client.model.type.AuthProvider.TEMP;
			LoginControl.AccountCode     = string.Empty;
			LoginControl.LoginAccessToken = string.Empty;
			LoginControl.ResetCard       = false;

			// Zero is the value IsLoginAvailable treats as "no auth object".
			LoginControl.AuthObjectId    = 0L;
			LoginControl.CreateNow		  = false;
			LoginControl.LoginProvideList = null;

		}

		// ログインの資格が存在しているかを返します
		// トークンとかPKのそれを取得しておいて、null か empty でなければ資格ありとみなします
		public static bool IsAccountExists
		{
			get
			{
				return !(string.IsNullOrEmpty(LoginControl.AccountCode));
			}
		}

		//ログイン資格が取得済み
		public static bool IsLoginAvailable 
		{
			get {
				// Stays zero until a successful Login or UpdateAccessToken stores the server's ID.
				// ClearAccount and a -5002 login failure set it back to zero.
				return !(0L == LoginControl.AuthObjectId);
			}
		}



		public static client.model.type.AuthProvider Auth
		{
			// Stored as an int. With nothing saved, the default 0 is cast to AuthProvider.
			get { return (client.model.type.AuthProvider)UnityEngine.PlayerPrefs.GetInt("adkjsad", 0); }
			set { UnityEngine.PlayerPrefs.SetInt("adkjsad", (int)value); }
		}

		public static string AccountCode
		{
			// Holds the user ID from createAuthentication, the account code given to a manual
			// login or ChangeAuth, or the email after ChangeEmail. An empty string means there is
			// no account.
			get { return PlayerPrefs.GetString("vjckkjd", string.Empty); }
			set { PlayerPrefs.SetString("vjckkjd", value); }
		}

		public static string LoginAccessToken
		{
			// Holds the local password from createAuthentication, the token given to a manual
			// login or ChangeAuth, or the new password after ChangePassword. Every login and
			// credential change sends it as the current credential.
			get { return PlayerPrefs.GetString("675tgh", string.Empty); }
			set { PlayerPrefs.SetString("675tgh", value); }
		}
		public static string LoginLoaclPassword
		{
			get { return PlayerPrefs.GetString("gaegfadfa", string.Empty); }
			set { PlayerPrefs.SetString("gaegfadfa", value); }
		}


		/// <summary>
		/// 強制リセットされたかどうか
		/// </summary>
		/// <value><c>true</c> if this instance reset card; otherwise, <c>false</c>.</value>
		public static bool ResetCard {
			// Unlike most of the neighbouring properties, this one is not stored in PlayerPrefs,
			// so it starts as false on every launch. ClearAccount also sets it to false.
			get ;
			set;
		}


		/// <summary>
		/// 重複ログインが発生したかどうかを示す (真:発生中 / 偽:発生していない)
		/// </summary>
		public static bool bDuplicateLogin {
			// Stored as 1 or 0. Any other stored int reads as false.
			get { return PlayerPrefs.GetInt("sfdghljkdupl", 0) == 1; }
			set { PlayerPrefs.SetInt("sfdghljkdupl", value ? 1 : 0); }
		}

		/// <summary>
		/// ゲストメンバーかどうか
		/// </summary>
		/// <value><c>true</c> if this instance is guest member; otherwise, <c>false</c>.</value>
		public static bool IsGuestMember { get { return (Auth == client.model.type.AuthProvider.TEMP); } }

		/// <summary>
		/// レギュラーメンバーかどうか
		/// </summary>
		/// <value><c>true</c> if this instance is regular member; otherwise, <c>false</c>.</value>
		public static bool IsRegularMember { get { return (Auth != client.model.type.AuthProvider.TEMP); } }

		/// <summary>
		/// ログイン済みかどうか
		/// </summary>
		/// <value><c>true</c> if this instance is logined; otherwise, <c>false</c>.</value>
		public static bool IsLogined { get { return (UserControl.IsOpened == true); } }

		/// <summary>
		/// 認証ID
		/// </summary>
		/// <value>The auth object identifier.</value>
		public static long AuthObjectId
		{
			// Kept as a decimal string with the default "0". Int64.Parse throws if the stored text
			// is not a number.
			get { return System.Int64.Parse(PlayerPrefs.GetString("gsdkln23r8yu9", "0")); }
			set { PlayerPrefs.SetString("gsdkln23r8yu9", value.ToString()); }
		}

		/// <summary>
		/// サインアップ
		/// </summary>
		/// <param name="skipStep">Skip step.</param>
		/// <param name="nickname">Nickname.</param>
		/// <param name="languageCode">Language code.</param>
		/// <param name="callback">Callback.</param>
		public static void SignUp(int skipStep, string nickname, short languageCode, Action<based.API_RESULT> callback) {
			// A positive skipStep, or an account code that is already stored, skips creating an
			// authentication and goes straight to createAccount with the stored credentials, so no
			// second authentication is made.
			if ((0 < skipStep) || (LoginControl.IsAccountExists == true)) {
				LoginControl.SignUpStep2(skipStep, nickname, languageCode, callback);

			} else {
				LoginControl.ClearAccount();        // 一度アカウント情報を初期化します

				client.command.Account.createAuthentication(
					(handle, authInfo) => {

						if (handle.isSucceed == true) {
							// The server-issued user ID and local password become AccountCode and
							// LoginAccessToken. SignUpStep2 reads them back from PlayerPrefs to
							// pass to createAccount.
							LoginControl.SetupAccount(authInfo.provider,authInfo.userID,authInfo.localPassword);
							LocaleControl.LanguageCode = languageCode;

							// Set before step 2 so that createAccount and later logins send true.
							// A successful Login or UpdateAccessToken sets it back to false.
							LoginControl.CreateNow = true;
							LoginControl.SignUpStep2(skipStep, nickname, languageCode, callback);
						} else {
							switch (handle.code) {
							// -5006 maps to CreateFailed, and every other failure code maps to
							// Except.
							case -5006:
								if (callback != null) {
									callback(based.API_RESULT.CreateFailed);
								}
								break;
							default:
								if (callback != null) {
									callback(based.API_RESULT.Except);
								}
								break;
							}
						}
					}
				);
			}
		}

		/// <summary>
		/// サインアップ(ステップ２)
		/// </summary>
		/// <param name="skipStep">Skip step.</param>
		/// <param name="nickname">Nickname.</param>
		/// <param name="languageCode">Language code.</param>
		/// <param name="callback">Callback.</param>
		private static void SignUpStep2(int skipStep, string nickname, short languageCode, Action<based.API_RESULT> callback) {

			// Failure codes map as follows: -5000 to Duplicated, -5001 to BadNickname, -5007 to
			// AlreadyCreated, and anything else to Except. Auth, AccountCode and LoginAccessToken
			// are read at call time, so they reflect whatever SignUp has just stored.
			client.command.Account.createAccount(
				(handle) => {

					if (handle.isSucceed) {
						if (callback != null) {
							callback(based.API_RESULT.Ok);
						}
					} else {
						switch (handle.code) {
						case -5000:
							if (callback != null) {
								callback(based.API_RESULT.Duplicated);
							}
							break;
						case -5001:
							if (callback != null) {
								callback(based.API_RESULT.BadNickname);
							}
							break;
						case -5007:
							if (callback != null) {
								callback(based.API_RESULT.AlreadyCreated);
							}
							break;
						default:
							if (callback != null) {
								callback(based.API_RESULT.Except);
							}
							break;
						}
					}
				},
				LoginControl.Auth, LoginControl.AccountCode, LoginControl.LoginAccessToken, nickname, languageCode, VersionControl.TargetDevice,LoginControl.CreateNow);


		}


		/// <summary>
		/// ログイン(オートログイン)
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void LoginAuto(LoginCallback callback) {
			// Without a stored account code there is nothing to send, so the callback gets Except
			// with a null reward list and no request is made.
			if (LoginControl.IsAccountExists == false) {
				Debug.LogWarning("BAD_LOGIC:AUTH_NOT_FOUND");
				if (callback != null) {
					callback(based.API_RESULT.Except, null);
				}
				return;
			}

			// Passing isAutoLogin true stops Login from rewriting the stored credentials with the
			// same values. It also lets Login wipe them on -3001 or -3008.
			Login(LoginControl.Auth, LoginControl.AccountCode, LoginControl.LoginAccessToken, true, callback);
		}

		/// <summary>
		/// list carries the rewards gathered during the login chain, or null if no step returned
		/// any.
		/// </summary>
		public delegate void LoginCallback(based.API_RESULT result, List<ProvideControl.Data> list);
		/// <summary>
		/// ログイン
		/// </summary>
		/// <param name="isAutoLogin">Is auto login.</param>
		/// <param name="callback">Callback.</param>
		public static void Login(client.model.type.AuthProvider auth, string accountCode, string accessToken, bool isAutoLogin, LoginCallback callback) {
			// Each step starts only from the previous step's success callback, so the order is
			// fixed. Failures end in LoginStepFinal, which passes the result and any gathered
			// rewards to the callback.
			client.command.Account.login(
				(handle, player,authObjectId) => {
					if (handle.isSucceed == true) {
						//既にここでuserObjectIdは確定しているので
						LoginControl.AuthObjectId = (long)authObjectId;
						// Cleared after the first successful login, so later logins and token
						// renewals stop sending the just-created flag.
						LoginControl.CreateNow=false;

						// A manual login stores its credentials only at this point, after the
						// server has accepted them.
						if (isAutoLogin == false) {
							LoginControl.SetupAccount(auth, accountCode, accessToken);
						}

						//ここで開く

						UserControl.Open(player);
						LoginStep2_GetCardList(callback);
					} else {
						// A failed auto login closes UserControl. A failed manual login leaves the
						// current UserControl state as it is.
						if (isAutoLogin == true) {
							UserControl.Close();
						}

						switch (handle.code) {
						// Both codes report UserNotFound. For an auto login the stored credentials
						// are also wiped, so IsAccountExists turns false. A manual attempt keeps
						// the stored account.
						case -3001:
						case -3008:
							if (isAutoLogin == true) {
								LoginControl.ClearAccount();
							}
							LoginControl.LoginStepFinal(based.API_RESULT.UserNotFound, callback);
							break;

						// Also reports UserNotFound, but only zeroes AuthObjectId and keeps the
						// credentials, so IsLoginAvailable turns false.
						case -5002:
							LoginControl.AuthObjectId = 0;

							LoginControl.LoginStepFinal(based.API_RESULT.UserNotFound, callback);
							break;
						// -3002 maps to AuthFailed, and every other failure code maps to Except.
						case -3002:
							LoginControl.LoginStepFinal(based.API_RESULT.AuthFailed, callback);
							break;
						default:
							LoginControl.LoginStepFinal(based.API_RESULT.Except, callback);
							break;
						}
					}
				},
				auth, accountCode,accessToken, VersionControl.TargetDevice, LoginControl.CreateNow, false,false
			);
		}

		/// <summary>
		/// ログイン(ステップ2.カードリスト取得)
		/// </summary>
		/// <param name="callback">Callback.</param>
		private static void LoginStep2_GetCardList(LoginCallback callback) {
			// On success the inventory is opened before the stage step. CardBookRegistCheck and
			// LoginStepFinal later read InventoryControl.CardMap.
			InventoryControl.GetCardList((result) => {
				switch (result) {
				case based.API_RESULT.Ok:
					InventoryControl.Open();
					LoginControl.LoginStep4(callback);
					break;
				default:
					LoginControl.LoginStepFinal(based.API_RESULT.Except, callback);
					break;
				}
			});
		}

		/// <summary>
		/// ログイン(ステップ4.ステージ取得)
		/// </summary>
		/// <param name="callback">Callback.</param>
		private static void LoginStep4(LoginCallback callback) 
		{
			// Any stage result other than Ok ends the login with Except.
			GameControl.GetStageStatus((result) => {
				switch (result) 
				{
				case based.API_RESULT.Ok:       	LoginStep_CardBookGetList(callback);   break;
				default:     LoginControl.LoginStepFinal(based.API_RESULT.Except, callback);     break;
				}
			});
		}

		/// <summary>
		/// ログイン(ステップ4.カードブックリスト取得)
		/// </summary>
		/// <param name="callback">Callback.</param>
		private static void LoginStep_CardBookGetList(LoginCallback callback) 
		{
			// Uses UserControl.ObjectID, which is read after Login has already called
			// UserControl.Open(player).
			CardBookControl.GetList(true,UserControl.ObjectID,(result,info) => 
			{
				switch (result) 
				{
					
				case based.API_RESULT.Ok: LoginStep5(callback); break;
				default: LoginControl.LoginStepFinal(based.API_RESULT.Except, callback);break;
				}

			});
		}

		/// <summary>
		/// 未完了の購入を強制的に完了扱いにするかどうか
		/// </summary>
		public static bool ForceFinishIncompletePurchase {
			// A one-time flag stored as 1 or 0. LoginStep5 reads it and clears it before checking
			// purchases, so it only affects a single login.
			get { return (PlayerPrefs.GetInt("dsfgihgt8258ywf", 0) == 1); }
			set { PlayerPrefs.SetInt("dsfgihgt8258ywf", (value == true) ? 1 : 0); }
		}
		public static int IncompletePurchaseFailedCount {
			// Counts failed checks of incomplete purchases in a row. Any accepted result resets it
			// to 0, and each IapExcept adds one.
			get { return PlayerPrefs.GetInt("fghdj8h90j35y8", 0); }
			set { PlayerPrefs.SetInt("fghdj8h90j35y8", value); }
		}
		private static void LoginStep5(LoginCallback callback) {
			// StoreControl is opened even on devices without IAP, because this happens before the
			// early exit.
			StoreControl.Open();

			if (StoreControl.IapEnabled == false) {
				LoginControl.LoginStep6(callback);
				return;     // IAP利用不可な端末では確認しない
			}

			// 最後が true ならば、失敗を無視して成功に落とし込む
			bool ignoreIncompleteFailed = LoginControl.ForceFinishIncompletePurchase;
			// Cleared straight away, so even if this check fails, the next login checks normally
			// unless something sets the flag again.
			LoginControl.ForceFinishIncompletePurchase = false;

			// 各商品の通信APIを登録する
			foreach (var iter in DiamondStoreControl.Map.Values) {
				StoreControl.PutApiInfo(iter.Sku, iter.Code, client.command.Store.buyDiamondBegin, client.command.Store.buyDiamondCheck);
			}
			foreach (var iter in SpecialStoreControl.Map.Values) {
				StoreControl.PutApiInfo(iter.Sku, iter.Code, client.command.Store.buyPopupStoreBegin, client.command.Store.buyPopupStoreCheck);
			}

			StoreControl.UpdateIncompleteTransaction((result, responseCode, provideList, events, transactionId, skuDetail, purchaseData, dataSignature) => {
				switch (result) {
				// These five results let the login continue: a purchase that was already received,
				// invalid, unavailable or over its limit does not block the player. Any rewards
				// returned with it are still gathered.
				case StoreControl.IAP_RESULT.AlreadyReceived:
				case StoreControl.IAP_RESULT.InvalidPurchaseExcept:
				case StoreControl.IAP_RESULT.IapUnavailableExcept:
				case StoreControl.IAP_RESULT.ExceededNumberOfPurchases:
				case StoreControl.IAP_RESULT.Ok:
					LoginControl.AddProvideList(provideList);
					LoginControl.IncompletePurchaseFailedCount = 0;
					LoginControl.LoginStep6(callback);
					break;
				default:
					// Every other result stops the login with IapExcept and adds to the failure
					// count.
					LoginControl.IncompletePurchaseFailedCount++;
					LoginControl.LoginStepFinal(based.API_RESULT.IapExcept, callback);
					break;
				}
			}, ignoreIncompleteFailed);
		}

		/// <summary>
		/// ログイン(自分のエフェクト情報を貰ってきます)
		/// </summary>
		/// <param name="callback">Callback.</param>
		private static void LoginStep6(LoginCallback callback) {
			// Effect rewards go into the same list as purchase rewards, so the caller receives
			// both together.
			UserControl.UpdateMyEffects((result, list) => {
				switch (result) {
				case UserControl.UPDATE_MY_EFFECT_RESULT.Ok:
					LoginControl.AddProvideList(list);
					LoginControl.LoginStep8(callback);
					break;
				default:
					LoginControl.LoginStepFinal(based.API_RESULT.Except, callback);
					break;
				}
			});
		}

		/// <summary>
		/// ログイン(ステップ8・・リーグランクを取得します)
		/// </summary>
		/// <param name="callback">Callback.</param>
		private static void LoginStep8(LoginCallback callback) {
			// Loads the league rank that LoginStepFinal later reads through
			// LeagueControl.LeagueClass to set the user level.
			LeagueControl.GetRank((result) => {
				switch (result) {
				case based.API_RESULT.Ok:
					LoginControl.LoginStep9(callback);
					break;
				default:
					LoginControl.LoginStepFinal(based.API_RESULT.Except, callback);
					break;
				}
			});
		}

		/// <summary>
		/// ログイン(ステップ9・・ストアイベントを取得します。)
		/// </summary>
		/// <param name="callback">Callback.</param>
		private static void LoginStep9(LoginCallback callback) {
			StoreControl.GetPurchaseEvent((result) => {
				switch (result) {
				case based.API_RESULT.Ok:
					LoginControl.CardBookRegistCheck (callback);
					break;
				case based.API_RESULT.Except:
					LoginControl.LoginStepFinal(based.API_RESULT.Except, callback);
					break;
				}
			});
		}
		/// <summary>
		/// カードブックの登録確認
		/// </summary>
		/// <param name="callback">Callback.</param>
		private static void CardBookRegistCheck(LoginCallback callback)
		{
			// Invalid is treated the same as Ok, so an Invalid result from registering the
			// inventory's cards into the card book does not block the login.
			CardBookControl.RegistWithCardItemMap (InventoryControl.CardMap,(result) => {

				switch (result) {
				case based.API_RESULT.Ok:
				case based.API_RESULT.Invalid:
					LoginControl.LoginStep12(callback);
					break;
				default:
					LoginControl.LoginStepFinal(based.API_RESULT.Except, callback);
					break;
				}
			},true);
		}

		/// <summary>
		/// ログイン(購入回数を取得する)
		/// </summary>
		/// <param name="callback">Callback.</param>
		private static void LoginStep12(LoginCallback callback) {
			StoreControl.GetBuyCount((result) => {
				switch (result) {
				case based.API_RESULT.Ok:
					LoginStepFinal(based.API_RESULT.Ok, callback);
					break;
				case based.API_RESULT.Except:
					LoginStepFinal(based.API_RESULT.Except, callback);
					break;
				}
			});
		}

		/// <summary>
		/// ログインステップ最終
		/// </summary>
		/// <param name="result">Result.</param>
		/// <param name="callback">Callback.</param>
		/// List<Data> list		消耗品の中でサーバーから報酬付与が来たものを返す
		private static void LoginStepFinal(based.API_RESULT result, LoginCallback callback) 
		{
			//　取りこぼした報酬一覧を返す
			List<ProvideControl.Data> list = LoginProvideList;
			// The list is taken and reset before the callback runs, so rewards are handed out once
			// and the next login starts empty. This also happens on failure, so rewards gathered
			// before a failing step still reach the caller.
			LoginProvideList = null;
			// Ad and TapjoyControl setup only happens after the whole chain has succeeded.
			if (result == based.API_RESULT.Ok)
			{
				// WEB広告の準備をしておきます
				AdFullyControl.Instance.initialize();

				// Tapjoy へユーザー情報を送信
				TapjoyControl.SetUserId(client.Client.userObjectID.ToString());
				TapjoyControl.SetUserLevel((int)LeagueControl.LeagueClass);
				TapjoyControl.RequestPlacementContent("OfferWallPlacement");
				// BGM 設定を Tapjoy へ送信
				TapjoyControl.setBgmControl();

				// TimeSpan.Days counts whole days, so this block runs only once at least 24 hours
				// have passed since LastSendTime. For example, a send at 10:00 followed by a login
				// at 09:59 the next day gives 0 days and is skipped. The new time is saved before
				// anything is sent.
				if((DateTime.Now - LoginControl.LastSendTime).Days > 0)
				{
					LastSendTime= DateTime.Now;
					/// 需要商材数を報告
					TapjoyContentsControl.SendDiamond("06_propertyDiamond", UserControl.Diamond);
					TapjoyContentsControl.SendDiamond("06_1_propertyPaidDiamond", UserControl.PaidDiamond);
					TapjoyContentsControl.SendDiamond("06_2_propertyFreeDiamond", UserControl.FreeDiamond);
					TapjoyContentsControl.SendRhythmPoint("03_propertyRhythmPoint", UserControl.RhythmPoint);
					TapjoyContentsControl.SendRhythmPoint("03_1_propertyPaidRhythmPoint", UserControl.PaidRhythmPoint);
					TapjoyContentsControl.SendRhythmPoint("03_2_propertyFreeRhythmPoint", UserControl.FreeRhythmPoint);
					TapjoyContentsControl.SendHeadphone("09_propertyHeadphone", UserControl.Headphone);
					TapjoyContentsControl.SendHeadphone("09_1_propertyPaidHeadphone", UserControl.PaidHeadphone);
					TapjoyContentsControl.SendHeadphone("09_2_propertyFreeHeadphone", UserControl.FreeHeadphone);
					// Reports the number of free inventory slots. For example, a maximum of 100
					// with 37 cards sends 63.
					TapjoyContentsControl.SendExpasionInventory(UserControl.CardInvenMaxCount - InventoryControl.CardMap.Count);
					TapjoyContentsControl.SendHaveCard("haveCard", InventoryControl.CardMap.Count);
					// レアリティ
					TapjoyContentsControl.SendHaveCard_R();
					// 音像BPM別
					TapjoyContentsControl.SendHaveCard_S();
					// カードブック
					TapjoyContentsControl.SendCardBook(CardBookControl.MyInfo);
				}

			}

			if (callback != null) {
				callback(result, list);
			}

		}

		/// <summary>
		///  バグ的に取りこぼしが発生した分の報酬を追加する
		/// </summary>
		/// <param name="provideList">Provide list.</param>
		private static void AddProvideList(List<ProvideControl.Data> provideList) {
			// A null list is ignored. The shared list is created on the first non-null input, so
			// LoginProvideList stays null when no step returns rewards.
			if (provideList != null) {
				if (LoginControl.LoginProvideList == null) {
					LoginControl.LoginProvideList = new List<ProvideControl.Data>();
				}
				LoginControl.LoginProvideList.AddRange(provideList);
			}
		}

		/// <summary>
		/// 認証変更
		/// </summary>
		/// <param name="auth">Auth.</param>
		/// <param name="id">Identifier.</param>
		/// <param name="accessToken">Access token.</param>
		/// <param name="callback">Callback.</param>
		public static void ChangeAuth(client.model.type.AuthProvider auth, string id, string accessToken, Action<based.API_RESULT, List<client.model.account.RecentProvide>> callback) {
			// Needs both a stored account code and a nonzero AuthObjectId, which means a
			// successful login since the last reset. Without them the callback gets Except with a
			// null list and no request is sent.
			if (LoginControl.IsAccountExists == false) {
				Debug.LogWarning("BAD_LOGIC:ACCOUNT_NOT_FOUND");
				if (callback != null) {
					callback(based.API_RESULT.Except, null);
				}
				return;
			} else if (LoginControl.IsLoginAvailable == false) 					//AUTH取得していない場合
				{				
				Debug.LogWarning("BAD_LOGIC:AUTH_OBJECT_ID_IS_NULL");
				if (callback != null) {
					callback(based.API_RESULT.Except, null);
				}
				return;
			} 


			// 現在の認証情報で通信をかける...
			// 同時にアクセストークン、設定予定の内容
			client.command.Account.changeAuthentication(
				(handle, list) => {
					// The new provider, ID and token are stored only after the server accepts the
					// change. The request itself authenticates with the current AuthObjectId and
					// the stored token.
					if (handle.isSucceed == true) {
						LoginControl.Auth = auth;
						LoginControl.AccountCode = id;
						LoginControl.LoginAccessToken = accessToken;

						TapjoyControl.SetUserCohortVariable((int)TapjoyControl.CohortVariableName.RegularMember, "Regular");


						if (callback != null) {
							callback(based.API_RESULT.Ok, list);
						}
					} else {
						switch (handle.code) {

						// 内容がおかしい
						case -3002:
							if (callback != null) {
								callback(based.API_RESULT.Failed, null);
							}
							break;

						// WEB認証で設定されているメールアドレスが重複している
						case -3006:
							if (callback != null) {
								callback(based.API_RESULT.Duplicated, null);
							}
							break;

						// ゲストメンバーだった
						case -3008:
							if (callback != null) {
								callback(based.API_RESULT.Invalid, null);
							}
							break;
						default:
							if (callback != null) {
								callback(based.API_RESULT.Except, null);
							}
							break;
						}
					}
				},
				LoginControl.AuthObjectId,     // いまの認証ID
				LoginControl.LoginAccessToken, 			// いまの認証ID向けの認証情報
				auth, id, accessToken, VersionControl.TargetDevice
			);
		}

		/// <summary>
		/// ログイン有効期限更新
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void UpdateAccessToken(Action<based.API_RESULT> callback) 
		{
			// Runs the server login again with the stored credentials, but with different trailing
			// flags from Login. On success it only updates AuthObjectId and CreateNow; it neither
			// reopens UserControl nor runs the data-loading chain again.
			if (LoginControl.IsAccountExists == true && LoginControl.IsLogined == true) 
			{
				client.command.Account.login(
					(handle, player, authObjectId) => 
					{
						if (handle.isSucceed) 
						{
							// Replaces the auth object ID with the one the server returns, the
							// same way Login does.
							LoginControl.AuthObjectId = (long)authObjectId;
							LoginControl.CreateNow=false;
							if (callback != null) {
								callback(based.API_RESULT.Ok);
							}
						} 
						else 
						{
							UserControl.Close();        // 自分の情報の破棄（情報処理のコードから見て、残ってても特に不利益はないですが、クリアしておきましょう）
							if (callback != null) {
								callback(based.API_RESULT.Except);
							}
						}
					},
					LoginControl.Auth, LoginControl.AccountCode,LoginControl.LoginAccessToken , VersionControl.TargetDevice, LoginControl.CreateNow, true, false
				);
			} else {
				if (callback != null) {
					callback(based.API_RESULT.Except);
				}
			}
		}


		/// <summary>
		///  更新日付更新
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void RefreshAccessToken(Action<based.API_RESULT> callback) 
		{
			// Needs a stored account and an open UserControl, the same as UpdateAccessToken.
			// Without them the callback gets Except and no request is sent.
			if (LoginControl.IsAccountExists == true && LoginControl.IsLogined == true) 
			{
				client.command.Account.refreshAccessToken(
					(handle) => 
					{
						if (handle.isSucceed == true) 
						{
							if (callback != null) {
								callback(based.API_RESULT.Ok);
							}
						} 
						else 
						{
							UserControl.Close();        // 自分の情報の破棄（情報処理のコードから見て、残ってても特に不利益はないですが、クリアしておきましょう）
							if (callback != null) {
								callback(based.API_RESULT.Except);
							}
						}
					}
				);
			} else {
				if (callback != null) {
					callback(based.API_RESULT.Except);
				}
			}
		}



		/// <summary>
		/// メールアドレス変更
		/// </summary>
		/// <param name="email">New email.</param>
		/// <param name="password">Password.</param>
		/// <param name="callback">Callback.</param>
		public static void ChangeEmail(string email, string password, Action<based.API_RESULT> callback) {
			// Same checks as ChangeAuth. It then calls changeAuthentication with the current
			// provider and passes the given password both as the current credential and as the
			// credential for the new email.
			if (LoginControl.IsAccountExists == false) {
				Debug.LogWarning("BAD_LOGIC:AUTH_NOT_FOUND");
				if (callback != null) {
					callback(based.API_RESULT.Except);
				}
				return;
			} else if (LoginControl.IsLoginAvailable == false) 						//AUTH情報取れていない場合
				{				
				Debug.LogWarning("BAD_LOGIC:AUTH_OBJECT_ID_IS_NULL");
				if (callback != null) {
					callback(based.API_RESULT.Except);
				}
				return;
			} 


			// 現在の認証情報で通信をかける...
			// 同時にアクセストークン、設定予定の内容
			client.command.Account.changeAuthentication(
				(handle, list) => {
					if (handle.isSucceed == true) {
						
						// Only AccountCode changes locally. LoginAccessToken keeps its old value.
						LoginControl.AccountCode = email;

						TapjoyControl.TrackEvent("02_information", "accountInfomation", null, null, "changeEmail", 1);


						if (callback != null) {
							callback(based.API_RESULT.Ok);
						}
					} else {
						// The same server codes map differently here than in ChangeAuth: -3002 to
						// InvalidPassword, -3006 to Duplicated and -3008 to InvalidEmail.
						switch (handle.code) {

						// 内容がおかしい
						case -3002:
							if (callback != null) {
								callback(based.API_RESULT.InvalidPassword);
							}
							break;

						// WEB認証で設定されているメールアドレスが重複している
						case -3006:
							if (callback != null) {
								callback(based.API_RESULT.Duplicated);
							}
							break;

						// ゲストメンバーだった
						case -3008:
							if (callback != null) {
								callback(based.API_RESULT.InvalidEmail);
							}
							break;
						default:
							if (callback != null) {
								callback(based.API_RESULT.Except);
							}
							break;
						}
					}
				},
				LoginControl.AuthObjectId,     // いまの認証ID
				password, 		// いまの認証ID向けの認証情報

				LoginControl.Auth, email, password, VersionControl.TargetDevice
			);
		}

		/// <summary>
		/// パスワード変更
		/// </summary>
		/// <param name="password">Current password.</param>
		/// <param name="passwordNew">New password.</param>
		/// <param name="callback">Callback.</param>
		public static void ChangePassword(string password, string passwordNew, Action<based.API_RESULT> callback) {
			if (LoginControl.IsAccountExists == false) {
				Debug.LogWarning("BAD_LOGIC:AUTH_NOT_FOUND");
				if (callback != null) {
					callback(based.API_RESULT.Except);
				}
				return;
			} else if (LoginControl.IsLoginAvailable == false) 						//オブジェクトID未取得の場合
				{				
				Debug.LogWarning("BAD_LOGIC:AUTH_OBJECT_ID_IS_NULL");
				if (callback != null) {
					callback(based.API_RESULT.Except);
				}
				return;
			} 


			// 現在の認証情報で通信をかける...
			// 同時にアクセストークン、設定予定の内容
			client.command.Account.changeAuthentication(
				(handle, list) => {
					if (handle.isSucceed == true) {
						
						// Later auto logins send the new password because it replaces
						// LoginAccessToken.
						LoginControl.LoginAccessToken = passwordNew;		//アクセストークンの変更
						if (callback != null) {
							callback(based.API_RESULT.Ok);
						}
					} else {
						// Only -3002 gets its own result, InvalidPassword. Every other failure
						// code maps to Except.
						switch (handle.code) {

						// 内容がおかしい
						case -3002:
							if (callback != null) {
								callback(based.API_RESULT.InvalidPassword);
							}
							break;


						default:
							if (callback != null) {
								callback(based.API_RESULT.Except);
							}
							break;
						}
					}
				},
				LoginControl.AuthObjectId,     // いまの認証ID
				password, 		// いまの認証ID向けの認証情報

				LoginControl.Auth, LoginControl.AccountCode,  passwordNew, VersionControl.TargetDevice
			);
		}

		/// <summary>
		/// These are public static fields that any code can change. None of the methods here check
		/// nickname or password input against them.
		/// </summary>
		public static int NicknameMinLength		= 2;
		public static int NicknameMaxLength		= 12;
		public static int PasswordMinLength		= 6;
		public static int PasswordMaxLength		= 20;
	}
}
