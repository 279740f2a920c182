/*
 * Keeps the signed-in player's account data behind static members. Open stores the Player in Me,
 * opens three storages tagged "Account" and several sub-controls, refreshes the headphone refill,
 * and then sends change notices. Close reverses this when an account is open. Getters return
 * fallback values while no player is open. Setters write to Me only when a player is open, and
 * then send a BroadcastTunnel topic with a null payload. Headphones, rhythm points and diamonds
 * are each split into free and paid parts, and spending takes the free part first through
 * CalcDecrease. Server calls go through Account and report an API_RESULT mapped from the handle's
 * code.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Ext.Async;
using Ext.Event;

using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;

using com.quaretra.project.client;
using com.quaretra.project.client.storage;
using com.quaretra.project.client.command;

using com.quaretra.project.client.model;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.model.account;

namespace com.quaretra.project.app.control.contents
{
	/// <summary>
	/// Static-only facade: every account value lives in Me, so nothing here is usable until Open
	/// has run.
	/// </summary>
	public class UserControl
	{
		private const string CLASSNAME = "UserControl";

		/// <summary>
		/// 300 * 1000 = 300000 ms; UpdateHeadphone grants one free headphone for each full term
		/// that has passed since LastHeadphoneChargeMs.
		/// </summary>
		public static long HeadphoneChargeTermMs = 300 * 1000; // 5분
		public static int InitMaxCardInvenCount = 200;
		public static int MaxCardInvenExpandCount = 300;
		/// <summary>
		/// Time-based refill stops once Headphone (free plus paid) reaches this. UseHeadphone also
		/// restarts the charge clock when spending from exactly this total.
		/// </summary>
		public static int MaxRechagableHeadphone = 5;
		/// <summary>
		/// Charged by ChangeNickname only when NicknameChanger is zero.
		/// </summary>
		public static int NicknameChangeDiamondCost = 50;
		public static int MaxHeadphone = 9999;

		#region IsOpened
		//-------------------------------------------------------------------------------------------------------------
		// IsOpened 프로퍼티
		//-------------------------------------------------------------------------------------------------------------
		public static bool IsOpened { get { return (null != Me); } }
		#endregion

		#region Open
		//-------------------------------------------------------------------------------------------------------------
		// Open
		//-------------------------------------------------------------------------------------------------------------
		public static void Open(Player player)
		{
			// Close runs first so that a second Open drops the previous account's storages and
			// sub-controls before the new player is stored.
			Close();

			// Me must be set before UpdateHeadphone and the notices below, because every getter
			// and setter checks IsOpened, which reads Me.
			Me = player;
			// All three storages use the tag "Account", the same tag Close passes to
			// DisposeMap.DisposeAllByTag. They are keyed by music ID, card object ID and message
			// object ID.
			Storage<short, Record>.Open(null, (Record v) => { return v.musicID; }, "Account"); // MusicID 기록에 대한 DB
			Storage<long, Card>.Open(null, (Card v) => { return v.objectID; }, "Account"); // CardObjectID 카드에 대한 DB
			Storage<long, Message>.Open(null, (Message v) => { return v.objectID; }, "Account"); // 수신 메시지에 대한 DB

			// 서브 컨트롤 캐시 폴더 오픈
			ProvideControl.Open();
			MusicRankingControl.Open();
			TutorialControl.Open();
			AttendanceSystemControl.Open();

			// Runs before the notices so that the headphone and remainingtime topics go out after
			// any refill. It returns early in the ingame, loading, entry and title scenes.
			UpdateHeadphone();

			// Each topic is sent with a null payload; only the topic name tells listeners which
			// account value to re-read.
			BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.profile", (object[])null);
			BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.nickname", (object[])null);
			BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.league", (object[])null);
			BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.emblem", (object[])null);
			BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.diamond", (object[])null);
			BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.rhythmpoint", (object[])null);
			BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.headphone", (object[])null);
			BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.remainingtime", (object[])null);
		}
		#endregion

		#region Close
		//-------------------------------------------------------------------------------------------------------------
		// Close
		//-------------------------------------------------------------------------------------------------------------
		public static void Close()
		{
			// Does nothing when no player is open, so Open can call it without checking first.
			if (IsOpened)
            {
				// From this point IsOpened reports false, so property setters called during the
				// teardown below are ignored.
				Me = null;

				// 서브 컨트롤 캐시 폴더 닫기
				TutorialControl.Close();
				MusicRankingControl.Close();
				InventoryControl.Close();
				ProvideControl.Close();
				AttendanceSystemControl.Close();
				// Disposes everything opened with the "Account" tag, including the three storages
				// from Open.
				DisposeMap.DisposeAllByTag("Account");

				// The getter returns 0 while closed anyway; this resets the cached value before
				// the next Open.
				HeadphoneRemainingTimeMs_ = -1L;
				// Stays null until UpdateMyEffects creates a new set.
				AvaliableBeginnerProducts = null;
			}
		}
		#endregion

		#region Me
		//-------------------------------------------------------------------------------------------------------------
		// 계정 데이터 정보
		//-------------------------------------------------------------------------------------------------------------
		public static Player Me { get; private set; }
		#endregion
		
		#region Player_Infos
		/// <summary>
		/// Returns -1 while closed. Prefs.ConvertKey uses this value as the key prefix.
		/// </summary>
		public static long ObjectID
        {
			get
            {
				return IsOpened ? Me.objectID : -1;
            }
        }

		/// <summary>
		/// lastLogin is in milliseconds and is converted with MsToDateTime.
		/// Ext.SystemExtension.DateNone is returned while closed.
		/// </summary>
		public static DateTime LastLoginTime
        {
			get { return IsOpened ? Me.lastLogin.MsToDateTime() : Ext.SystemExtension.DateNone; }
        }
		#endregion

		#region Nickname
		//-------------------------------------------------------------------------------------------------------------
		// 계정 데이터 정보 - 닉네임 관련
		//-------------------------------------------------------------------------------------------------------------
		public static string Nickname
		{
			// Returns an empty string while closed; writes while closed are dropped without a
			// notice.
			get { return IsOpened ? Me.nickname : string.Empty; }
            set
            {
				if (IsOpened)
				{
					Me.nickname = value;
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.nickname", (object[])null);
				}
            }
		}

		/// <summary>
		/// Count of free nickname changes. ChangeNickname uses one of these before it charges
		/// diamonds.
		/// </summary>
		public static int NicknameChanger
		{
			get { return IsOpened ? Me.nicknameChanger : 0; }
			set
			{
				if (IsOpened)
				{
					Me.nicknameChanger = value;
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.nickname.changer", (object[])null);
				}
			}
		}

		/// <summary>
		/// Only asks the server whether the name is usable; nothing local changes. Code -5000 maps
		/// to Duplicated, -5001 to BadNickname and any other failure to Except. NotLogin is
		/// reported at once, without a server call, while closed.
		/// </summary>
		public static void ValidNickname(string nickname, Action<API_RESULT> callback)
		{
			if (IsOpened)
			{
				Account.isValidNickname((handle) => {
					if (handle.isSucceed)
					{
						if (null != callback) callback(API_RESULT.Ok);
					}
					else
					{
						switch (handle.code)
						{
							case -5000: if (null != callback) callback(API_RESULT.Duplicated); break;
							case -5001: if (null != callback) callback(API_RESULT.BadNickname); break;
							default: if (null != callback) callback(API_RESULT.Except); break;
						}
					}
				}, nickname);
			}
			else
			{
				if (null != callback) callback(API_RESULT.NotLogin);
			}
		}

		/// <summary>
		/// On success, stores the name locally, pays for the change, sends analytics, then calls
		/// back Ok. Failure codes map the same way as in ValidNickname.
		/// </summary>
		public static void ChangeNickname(string nickname, Action<API_RESULT> callback)
		{
			if (IsOpened)
			{
                Account.changeNickname((handle) => {
                    if (handle.isSucceed)
                    {
						Nickname = nickname;

						// Example: NicknameChanger 2 becomes 1 and no diamonds are spent. At 0,
						// NicknameChangeDiamondCost (50) is taken instead.
						if (0 < NicknameChanger) NicknameChanger--;
						else
						{
							var diamond = UserControl.NicknameChangeDiamondCost;
							{
								// DecreaseDiamond takes free diamonds first, then paid ones.
								DecreaseDiamond(diamond);
								// Sends the diamond amount as both the quantity and the value of
								// the purchase event.
								TapjoyControl.TrackEvent("01_economy", "05_useDiamond", "normal", null, "quantity", 1 * diamond, "buyNicknameChanger", 1 * diamond, null, 0L); // Tap: 닉네임 변경티켓구매
							}
						}

						TapjoyControl.TrackEvent("02_information", "changeNickname", null, null, "quantity", 1, null, 0L, null, 0L); // Tap: 닉네임 변경

						if (null != callback) callback(API_RESULT.Ok);
                    }
                    else
                    {
						switch (handle.code)
                        {
							case -5000: if (null != callback) callback(API_RESULT.Duplicated); break;
							case -5001: if (null != callback) callback(API_RESULT.BadNickname); break;
							default: if (null != callback) callback(API_RESULT.Except); break;
						}
                    }
				}, nickname);
			}
			else
			{
				if (null != callback) callback(API_RESULT.NotLogin);
			}
		}
		#endregion

		/// <summary>
		/// Set to an empty set by UpdateMyEffects and to null by Close.
		/// </summary>
		public static HashSet<short> AvaliableBeginnerProducts { get; private set; }
		public enum UPDATE_MY_EFFECT_RESULT
        {
			Ok,
			Except,
        }
        /// <summary>
        /// Replaces AvaliableBeginnerProducts with an empty set, then queues OnUpdateMyEffects on
        /// CoroutineTaskManager. The CancellableSignal is built from a predicate that is true while
        /// StoreControl is not open.
        /// </summary>
        public static void UpdateMyEffects(Action<UPDATE_MY_EFFECT_RESULT, List<ProvideControl.Data>> callback)
		{
			AvaliableBeginnerProducts = new HashSet<short>();
			CoroutineTaskManager.AddTask(OnUpdateMyEffects(new CancellableSignal(() => {
				return !StoreControl.IsOpened;
			}, null, 1), callback));
		}

		/// <summary>
		/// Yields one step, then reports Ok with a null list, so callers must accept a null list.
		/// </summary>
		static IEnumerator OnUpdateMyEffects(CancellableSignal signal, Action<UPDATE_MY_EFFECT_RESULT, List<ProvideControl.Data>> callback)
		{
			List<ProvideControl.Data> provideList = null;
			UPDATE_MY_EFFECT_RESULT ret = UPDATE_MY_EFFECT_RESULT.Ok;

			// 나의 효과 업데이트 함
			yield return null;

			if (null != callback) callback(UPDATE_MY_EFFECT_RESULT.Ok, provideList);
		}

		#region UserChannel_Infos
		//-------------------------------------------------------------------------------------------------------------
		// 계정 데이터 정보 - 채널 관련
		//-------------------------------------------------------------------------------------------------------------
		public static Channel? Channel
		{
			// Returns null while closed, which lets callers tell "no account" apart from any real
			// channel.
			get { return IsOpened ? Me.channel : (Channel?)null; }
		}
		#endregion

		#region UserLanguage_Infos
		//-------------------------------------------------------------------------------------------------------------
		// 계정 데이터 정보 - 언어 관련
		//-------------------------------------------------------------------------------------------------------------
		public static Language? Language
		{
			// Returns null while closed.
			get { return IsOpened ? Me.language : (Language?)null; }
			// A null value falls back to VersionControl.BuildLanguage. LocaleControl.LanguageCode
			// is updated even with no account open; Me and the notice are updated only when one
			// is.
			set
			{
				Language language = VersionControl.BuildLanguage;
				if (value.HasValue)
                {
					language = value.Value;
                }

				LocaleControl.LanguageCode = (short)language;
				if (IsOpened)
				{
					Me.language = language;
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.language", (object[])null);
				}
			}
		}

		/// <summary>
		/// Sends the short code to the server. On success it casts the code to Language and runs
		/// the setter above, which updates the locale and sends the language notice. Every failure
		/// code is reported as Except.
		/// </summary>
		public static void ChangeLanguage(short language, Action<API_RESULT> callback)
		{
			if (IsOpened)
			{
				Account.changeLanguage((handle) => {
					if (handle.isSucceed)
					{
						Language = (Language?)language;
						if (null != callback) callback(API_RESULT.Ok);
					}
					else
					{
						var todo = handle.code;
						if (null != callback) callback(API_RESULT.Except);

						return;
					}
				}, language);
			}
			else
			{
				if (null != callback) callback(API_RESULT.NotLogin);
			}
		}
		#endregion

		#region UserProfile_Infos
		//-------------------------------------------------------------------------------------------------------------
		// 계정 데이터 정보 - 프로파일 관련
		//-------------------------------------------------------------------------------------------------------------
		public static short ProfileArtistCode
		{
			// Returns -1 while closed or when the player has no profile image set.
			get
			{
				if (IsOpened)
                {
					return Me.profileImage.HasValue ? Me.profileImage.Value : (short)-1;
                }

				return -1;
			}
			set
			{
				if (IsOpened)
				{
					Me.profileImage = value;
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.profile", (object[])null);
				}
			}
		}

		/// <summary>
		/// artist must not be null, since artist.Code is read to build the request. On success the
		/// code is stored locally and two analytics events are sent before the callback.
		/// </summary>
		public static void ChangeProfileImage(ArtistControl.Data artist, Action<API_RESULT> callback)
		{
			if (IsOpened)
			{
				Account.changeProfileImage((handle) => {
					if (handle.isSucceed)
					{
						ProfileArtistCode = artist.Code;

						TapjoyControl.TrackEvent("02_information", "accountInfomation", null, null, "changeProfileImage", 1, null, 0L, null, 0L); // Tap: 프로필이미지 변경
						TapjoyControl.TrackEvent("02_information", "profileImgae", artist.AnalyticsData, null, "quantity", 1, null, 0L, null, 0L); // Tap: 내가 쓰고 있는 이미지

						if (null != callback) callback(API_RESULT.Ok);
					}
					else
					{
						var todo = handle.code;
						if (null != callback) callback(API_RESULT.Except);

						return;
					}
				}, artist.Code);
			}
			else
			{
				if (null != callback) callback(API_RESULT.NotLogin);
			}
		}
		#endregion

		#region Tutorial
		//-------------------------------------------------------------------------------------------------------------
		// 튜토리얼 진행
		//-------------------------------------------------------------------------------------------------------------
		public static TutorialStep TutorialStepValue
        {
            // Returns TutorialStep.NONE while closed.
            get { return IsOpened ? Me.tutorialStep : TutorialStep.NONE; }
            set
            {
				if (IsOpened)
				{
					Me.tutorialStep = value;
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.tutorialstep", (object[])null);
				}
			}
		}
		#endregion

		#region Headphone
		//-------------------------------------------------------------------------------------------------------------
		// 인게임 입장 체력 - 충전, 수정, 사용
		//-------------------------------------------------------------------------------------------------------------
		private static long HeadphoneRemainingTimeMs_;


		/// <summary>
		/// Timestamp, in the same milliseconds as TimeControl.CurrentTimeMs, that anchors the
		/// refill cycle. Unlike the other setters, it sends no notice.
		/// </summary>
		public static long LastHeadphoneChargeMs
        {
            get { return IsOpened ? Me.lastHeadphoneCharge : 0; }
            set { if (IsOpened) Me.lastHeadphoneCharge = value; }
        }

		/// <summary>
		/// Paid and free headphones share one notice topic, so listeners cannot tell which part
		/// changed.
		/// </summary>
		public static int PaidHeadphone
		{
			get { return IsOpened ? Me.headphone : 0; }
			set
			{
				if (IsOpened)
				{
					Me.headphone = value;
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.headphone", (object[])null);
				}
			}
		}

		public static int FreeHeadphone
		{
			get { return IsOpened ? Me.freeHeadphone : 0; }
			set
			{
				if (IsOpened)
				{
					Me.freeHeadphone = value;
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.headphone", (object[])null);
				}
			}
		}

		/// <summary>
		/// Read-only sum of paid and free headphones; UpdateHeadphone compares it with
		/// MaxRechagableHeadphone.
		/// </summary>
		public static int Headphone
		{
			get { return IsOpened ? (Me.headphone + Me.freeHeadphone) : 0; }
		}

		/// <summary>
		/// Works on copies through CalcDecrease, then writes both parts back, even when the balance
		/// falls short. It returns true only if the whole amount was covered. Example: free 2, paid
		/// 3, amount 4 leaves free 0, paid 1 and returns true. Amount 7 leaves both at 0 and
		/// returns false.
		/// </summary>
		public static bool DecreaseHeadphone(int amount)
        {
			var freeHeadphone = FreeHeadphone;
			var paidHeadphone = PaidHeadphone;
			var touchAmount = amount;
			var free = freeHeadphone;
			var paid = paidHeadphone;
			CalcDecrease(ref touchAmount, ref free, ref paid);

			FreeHeadphone = free;
			PaidHeadphone = paid;

			return (0 == touchAmount);
		}
		#endregion

		#region RhythmPoint
		//-------------------------------------------------------------------------------------------------------------
		// 리듬 포인트 - 수정, 사용
		//-------------------------------------------------------------------------------------------------------------
		public static int PaidRhythmPoint
		{
			// Same paid and free split as headphones, with a shared rhythmpoint topic.
			get { return IsOpened ? Me.rhythmPoint : 0; }
			set
			{
				if (IsOpened)
				{
					Me.rhythmPoint = value;
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.rhythmpoint", (object[])null);
				}
			}
		}

		public static int FreeRhythmPoint
		{
			get { return IsOpened ? Me.freeRhythmPoint : 0; }
			set
			{
				if (IsOpened)
				{
					Me.freeRhythmPoint = value;
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.rhythmpoint", (object[])null);
				}
			}
		}

		public static int RhythmPoint
		{
			get { return IsOpened ? (Me.rhythmPoint + Me.freeRhythmPoint) : 0; }
		}

		/// <summary>
		/// Same steps as DecreaseHeadphone: free points are spent first, both parts are written
		/// back, and the result is false when the balance is too small.
		/// </summary>
		public static bool DecreaseRhythmPoint(int amount)
        {
			var freeRhythmPoint = FreeRhythmPoint;
			var paidRhythmPoint = PaidRhythmPoint;
			var touchAmount = amount;
			var free = freeRhythmPoint;
			var paid = paidRhythmPoint;
			CalcDecrease(ref touchAmount, ref free, ref paid);

			FreeRhythmPoint = free;
			PaidRhythmPoint = paid;

			return (0 == touchAmount);
		}
		#endregion

		#region Diamond
		//-------------------------------------------------------------------------------------------------------------
		// 다이아몬드: 데이터 매니저, 계정 정보에 한함 
		//-------------------------------------------------------------------------------------------------------------
		public static int PaidDiamond
		{
			// Paid and free diamonds share the diamond topic.
			get { return IsOpened ? Me.diamond : 0; }
			set
			{
				if (IsOpened)
				{
					Me.diamond = value;
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.diamond", (object[])null);
				}
			}
		}

		public static int FreeDiamond
		{
			get { return IsOpened ? Me.freeDiamond : 0; }
			set
			{
				if (IsOpened)
				{
					Me.freeDiamond = value;
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.diamond", (object[])null);
				}
			}
		}

		public static int Diamond
		{
			get { return IsOpened ? (Me.diamond + Me.freeDiamond) : 0; }
		}

		/// <summary>
		/// Same steps as DecreaseHeadphone. ChangeNickname calls this when no nickname ticket is
		/// left.
		/// </summary>
		public static bool DecreaseDiamond(int amount)
        {
			var freeDiamond = FreeDiamond;
			var paidDiamond = PaidDiamond;
			var touchAmount = amount;
			var free = freeDiamond;
			var paid = paidDiamond;
			CalcDecrease(ref touchAmount, ref free, ref paid);

			FreeDiamond = free;
			PaidDiamond = paid;

			return (0 == touchAmount);
		}
		#endregion

		#region CalcDecrease
		//-------------------------------------------------------------------------------------------------------------
		// 무료 재화를 먼저 차감하고, 남은 양은 유료 재화에서 차감
		//-------------------------------------------------------------------------------------------------------------
		private static void CalcDecrease(ref int amount, ref int free, ref int paid)
		{
			// Free units go first. If they cover the amount, the method returns with amount 0 and
			// paid untouched. Example: free 3, amount 5 leaves amount 2 and free 0.
			if (0 < free)
			{
				if (free >= amount)
				{
					free -= amount;
					amount = 0;
					return;
				}

				amount -= free;
				free = 0;
			}

			// Paid units cover whatever remains. If they fall short, paid becomes 0 and amount
			// keeps the shortfall. When both parts start at 0, amount comes back unchanged.
			if (0 < paid)
			{
				if (paid >= amount)
				{
					paid -= amount;
					amount = 0;
					return;
				}

				amount -= paid;
				paid = 0;
			}
		}
		#endregion

		#region ARC Inventory
		//-------------------------------------------------------------------------------------------------------------
		// 인벤토리: ARC 보유의 최대한도와 보유중인 개수에 대한 정보 관리
		//-------------------------------------------------------------------------------------------------------------
		public static int CardInvenExpandCount
        {
			// Returns 0 while closed. The setter sends the cardinven.expand topic.
			get { return IsOpened ? Me.cardInvenExpandCount : 0; }
            set
            {
				if (IsOpened)
				{
					Me.cardInvenExpandCount = value;
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.cardinven.expand", (object[])null);
				}
			}
        }

		/// <summary>
		/// Sends an inventory topic rather than an account topic, so inventory listeners hear about
		/// capacity changes.
		/// </summary>
		public static int CardInvenMaxCount
		{
			get { return IsOpened ? Me.maxCardInvenCount : 0; }
			set
			{
				if (IsOpened)
				{
					Me.maxCardInvenCount = value;
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.inventory.card.count", (object[])null);
				}
			}
		}
		#endregion

		#region HeadphoneRemainingTimeMs
		//-------------------------------------------------------------------------------------------------------------
		// HeadphoneRemainingTimeMs
		//-------------------------------------------------------------------------------------------------------------
		public static long HeadphoneRemainingTimeMs
		{
			// Cached milliseconds until the next refill, computed by UpdateHeadphone. It can be
			// negative once the refill is overdue. Returns 0 while closed.
			get { return IsOpened ? HeadphoneRemainingTimeMs_ : 0L; }
			set
			{
				if (IsOpened)
				{
					HeadphoneRemainingTimeMs_ = value;
					BroadcastTunnel<string, object[]>.Notify("com.quaretra.account.user.remainingtime", (object[])null);
				}
			}
		}
		/// <summary>
		/// Converts the same cached duration with MsToDateTime. Returns DateNone while closed.
		/// </summary>
		public static DateTime HeadphoneRemainingTime
		{
			get { return IsOpened ? HeadphoneRemainingTimeMs_.MsToDateTime() : Ext.SystemExtension.DateNone; }
		}

		/// <summary>
		/// Refills free headphones from elapsed time. Nothing changes in the listed scenes or while
		/// Headphone is at or above MaxRechagableHeadphone, so the remaining time is not refreshed
		/// in those cases.
		/// </summary>
		public static void UpdateHeadphone()
		{
			if (IsOpened)
			{
				if (SceneControl.SCENE_TYPE.Ingame == SceneControl.SceneId ||
                    SceneControl.SCENE_TYPE.IngameLoading == SceneControl.SceneId ||
                    SceneControl.SCENE_TYPE.Entry == SceneControl.SceneId ||
                    SceneControl.SCENE_TYPE.Title == SceneControl.SceneId) return;

				if (Headphone < UserControl.MaxRechagableHeadphone)
				{
					var ms = TimeControl.CurrentTimeMs;
					var nextChargeTic = LastHeadphoneChargeMs + HeadphoneChargeTermMs;

					// Set before the due check. Example: last charge 1,000,000 and now 1,200,000
					// gives next 1,300,000 and a remaining time of 100,000.
					HeadphoneRemainingTimeMs = nextChargeTic - ms;

					if (nextChargeTic <= ms) // 즉시 업데이트 조건
					{
						// eachMs always equals HeadphoneChargeTermMs (300000); chargeCount counts
						// whole terms elapsed since the last charge, up to the room left below
						// MaxRechagableHeadphone. Example: 720000 ms elapsed gives 2 tickets, with
						// 120000 ms carried over.
						var eachMs = nextChargeTic - LastHeadphoneChargeMs;
						// Total time since the anchor, which can span several terms when the app
						// was away for a long time.
						var totalMs = ms - LastHeadphoneChargeMs; // 마지막 이벤트 틱 이후
						var chargeCount = (int)Math.Min(totalMs / eachMs, MaxRechagableHeadphone - Headphone);

						// chargeCount is limited so that the refill never pushes the total past
						// MaxRechagableHeadphone.
						var totalCount = Headphone + chargeCount;
						// Refills go only to the free part, which DecreaseHeadphone also spends
						// first.
						FreeHeadphone += chargeCount;
						// Below the cap, the anchor keeps the partial term. With 120000 ms carried
						// over, the anchor becomes now minus 120000, so the next ticket comes
						// 180000 ms later.
						if (totalCount < MaxRechagableHeadphone)
							LastHeadphoneChargeMs = ms - (totalMs % eachMs);
						else
							LastHeadphoneChargeMs = ms; // 최대치에 다다른경우는, 마지막 충전시간을 현재로 갱신
					}
				}
			}
		}

		/// <summary>
		/// Throws when no headphone is left. isSingle does not affect the result.
		/// </summary>
		public static void UseHeadphone(bool isSingle)
        {
			if (0 >= Headphone)
			{
				throw new System.Exception(string.Format("BAD LOGIC: UserControl.UseMyTicket = {0}", Headphone));
			}

			// UpdateHeadphone does not move the anchor while at the cap, so spending from a full
			// stack restarts the clock here. The next ticket then comes one full term after this
			// use.
			if (MaxRechagableHeadphone == Headphone)
			{
				LastHeadphoneChargeMs = TimeControl.CurrentTimeMs;
			}

			// Takes a free headphone if there is one, otherwise a paid one.
			DecreaseHeadphone(1);
		}
		#endregion


		#region GetUserInfo
		//-------------------------------------------------------------------------------------------------------------
		// GetUserData
		//-------------------------------------------------------------------------------------------------------------
		public static void GetUserInfo(string name, Action<API_RESULT, User> callback)
		{
			// Needs no open account. The callback gets the user object even on failure, where code
			// -5002 maps to UserNotFound and any other code to Except.
			Account.getUserDataWithNickname((handle, user) => {
				if (handle.isSucceed)
				{
					if (null != callback) callback(API_RESULT.Ok, user);
				}
				else
				{
					switch (handle.code)
					{
						case -5002: if (null != callback) callback(API_RESULT.UserNotFound, user); break; // 아직 안만든 유저
						default: if (null != callback) callback(API_RESULT.Except, user); break; // 알수 없는 에러
					}
				}
			}, name);
		}
		#endregion
		#region LeaveAccount
		//-------------------------------------------------------------------------------------------------------------
		// LeaveAccount
		//-------------------------------------------------------------------------------------------------------------
		public static void Leave(bool isRegular, string password, Action<API_RESULT> callback)
        {
            // Sends LoginControl.Auth, AccountCode and the password. On success it closes the
            // account and clears the stored login before calling back. Code -3002 maps to
            // AuthFailed. isRegular does not affect the request.
            Account.leave((handle) => {
                if (handle.isSucceed)
                {
                    Close();
                    LoginControl.ClearAccount();
					TapjoyControl.TrackEvent("02_information", "accountInfomation", null, null, "deleteAccount", 1, null, 0L, null, 0L); // Tap: 계정 회원 탈퇴

					if (null != callback) callback(API_RESULT.Ok);
                }
                else
                {
                    switch (handle.code)
                    {
                        case -3002: if (null != callback) callback(API_RESULT.AuthFailed); break;
                        default: if (null != callback) callback(API_RESULT.Except); break;
                    }
                }
            }, LoginControl.Auth, LoginControl.AccountCode, password);
        }
		#endregion
		#region UserPref
        /// <summary>
        /// Stores per-account settings in PlayerPrefs by prefixing each key with ObjectID and '_'.
        /// Example: ObjectID 42 and key "volume" give "42_volume". While closed, setters do nothing
        /// and getters return the default.
        /// </summary>
        public static class Prefs
        {
			/// <summary>
			/// One builder is reused by every ConvertKey call and reset to length 0 each time.
			/// </summary>
			private static StringBuilder sb = null;
            private static string ConvertKey(string key)
            {
				if (null == sb) { sb = new StringBuilder(256); }

				sb.Length = 0;
				return sb.Append(ObjectID).Append('_').Append(key).ToString();
            }

            public static void SetString(string key, string value, bool forceSave = false)
            {
                if (IsOpened)
                {
					PlayerPrefs.SetString(ConvertKey(key), value);
					// forceSave writes to disk at once through PlayerPrefs.Save; otherwise saving
					// is left to Unity.
					if (forceSave) { PlayerPrefs.Save(); }
				}
            }            
            public static string GetString(string key, string defaultValue = null)
            {
				// Returns defaultValue while closed, without reading PlayerPrefs.
				return IsOpened ? PlayerPrefs.GetString(ConvertKey(key), defaultValue) : defaultValue;
            }

			public static void SetInt(string key, int value, bool forceSave = false)
            {
				if (IsOpened)
				{
					PlayerPrefs.SetInt(ConvertKey(key), value);
					if (forceSave) { PlayerPrefs.Save(); }
				}
			}
			public static int GetInt(string key, int defaultValue = 0)
			{
				return IsOpened ? PlayerPrefs.GetInt(ConvertKey(key), defaultValue) : defaultValue;
			}

			public static void SetFloat(string key, float value, bool forceSave = false)
			{
				if (IsOpened)
				{
					PlayerPrefs.SetFloat(ConvertKey(key), value);
					if (forceSave) { PlayerPrefs.Save(); }
				}
			}
			public static float GetFloat(string key, float defaultValue = 0f)
			{
				return IsOpened ? PlayerPrefs.GetFloat(ConvertKey(key), defaultValue) : defaultValue;
			}

			public static bool HasKey(string key)
            {
				// Reports false while closed, even if a key with this prefix exists.
				return IsOpened ? PlayerPrefs.HasKey(ConvertKey(key)) : false;
            }

			public static void DeleteKey(string key)
            {
				if (IsOpened)
                {
					// Only deletes the key when it exists under the current account's prefix.
					var row = ConvertKey(key);
					if (PlayerPrefs.HasKey(row)) { PlayerPrefs.DeleteKey(row); }
                }
            }
        }
        #endregion
    }
}
