/*
 * Keeps the app's shared UI state and builds its popups and view data. Open subscribes handlers to
 * broadcast channels for account changes and screen locks, binds the top bar's buttons, sets popup
 * sounds and registers the background video sources. Close undoes each of these steps. The refresh
 * handlers ignore their arguments and instead read current values from the user, league and
 * inventory controls, then push them into TopView. Scene callbacks switch the background video,
 * top bar and speech balloon per scene, and five lock sources combine into one bit set. Most
 * remaining methods fill a params object with localized strings and open a popup prefab by its
 * path.
 */
using System;
using System.Collections.Generic;
using Ext.Event;
using UnityEngine;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.scene;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.view.sub;
using com.quaretra.project.client.model.type;

namespace com.quaretra.project.app.control
{
	/// <summary>
	/// Static holder. All state lives in static fields, so one instance of this setup is shared
	/// across every scene until Close runs.
	/// </summary>
	public static class ViewControl
	{
		const string CLASSNAME = "ViewControl";
		/// <summary>
		/// One bit for each screen-lock source, matched to broadcast ids 7771 to 7775 in
		/// OnScreenLocked. If the popup and loading locks are both on, the flags are 1 | 4 = 5, and
		/// IsScreenLocked is true while any bit is set.
		/// </summary>
		const uint FLAG_SCREEN_LOCK_POPU = 1 << 0;
		const uint FLAG_SCREEN_LOCK_FADE = 1 << 1;
		const uint FLAG_SCREEN_LOCK_LOAD = 1 << 2;
		const uint FLAG_SCREEN_LOCK_WAIT = 1 << 3;
		const uint FLAG_SCREEN_LOCK_SCEN = 1 << 4;

		/// <summary>
		/// The int value of each member is the key under which Open registers a background video
		/// URI. Empty (0) gets no URI.
		/// </summary>
		public enum MOVIE_TYPE
		{
			Empty = 0,
			Main,
			Easy,
			Normal,
			Hard,
		}
        /// <summary>
        /// Etc is -1, so Lobby starts at 0. HideSceneLayout saves the current value and resets it
        /// to Etc. ShowSceneLayout restores the saved value.
        /// </summary>
        public enum Fukidashi_Call_State 
        {
            Etc=-1,
            Lobby,
            Store_Recommend,
            Card_Inventory_Set_Base_Card,
            Card_Inventory_Set_Material_Card,
            Card_Inventory_Power_Up,
        }
        /// <summary>
        /// Stored in PlayerPrefs under "tip_Term". The setter saves at once, and the getter returns
        /// 5 while no value has been stored.
        /// </summary>
        public static float LoadingTipTerm
        {
            set {
                PlayerPrefs.SetFloat("tip_Term", value);
                PlayerPrefs.Save();
            }
            get { return PlayerPrefs.GetFloat("tip_Term", 5); }
        }

        /// <summary>
        /// The one speech balloon, created in Open. activeFukidashi, inActiveFukidashi and
        /// UpdateScene dereference it, so they need Open to have run first.
        /// </summary>
        static Fukidashi fukidashi;
        public static bool IsOpened { get; private set; }
        public static bool IsEscapeTitle { get; set; }
        public static bool IsEscapeResult { get; set; } 

        private static bool isFukidashiCheck = false;
        public static bool IsFukidashiCheck
        {
            set { isFukidashiCheck = value; }
            get { return true; }
        }

        public static Fukidashi_Call_State FukidashiCallState
        {
            get; set;
        }

        public static Fukidashi_Call_State OldFukidashiCallState
        {
            get; set;
        }

        /// <summary>
        /// Calls Close first, which does nothing unless already open. This removes earlier
        /// subscriptions, so a second Open does not register every handler twice.
        /// </summary>
        public static void Open()
		{
			Close();
			IsOpened = true;
            // Creates the balloon with a callback that does nothing, then hides it right away. It
            // stays hidden until activeFukidashi shows it.
            fukidashi = OpenFukidashi("テスト", () => { });
            inActiveFukidashi();
            // Both the current and the saved balloon states start at Etc, so a later
            // ShowSceneLayout restores nothing meaningful.
            FukidashiCallState = Fukidashi_Call_State.Etc;
            OldFukidashiCallState = Fukidashi_Call_State.Etc;
            // The top bar buttons are bound only if a TopView instance exists when Open runs. The
            // broadcast and popup setup below runs either way.
            if (TopView.Instance != null) {
				// インフォメーションボタンタップ
                TopView.Instance.BindEvent (TopView.EVENT.Info, (int evt, System.Object go) => {
					SoundFx.Play(AssetControl.SOUND_SELECT);
					// Outside the Result scene, the info button opens the player's own ranking
					// info. In Result it moves the result scene on toward the Lobby instead.
					if(SceneControl.SceneId != SceneControl.SCENE_TYPE.Result)
					{
						// インフォメーション
						InfoAssist.Open(LeagueControl.MyRanking, InfoPopup.TYPE.Player, null);
					}
					else
					{
						// The 'as' cast gives null if the current scene is not a ResultScene. In
						// that case the tap only plays the select sound.
						ResultScene result = SceneControl.SceneInstance as ResultScene;
						if (result != null) {
							LoadingIndicator.Active ();
							result.SetStateLeagueWeeklyRank (SceneControl.SCENE_TYPE.Lobby);
						}
					}
				});

				// ヘッドフォン
				TopView.Instance.BindEvent (TopView.EVENT.Headphone, (evt, argv) => {
					SoundFx.Play(AssetControl.SOUND_SELECT);
					// Each store shortcut sends an analytics event with quantity 1 before it opens
					// the matching store tab.
					TapjoyControl.TrackEvent("04_flow", "shopHeadphone", "topIcon", null, "quantity", 1, null, 0, null, 0);
					StoreAssist.Open(StorePopup.TYPE.Headphone, null);
				});

				// リズムポイント
				TopView.Instance.BindEvent (TopView.EVENT.RhythmPoint, (evt, argv) => {
					SoundFx.Play(AssetControl.SOUND_SELECT);
					TapjoyControl.TrackEvent("04_flow", "shopRhythmPoint", "topIcon", null, "quantity", 1, null, 0, null, 0);
					StoreAssist.Open(StorePopup.TYPE.RhythmPoint, null);
				});

				// ダイヤ
				TopView.Instance.BindEvent (TopView.EVENT.Diamond, (evt, argv) => {
					SoundFx.Play(AssetControl.SOUND_SELECT);	
					TapjoyControl.TrackEvent("04_flow", "shopDiamond", "topIcon", null, "quantity", 1, null, 0, null, 0);
					StoreAssist.Open(StorePopup.TYPE.Diamond, null);
				});
			}

			// String-keyed channels for account fields. Each handler here is removed in Close with
			// the same key and delegate, so the pairs must stay in step.
			BroadcastTunnel<string, object[]>.Add("com.quaretra.account.user.profile", OnRefreshProfile);
			BroadcastTunnel<string, object[]>.Add("com.quaretra.account.user.nickname", OnRefreshNickname);
			BroadcastTunnel<string, object[]>.Add("com.quaretra.account.user.league", OnRefreshLeague);
			BroadcastTunnel<string, object[]>.Add("com.quaretra.account.user.emblem", OnRefreshEmblem);
			BroadcastTunnel<string, object[]>.Add("com.quaretra.account.user.diamond", OnRefreshDiamond);
			BroadcastTunnel<string, object[]>.Add("com.quaretra.account.user.rhythmpoint", OnRefreshRhythmPoint);
			BroadcastTunnel<string, object[]>.Add("com.quaretra.account.user.headphone", OnRefreshHeadphone);        // ヘッドホン
			BroadcastTunnel<string, object[]>.Add("com.quaretra.account.user.remainingtime", OnRefreshRemainingTime);

			// Int-keyed channels carry an on/off bool. Each wrapper forwards to OnScreenLocked
			// with its own id, and that id decides which lock bit changes.
			BroadcastTunnel<int, bool>.Add(7771, ScreenLock_Popup);
			BroadcastTunnel<int, bool>.Add(7772, ScreenLock_Fade);
			BroadcastTunnel<int, bool>.Add(7773, ScreenLock_LoadingIndicator);
			BroadcastTunnel<int, bool>.Add(7774, ScreenLock_Wait);
			BroadcastTunnel<int, bool>.Add(7775, ScreenLock_SceneControl);

			// While any popup is visible, the scene underneath is hidden. See OnShowPopupEvent.
			Popup.OnPopupShowEvents += OnShowPopupEvent;
			// These sounds are assigned to static fields on Popup, so every popup opened
			// afterwards uses them.
			Popup.CloseSound = AssetControl.SOUND_CLOSE;
			Popup.CancelSound = AssetControl.SOUND_CANCEL;
			Popup.DecideSound = AssetControl.SOUND_DECIDE;
			Popup.SelectSound = AssetControl.SOUND_SELECT;

			StorePopup.BGM_SHOP = AssetControl.BGM_SHOP;

			Ext.Unity3D._2DSystem.Resize(0, 0);

			// A failed VideoTexture open is only logged. Open goes on to register video URIs and
			// run InnerOpen anyway.
			if (!Vdt.VideoTexture.Open(2)) {
				Debug.LogError("VideoTexture.Open Error");
			}

			// Each difficulty and the main menu get their own video file, keyed by the MOVIE_TYPE
			// int that UpdateScene later passes to BackgroundVideo.Open.
			BackgroundVideo.AddUri((int)MOVIE_TYPE.Main, MakeFileUrl.Rebuild(AssetPathControl.VIDEO_MAIN));
			BackgroundVideo.AddUri((int)MOVIE_TYPE.Easy, MakeFileUrl.Rebuild(AssetPathControl.VIDEO_EASY));
			BackgroundVideo.AddUri((int)MOVIE_TYPE.Normal, MakeFileUrl.Rebuild(AssetPathControl.VIDEO_NORMAL));
			BackgroundVideo.AddUri((int)MOVIE_TYPE.Hard, MakeFileUrl.Rebuild(AssetPathControl.VIDEO_HARD));
			// The built-in video is registered as the default URI, separately from the keyed
			// entries.
			BackgroundVideo.SetDefaultUri(MakeFileUrl.Rebuild(AssetPathControl.VIDEO_BUILTIN));

			// InnerOpen runs last, after all subscriptions are in place.
			InnerOpen();
		}

		public static void Close()
		{
			// Guarded by IsOpened, so extra calls do nothing. The flag is cleared first, before
			// anything is unsubscribed.
			if (IsOpened)
			{
				IsOpened = false;

				// Removes exactly the handlers Open added, using the same keys and delegates.
				BroadcastTunnel<string, object[]>.Remove("com.quaretra.account.user.profile", OnRefreshProfile);
				BroadcastTunnel<string, object[]>.Remove("com.quaretra.account.user.nickname", OnRefreshNickname);
				BroadcastTunnel<string, object[]>.Remove("com.quaretra.account.user.league", OnRefreshLeague);
				BroadcastTunnel<string, object[]>.Remove("com.quaretra.account.user.emblem", OnRefreshEmblem);
				BroadcastTunnel<string, object[]>.Remove("com.quaretra.account.user.diamond", OnRefreshDiamond);
				BroadcastTunnel<string, object[]>.Remove("com.quaretra.account.user.rhythmpoint", OnRefreshRhythmPoint);
				BroadcastTunnel<string, object[]>.Remove("com.quaretra.account.user.headphone", OnRefreshHeadphone);
				BroadcastTunnel<string, object[]>.Remove("com.quaretra.account.user.remainingtime", OnRefreshRemainingTime);

				BroadcastTunnel<int, bool>.Remove(7771, ScreenLock_Popup);
				BroadcastTunnel<int, bool>.Remove(7772, ScreenLock_Fade);
				BroadcastTunnel<int, bool>.Remove(7773, ScreenLock_LoadingIndicator);
				BroadcastTunnel<int, bool>.Remove(7774, ScreenLock_Wait);
				BroadcastTunnel<int, bool>.Remove(7775, ScreenLock_SceneControl);

				// Popup show events stop hiding and showing the scene once closed.
				Popup.OnPopupShowEvents -= OnShowPopupEvent;

				// Closes the video texture and clears the URIs, so the next Open starts from an
				// empty URI table.
				Vdt.VideoTexture.Close();
				BackgroundVideo.ClearUris();
			}
		}

		/// <summary>
		/// The args passed by the broadcast are ignored. The current profile artist code is read
		/// from UserControl and turned into an image path, which is null for negative or unknown
		/// codes.
		/// </summary>
		private static void OnRefreshProfile(System.Object[] args)
		{
			com.quaretra.project.app.view.sub.TopView.RefreshProfile(ToProfilePath(UserControl.ProfileArtistCode));
		}

		private static void OnRefreshNickname(System.Object[] args)
		{
			com.quaretra.project.app.view.sub.TopView.RefreshNickname(UserControl.Nickname);
		}

		private static void OnRefreshLeague(System.Object[] args)
		{
			// Sends the league class as an int along with its display name.
			com.quaretra.project.app.view.sub.TopView.RefreshLeague((int)LeagueControl.LeagueClass, LeagueControl.ClassName);
		}

		/// <summary>
		/// The emblem comes from the card in the player's own weekly ranking. If the ranking, its
		/// card, or that card's group in the inventory is missing, no refresh happens and the old
		/// emblem stays.
		/// </summary>
		private static void OnRefreshEmblem(System.Object[] args)
		{
			LeagueControl.WeeklyRanking ranking = LeagueControl.MyRanking;
			InventoryControl.CardItem card = ranking == null ? null : ranking.CardItem;
			if (card != null)
			{
				InventoryControl.GroupItem group = InventoryControl.FindToGroupItem (card.Card.GroupCode);
				if (group != null) {
					TopView.RefreshEmblem (ToEmblemPath (group.Group.Code));
				}
			}
		}

		/// <summary>
		/// Sends the current diamond count with a fixed upper value of 9999999.
		/// </summary>
		private static void OnRefreshDiamond(System.Object[] args)
		{
			com.quaretra.project.app.view.sub.TopView.RefreshDiamond(UserControl.Diamond, 9999999);
		}

		private static void OnRefreshRhythmPoint(System.Object[] args)
		{
			com.quaretra.project.app.view.sub.TopView.RefreshRhythmPoint(UserControl.RhythmPoint, 9999999);
		}

        // ヘッドフォン
		private static void OnRefreshHeadphone(System.Object[] args)
		{
            // The third argument is true while the player has fewer headphones than the
            // rechargeable maximum. For example, 3 with a maximum of 5 gives true, and 5 with a
            // maximum of 5 gives false.
            TopView.RefreshHeadphone(UserControl.Headphone, 9999999, (UserControl.Headphone < UserControl.MaxRechagableHeadphone) );
		}

		private static void OnRefreshRemainingTime(System.Object[] args)
		{
			// Sends the current headphone remaining time to the top bar.
			TopView.RefreshRemainingTime(UserControl.HeadphoneRemainingTime);
		}

		/// <summary>
		/// An extension method on short. Negative codes, such as -1, return null without a lookup,
		/// as do codes ArtistControl cannot find.
		/// </summary>
		public static Ext.Unity3D.Cdn.WWWFile.DownloadPath ToProfilePath(this short code)
		{
			if (0 <= code) {
				ArtistControl.Data data = ArtistControl.Find (code);
				if (data != null) {
					return data.ProfileImagePath;
				}
			}
			return null;
		}

		/// <summary>
		/// Same rule as ToProfilePath, applied to group emblems. Negative or unknown group codes
		/// return null.
		/// </summary>
		public static Ext.Unity3D.Cdn.WWWFile.DownloadPath ToEmblemPath(short code)
		{
			if (0 <= code) {
				GroupControl.Data data = GroupControl.Find (code);
				if (data != null) {
					return data.EmblemImagePath;
				}
			}
			return null;
		}

		//
		// CardViewData
		//
		public static CardLargeView.Params GetLargeCardViewData(InventoryControl.CardItem cardItem, ArtistControl.Data artistData = null)
		{
			// A params object is always returned. When both arguments are null, every field keeps
			// its default value.
			CardLargeView.Params param = new CardLargeView.Params ();
			if (cardItem != null) {
				param.photoPath = cardItem.Card.LargeImagePath;
				param.tierPath = cardItem.Card.ThemeType.GetGradeImagePath (cardItem.Grade,ThemeTypeControl.TYPE.Large);
				param.tier = (int)cardItem.Grade;
				param.isRCard = cardItem.IsRCard;
				param.useReflection = cardItem.IsReflection;
				// R cards use their own level cap. All other cards use the common maximum card
				// level.
				param.maxLevel = (cardItem.IsRCard) ? InventoryControl.MaxRCardLevel : InventoryControl.MaxCardLevel;
				param.level = cardItem.Level;

                // Expects the card's group to be in the inventory. A null group here would throw
                // on the next line.
                InventoryControl.GroupItem group = InventoryControl.FindToGroupItem(cardItem.Card.GroupCode);
                param.emblemPath = group.Group.EmblemImagePath;
				param.themePath = cardItem.Card.Theme.SmallNameImagePath;
				param.artistPath = cardItem.Card.Artist.ArtistNameImagePath;
				param.backgroundPath = cardItem.Card.ThemeType.BackgroundImagePath;
				param.backgroundAnimPathList = cardItem.Card.ThemeType.BackgroundAnimImagePath; 
				param.backgroundAnimTime = cardItem.Card.ThemeType.AnimationTime;
				param.emblemPosition = cardItem.Card.ThemeType.Position;
			} else if (artistData != null) {
				param.photoPath = artistData.LargeEmptyImagePath;
				param.tier = 5;
			}
			return param;
		}

		public static CardSmallView.Params GetSmallCardViewData(InventoryControl.CardItem cardItem, ArtistControl.Data artistData = null, bool isStencil = false)
		{
			// Works like GetLargeCardViewData, but uses small images and adds the equip, material,
			// new and stencil flags.
			CardSmallView.Params param = new CardSmallView.Params();
			if (cardItem != null) {
				param.photoPath = cardItem.Card.SmallImagePath;
				param.tierPath = cardItem.Card.ThemeType.GetGradeImagePath (cardItem.Grade,ThemeTypeControl.TYPE.Small);
				param.tier = (int)cardItem.Grade;
				param.isRCard = cardItem.IsRCard;
				param.useReflection = cardItem.IsReflection;
				param.maxLevel = (cardItem.IsRCard) ? InventoryControl.MaxRCardLevel : InventoryControl.MaxCardLevel;
				param.level = cardItem.Level;
				param.isEquip = cardItem.IsEquip;
				param.isMaterial = cardItem.IsMaterial;
				param.isNew = cardItem.IsNew;
				// isStencil is copied from the argument in both the card and the empty-slot cases.
				param.isStencil = isStencil;
			} else if (artistData != null) {
				// The empty slot clears the badge flags explicitly and uses tier 5, as in the
				// large view.
				param.photoPath = artistData.SmallEmptyImagePath;
				param.tier = 5;
				param.isEquip = false;
				param.isMaterial = false;
				param.isNew = false;
				param.isStencil = isStencil;
			}
			return param;
		}

		public static CardStatInfoView.Params GetCardStatInfoViewData(InventoryControl.CardItem cardItem)
		{
			// Unlike the other builders, this returns null when there is no card.
			if (cardItem != null) {
				CardStatInfoView.Params param = new CardStatInfoView.Params();
				param.isRCard = cardItem.IsRCard;
				param.score = cardItem.Score;
				param.energy = cardItem.Energy;
				param.maxCardScore = InventoryControl.MaxCardScore;
				param.maxCardEnergy = InventoryControl.MaxCardEnergy;
                // The score is mapped to an R-card tier, and the value within that tier is divided
                // by the tier range to give a fill ratio. For example, 30 with a range of 100
                // gives 0.3.
                int tier = InventoryControl.ScoreRCard((int)cardItem.Score);
                float amount = InventoryControl.ModRCardTierValue (tier);
				param.scoreAmount = amount / InventoryControl.MaxRCardTierRange;
				param.scoreColor = InventoryControl.ScoreRCardTier(cardItem.Score);
				return param;
			}
			return null;
		}

		public static CardThemeInfoView.Params GetCardThemeInfoViewData(InventoryControl.CardItem cardItem)
		{
			CardThemeInfoView.Params param = new CardThemeInfoView.Params();
			if (cardItem != null) {
				// Expects the card's group to exist in GroupControl. The MemberCount read would
				// throw on null.
				GroupControl.Data group = GroupControl.Find (cardItem.Card.GroupCode);
				param.isEmpty = false;
				param.memberCount = group.MemberCount;
				param.themeValues = InventoryControl.ThemeAbilityValues;
				param.themeLevel = cardItem.ThemeLevel;
				param.isRCard = cardItem.IsRCard;
			}
			else {
				// With no card, the view is marked empty and shows the localized empty-slot text.
				param.isEmpty = true;
				param.empty = LocaleControl.GetString (50303002);
			}
			return param;
		}

		public static AlbumItemView.Params GetAlbumItemViewData(MusicControl.Data musicData, AlbumItemView.Params shared = null)
		{
			// Passing shared reuses the caller's params object. When musicData is null, its fields
			// keep their earlier values rather than being reset.
			AlbumItemView.Params param = shared != null ? shared : new AlbumItemView.Params();
			if (musicData != null) {
				param.albumPath = musicData.AlbumImagePath;
				param.bgColor = musicData.AlbumColorBg;
				param.fontColor = musicData.AlbumColorFont;
				param.musicName = musicData.MusicName;
				param.groupName = musicData.DisplayGroupName;
				// Star count, difficulty and cleared state all use the currently selected
				// difficulty, not anything stored on musicData.
				param.starCount = GameControl.GetMusicStarCount (musicData.Code, GameControl.SelectedDifficult);
				param.difficult = (int)GameControl.SelectedDifficult;
				param.isCleared = GameControl.IsCleared(musicData, GameControl.SelectedDifficult);
			}
			return param;
		}

		public static RankingItem.Params GetRankingItemViewData(contents.model.Ranking ranking, RankingItem.TYPE type = RankingItem.TYPE.None, RankingItem.Params shared = null, bool isCardEffectStencil = false)
		{
			// type is set even when ranking is null. As with the album builder, a shared object
			// keeps its other fields in that case.
			RankingItem.Params param = shared != null ? shared : new RankingItem.Params();
			param.type = type;
			if (ranking != null) {
				param.rank = ranking.Rank;
				param.emblemPath = ToEmblemPath(ranking.EmblemGroupCode);
				param.profilePath = ToProfilePath (ranking.ProfileArtistCode);
				// The player's own row shows the local nickname rather than the name carried in
				// the ranking data.
				param.nickname = ranking.IsMe ? UserControl.Nickname : ranking.Name;
				param.score = ranking.Score;
				// Card params are built without artist data, so a ranking with no card gives a
				// params object with default values.
				param.cardParams = GetSmallCardViewData(ranking.CardItem,null,isCardEffectStencil);
			}
			return param;
		}

		//
		// Popup
		//
		public static Popup OpenExitPopup()
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(120301001);
			param.title = LocaleControl.GetString(120302001);
			param.message = LocaleControl.GetString(120303001);
			param.btnOkText = LocaleControl.GetString(120304001);
			param.btnCancelText = LocaleControl.GetString(120304002);
			// Because of this setting, the device back button counts as OK, which quits the app
			// through the callback below.
			param.backBtnIsOk = true;	// デフォルトのキャンセル選択から、OK選択に変更
			return Popup.Open ("System/Popup_Notice_2Btn", param, (pop, btn) => {
				// Only OK quits. Cancel just closes the popup.
				if (btn.isOk) {
					SystemControl.Quit ();
				}
			});
		}

		/// <summary>
		/// The three shortage popups share the icon, title and button keys and differ only in the
		/// message key. The callback runs on any button.
		/// </summary>
		public static Popup OpenDiamondShortagePopup(System.Action callback = null)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(60401001);
			param.title = LocaleControl.GetString(60402001);
			param.message = LocaleControl.GetString(60403001);
			param.btnOkText = LocaleControl.GetString(60404001);
			return Popup.Open ("System/Popup_Notice_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback();
				}
			});
		}

		public static Popup OpenRhythmPointShortagePopup(System.Action callback = null)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(60401001);
			param.title = LocaleControl.GetString(60402001);
			param.message = LocaleControl.GetString(60403002);
			param.btnOkText = LocaleControl.GetString(60404001);
			return Popup.Open ("System/Popup_Notice_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback();
				}
			});
		}

        // ヘッドフォン
		public static Popup OpenHeadphoneShortagePopup(System.Action callback = null)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(60401001);
			param.title = LocaleControl.GetString(60402001);
			param.message = LocaleControl.GetString(60403003);
			param.btnOkText = LocaleControl.GetString(60404001);
			return Popup.Open ("System/Popup_Notice_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback();
				}
			});
		}

		public static Popup OpenStoreBuyPopup(StoreBuyPopup.TYPE type, Ext.Unity3D.Cdn.WWWFile.DownloadPath imagePath, bool isBasic, 
			System.Action<StoreBuyPopup.Params> extraParams, 
			Popup.OnResultCallback callback)
		{
			StoreBuyPopup.Params param = new StoreBuyPopup.Params();
			param.icon = LocaleControl.GetString(62701001);
			param.title = LocaleControl.GetString(62702001);
			param.message = LocaleControl.GetString(62703001);
			param.btnOkText = LocaleControl.GetString(61404001);
			param.btnGiftText = LocaleControl.GetString(61404002);
			// Basic items get a 148-high message area and all others 178.
			param.messageHeight = isBasic ? 148 : 178;
			param.itemPath = imagePath;
			param.type = type;
			// extraParams runs after the defaults are set, so the caller can override any field
			// before the popup opens.
			if (null != extraParams) {
				extraParams (param);
			}
			return Popup.Open ("Custom/Popup_Store_Buy", param, callback);
		}

		public static Popup OpenStoreDetailPopup(string text, System.Action callback)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(63201001);
			param.title = LocaleControl.GetString(63202001);
			param.message = text;
			param.btnOkText = LocaleControl.GetString(63204001);
			return Popup.Open ("Custom/Popup_Store_Detail", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		/// <summary>
		/// Opens the balloon prefab with the given message. The callback ignores which button
		/// closed it.
		/// </summary>
		public static Fukidashi OpenFukidashi(string text, System.Action callback)
        {
            Fukidashi.Params param = new Fukidashi.Params();

            param.message = text;

            return Fukidashi.Open("System/Fukidashi", param, (pop, btn) => {
                if (null != callback)
                {
                    callback();
                }
            });
        }

        /// <summary>
        /// Opens the wait popup with empty params. The callback runs on close.
        /// </summary>
        public static Popup OpenWaitPopup(System.Action callback)
		{
			Popup.Params param = new Popup.Params();
			return Popup.Open ("Custom/Popup_Wait", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		//
		// InnerOpen and callback.
		//
		public static void InnerOpen()
		{
			// Also run at the end of Open. These are global engine settings, so calling it again
			// just sets them again.
			Application.targetFrameRate = 60;  // FPSを60にセットしておく

			// The NGUI layout is set up against a 1136 x 640 reference size, and multi-touch is
			// turned off so only one touch is handled at a time.
			NGUIPosition.Setup(1136f, 640f);
			Input.multiTouchEnabled = false;
			UICamera.EnableProcessTouch = true;
			UICamera.EnableProcessOthers = true;

			// 楽曲レンキングのエンブレム表示用パスを指定
			EmblemInfo.PATH_INSTALL_FOLDER = AssetControl.PATH_FOLDER_IMAGE_EMBLEM;
			// The emblem folder and CSV paths are static settings on EmblemInfo, used later by the
			// music ranking emblems.
			EmblemInfo.PATH_INSTALL_CSV = AssetControl.PATH_FILE_EMBLEM_LOADING;
		}

		//
		// Screen locked callback.
		//
		private static void ScreenLock_Popup(bool on)
		{
			// Each ScreenLock_ wrapper exists only to pass its own channel id into OnScreenLocked,
			// because the broadcast delivers just the bool.
			OnScreenLocked (7771, on);
		}

		private static void ScreenLock_Fade(bool on)
		{
			OnScreenLocked (7772, on);
		}

		private static void ScreenLock_LoadingIndicator(bool on)
		{
			OnScreenLocked (7773, on);
		}

		private static void ScreenLock_Wait(bool on)
		{
			OnScreenLocked (7774, on);
		}

		private static void ScreenLock_SceneControl(bool on)
		{
			OnScreenLocked (7775, on);
		}

		private static void OnShowPopupEvent(bool show)
		{
			// Showing a popup hides the scene, and hiding the popup shows it again.
			if (show) {
				SceneControl.HideScene ();
			}
			else {
				SceneControl.ShowScene ();
			}
		}

		//
		// Scene callback.
		//
		public static void UpdateScene(SceneControl.SCENE_TYPE sceneType)
		{
            // Hides the balloon, top bar and video first, then shows only what the new scene uses.
            // Scene types not listed below, such as Entry, are left with everything hidden.
            inActiveFukidashi();
			TopView.Hide ();
			BackgroundVideo.Hide ();

			// The movie type is chosen before the switch. For Lobby it is Main, and for
			// SelectMusic it follows the selected difficulty.
			MOVIE_TYPE movieType = GetMovieType(sceneType);
			switch (sceneType) {
			case SceneControl.SCENE_TYPE.Lobby:
			case SceneControl.SCENE_TYPE.Inventory:
			case SceneControl.SCENE_TYPE.CardBook:
			case SceneControl.SCENE_TYPE.SelectMusic:
			case SceneControl.SCENE_TYPE.Result:
				// These menu scenes get both the looping background video and the top bar.
				BackgroundVideo.Open ((int)movieType, true);
				BackgroundVideo.Show ();
				TopView.Show ();
				break;
			case SceneControl.SCENE_TYPE.Title:
			case SceneControl.SCENE_TYPE.Help:
			case SceneControl.SCENE_TYPE.IngameLoading:
				// Title, Help and IngameLoading get the video but no top bar.
				BackgroundVideo.Open ((int)movieType, true);
				BackgroundVideo.Show ();
				break;
			case SceneControl.SCENE_TYPE.Ingame:
				// In game, the background video is closed, not just hidden.
				BackgroundVideo.Close ();
				break;
			}
		}

		public static MOVIE_TYPE GetMovieType(SceneControl.SCENE_TYPE scene)
		{
			// Only Entry and SelectMusic pick a video by difficulty. For example, HARD gives Hard,
			// and a difficulty other than EASY, NORMAL or HARD falls back to Easy. Every other
			// scene gets Main.
			switch (scene) {
			case SceneControl.SCENE_TYPE.Entry:
			case SceneControl.SCENE_TYPE.SelectMusic:
				SelectMusicScene selectScene = SceneControl.SceneInstance as SelectMusicScene;
                if (GameControl.SelectedDifficult == Difficult.EASY) {
					return MOVIE_TYPE.Easy;
				} else if (GameControl.SelectedDifficult == Difficult.NORMAL) {
					return MOVIE_TYPE.Normal;
				} else if (GameControl.SelectedDifficult == Difficult.HARD) {
					return MOVIE_TYPE.Hard;
				}
				return MOVIE_TYPE.Easy;
			default:
				return MOVIE_TYPE.Main;
			}
		}

		public static void ShowSceneLayout()
		{
			// Clears the scene lock bit through this class's own channel 7775. If Open has not
			// registered ScreenLock_SceneControl, the bit is not cleared.
			BroadcastTunnel<int, bool>.Notify (7775, false);
            // Restores the balloon state saved by HideSceneLayout, so the two calls must be paired
            // in order.
            FukidashiCallState = OldFukidashiCallState;
            if (SceneControl.SceneInstance != null)
            {
				Scene scene = SceneControl.SceneInstance;
				if (scene != null) {
					SceneView view = scene.SceneViewComponent;
					// Unity's bool conversion treats a destroyed view as false, so canvases are
					// shown only on a live view.
					if (view) {
						view.ShowCanvases ();
					}
				}
				Dictionary<string, string> atts = SceneControl.SceneInstance.Capabilities;
				// The top bar comes back only for scenes whose Capabilities contain the "topView"
				// key.
				if (atts != null && atts.ContainsKey("topView")) {
					TopView.Show ();
				}
			}
		}

		public static void HideSceneLayout()
		{
			// Sets the scene lock bit, so IsScreenLocked stays true until ShowSceneLayout clears
			// it.
			BroadcastTunnel<int, bool>.Notify (7775, true);
            // Saves the state before resetting it. Two Hide calls in a row would overwrite the
            // saved value with Etc.
            OldFukidashiCallState = FukidashiCallState;
            FukidashiCallState = ViewControl.Fukidashi_Call_State.Etc;
            if (SceneControl.SceneInstance != null)
            {
				Scene scene = SceneControl.SceneInstance;
				if (scene != null) {
					SceneView view = scene.SceneViewComponent;
					if (view) {
						view.HideCanvases ();
					}
				}
				Dictionary<string, string> atts = SceneControl.SceneInstance.Capabilities;
				if (atts != null && atts.ContainsKey("topView")) {
					TopView.Hide ();
				}
				// activeFukidashi adds the "fukidashi" capability, so this hides only a balloon
				// that was shown in the current scene.
				if (atts != null && atts.ContainsKey("fukidashi")) {
                    inActiveFukidashi();
				}
			}
		}

        public static void activeFukidashi(Fukidashi.Content_Type type)
        {
            // Resets the balloon's term check before new content is shown.
            fukidashi.clearTermCheck();

            Vector3 position = new Vector3(0f, 0f, 0f);
            string textIndex = string.Empty;

            // Each content type picks a message key and a local position. An unknown type keeps an
            // empty key at the origin, but the balloon is still shown.
            switch (type)
            {
                case Fukidashi.Content_Type.Lobby_Tutorial_Card_Get:
                    textIndex = "LobbyTutorialCardGet";
		            position = new Vector3(-68f, -145f, 0f);
                    break;
                case Fukidashi.Content_Type.Store_Tutorial_Card_Get:
                    textIndex = "StoreTutorialCardGet";
                    position = new Vector3 (-168f, 145f, 0f);
                    break;
                case Fukidashi.Content_Type.Lobby_Card_Inventory:
                    textIndex = "LobbyCardInventory";
                    position = new Vector3(-368f, -145f, 0f);
                    break;
                case Fukidashi.Content_Type.Card_Inventory_Set_Base_Card:
                    textIndex = "CardInventorySetBaseCard";
                    position = new Vector3(-268f, -145f, 0f);
                    break;
                // Setting the base card and the material card use the same position and differ
                // only in the text key.
                case Fukidashi.Content_Type.Card_Inventory_Set_Material_Card:
                    textIndex = "CardInventorySetMaterialCard";
                    position = new Vector3(-268f, -145f, 0f);
                    break;
                case Fukidashi.Content_Type.Card_Inventory_Power_Up:
                    textIndex = "CardInventoryPowerUp";
                    position = new Vector3(200f, -145f, 0f);
                    break;
                default :
                    break;
            }
            
            fukidashi.setLocalPosition(position);
            fukidashi.MessageString = textIndex;
            fukidashi.ContentType = type;
            fukidashi.Show ();
			IsFukidashiCheck = true;

            // Needs a current scene. Marking it with "fukidashi" lets HideSceneLayout know to hide
            // the balloon.
            Dictionary<string, string> atts = SceneControl.SceneInstance.Capabilities;
            // Dictionary.Add throws on a duplicate key, so the key is added only when missing. A
            // null Capabilities dictionary is left as it is.
            if (atts != null && !atts.ContainsKey("fukidashi"))
            {
                atts.Add("fukidashi", null);
            }
        }

        public static void inActiveFukidashi()
        {
            // Needs the balloon created in Open, because it is dereferenced here without a null
            // check.
            fukidashi.Hide();
            IsFukidashiCheck = false;
        }

        //
        // Screen lock
        //

        public static bool IsScreenLocked { get{ return (0 != ScreenLockFlags); } }

		/// <summary>
		/// Sets or clears one bit. For flags 5 (popup and loading), an off event on 7771 leaves 4.
		/// An unknown id gives mask 0, so nothing changes.
		/// </summary>
		public static void OnScreenLocked(int evt, bool on)
		{
			uint mask = 0;
			switch (evt) {
			case 7771: mask = FLAG_SCREEN_LOCK_POPU; break;
			case 7772: mask = FLAG_SCREEN_LOCK_FADE; break;
			case 7773: mask = FLAG_SCREEN_LOCK_LOAD; break;
			case 7774: mask = FLAG_SCREEN_LOCK_WAIT; break;
			case 7775: mask = FLAG_SCREEN_LOCK_SCEN; break;
			}
			if (on) {
				ScreenLockFlags |= mask;
			}
			else {
				ScreenLockFlags &= ~mask;
			}
		}

		/// <summary>
		/// Bit set built from the FLAG_SCREEN_LOCK_ constants. Zero means no lock source is active.
		/// </summary>
		private static uint ScreenLockFlags;   // 画面ロック状態フラグ

		//
		// Function
		//
		public static void OpenWebBrowser(string url, float delay = 1.0f, bool useIndicator = true)
		{
			// The loading indicator covers the wait and is completed just before the web view
			// opens.
			if (useIndicator) {
				LoadingIndicator.Active ();
			}
			// The web view opens only after delay seconds, 1 by default.
			Wait.Active (delay, true, (data) => {
				if (useIndicator) {
					LoadingIndicator.Complete ();
				}
				Webview.WebviewManager.Show(url, null);
			});
		}

		/// <summary>
		/// Public and writable. A changed value makes the next GetLoadingTip reshuffle, because the
		/// array length no longer matches.
		/// </summary>
		public static int LoadingTipCount = 18;
		static int LoadingTipIndex;
		static int[] LoadingTipSuffle;

		/// <summary>
		/// Deals the tips in shuffled order, one per call, so each appears once before the deck is
		/// reshuffled. A new deck is built when there is none, the count changed, or all entries
		/// are used.
		/// </summary>
		public static string GetLoadingTip()
		{
			if (LoadingTipSuffle == null || LoadingTipCount != LoadingTipSuffle.Length || LoadingTipIndex >= LoadingTipSuffle.Length) {
				LoadingTipSuffle = GenerateLoadingTip (LoadingTipCount);
				LoadingTipIndex = 0;
			}
			if (LoadingTipSuffle != null && 0 < LoadingTipSuffle.Length) {
				// The text key is a base plus the tip number. For example, tip 4 reads key
				// 170103005.
				int tip_no = LoadingTipSuffle[LoadingTipIndex++];
				return LocaleControl.GetString(170103001 + tip_no);
			}
			// Reached only when the count is zero or less: the empty deck gives no tip, and the
			// deck is rebuilt on each call.
			return string.Empty;
		}

		/// <summary>
		/// Fisher–Yates shuffle of 0..count-1. Random.Range with ints excludes the upper bound, so
		/// each slot i swaps with an index from i to count-1. For example, count 3 can yield 2,0,1.
		/// </summary>
		private static int[] GenerateLoadingTip(int count)
		{
			// A zero or negative count gives an empty array rather than throwing.
			if (0 >= count) {
				return new int[0];
			}
			int[] values = new int[count];
			for (int i = 0; i < values.Length; i ++) {
				values[i] = i;
			}
			for (int i = 0; i < values.Length; i ++) {
				int random = UnityEngine.Random.Range (i, values.Length);
				int temp = values[i];
				values[i] = values[random];
				values[random] = temp;
			}
			return values;
		}

		//
		// Error Popup
		//
		public static Popup OpenDebugPopup(string text1, string text2, string text3, Popup.OnResultCallback callback)
		{
			// Completes any loading indicator, logs all three texts, and shows them with fixed
			// English labels. Nothing here goes through LocaleControl.
			LoadingIndicator.Complete ();
			Debug.LogWarning(string.Format("DEBUG_ERROR:\ntext1:\n{0}\ntext2:\n{1}\ntext3:\n{2}",text1,text2,text3));
			Popup.Params param = new Popup.Params();
			param.icon = "icon_fail";
			param.title = "DEBUG ERROR";
			param.messageList = new string[]{text1,text2,text3};
			param.btnOkText = "EXIT";
			return Popup.Open ("System/Popup_Debug_3Text", param, callback);
		}

		public static Popup OpenNetworkNotConnectedPopup(Popup.OnResultCallback callback)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(122001001);
			param.title = LocaleControl.GetString(122002001);
			param.message = LocaleControl.GetString(122003001);
			param.btnOkText = LocaleControl.GetString(122004001);
			param.btnCancelText = LocaleControl.GetString(122004002);
			return Popup.Open ("System/Popup_Exception_2Btn", param, callback);
		}

		public static Popup OpenNetworkNotConnectedIrreduciblePopup(Popup.OnResultCallback callback)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(122001001);
			param.title = LocaleControl.GetString(122002001);
			param.message = LocaleControl.GetString(122003001);
			param.btnOkText = LocaleControl.GetString(122004002);
			return Popup.Open ("System/Popup_Exception_1Btn", param, callback);
		}

		public static Popup OpenDownloadByDataWarningPopup(Popup.OnResultCallback callback)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(121601001);
			param.title = LocaleControl.GetString(121602001);
			param.message = LocaleControl.GetString(121603001);
			param.btnOkText = LocaleControl.GetString(121604001);
			param.btnCancelText = LocaleControl.GetString(121604002);
			return Popup.Open ("System/Popup_Exception_2Btn", param, callback);
		}

		public static Popup OpenDownloadByDataWarningPopup_WithSetupWifi(Popup.OnResultCallback callback)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(121601001);
			param.title = LocaleControl.GetString(121602001);
			param.message = LocaleControl.GetString(121603001);
			param.btnOkText = LocaleControl.GetString(121604001);
			param.btnCancelText = LocaleControl.GetString(121604003);
			return Popup.Open ("System/Popup_Exception_2Btn", param, callback);
		}

		public static Popup OpenDownloadFailedPopup(Popup.OnResultCallback callback)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(121701001);
			param.title = LocaleControl.GetString(121702001);
			param.message = LocaleControl.GetString(121703001);
			param.btnOkText = LocaleControl.GetString(121704001);
			return Popup.Open ("System/Popup_Exception_1Btn", param, callback);
		}

		public static Popup OpenNetworkFailedPopup(int code, Popup.OnResultCallback callback, string comment = null)
		{
			LoadingIndicator.Complete ();
			// The extra line is the bare code, or the code and comment on two lines. For example,
			// code 500 with "timeout" gives "500\ntimeout".
			string message_extra = string.IsNullOrEmpty (comment) ? code.ToString () : code + "\n" + comment;
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(121801001);
			param.title = LocaleControl.GetString(121802001);
			param.messageList = new string[2] { LocaleControl.GetString(121303001), message_extra };
			param.btnOkText = LocaleControl.GetString(121304001);
			param.btnCancelText = LocaleControl.GetString (121304004);
			// This version has two buttons (OK and cancel). OpenNetworkIrreducibleFailedPopup
			// below has a different message key and only OK.
			return Popup.Open ("System/Popup_Exception_2Btn", param, callback);
		}

		public static Popup OpenNetworkIrreducibleFailedPopup(int code, Popup.OnResultCallback callback, string comment = null)
		{
			LoadingIndicator.Complete ();
			string message_extra = string.IsNullOrEmpty (comment) ? code.ToString () : code + "\n" + comment;
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(121801001);
			param.title = LocaleControl.GetString(121802001);
			param.messageList = new string[2]{LocaleControl.GetString(121303002), message_extra};
			param.btnOkText = LocaleControl.GetString(121304001);
			return Popup.Open ("System/Popup_Exception_1Btn", param, callback);
		}

		public static Popup OpenApiFailedLeavePopup(int code, Popup.OnResultCallback callback, string comment = null)
		{
			// Unlike the network popups, this leaves the loading indicator alone.
			string message_extra = string.IsNullOrEmpty (comment) ? code.ToString () : string.Format ("{0}\n{1}", code, comment);
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(121801001);
			param.title = LocaleControl.GetString(121802001);
			param.messageList = new string[2]{LocaleControl.GetString(124403001), message_extra};
			param.btnOkText = LocaleControl.GetString(121304003);
			return Popup.Open ("System/Popup_Exception_1Btn", param, callback);
		}

		public static Popup OpenHttpErrorPopup(string status, Popup.OnResultCallback callback)
		{
			LoadingIndicator.Complete ();
			// A null status becomes an empty string, giving "(HTTP STATUS:)".
			string status_extra = string.Format("(HTTP STATUS:{0})", status != null ? status : string.Empty);
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(121801001);
			param.title = LocaleControl.GetString(121802001);
			param.messageList = new string[2]{LocaleControl.GetString(121303001), status_extra};
			param.btnOkText = LocaleControl.GetString(121304001);
			param.btnCancelText = LocaleControl.GetString(121304004);
			return Popup.Open ("System/Popup_Exception_2Btn", param, callback);
		}

		public static Popup OpenHttpIrreducibleErrorPopup(string status, Popup.OnResultCallback callback)
		{
			// One-button version of OpenHttpErrorPopup. It does not complete the loading
			// indicator.
			string status_extra = string.Format("(HTTP STATUS:{0})", status != null ? status : string.Empty);
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(121801001);
			param.title = LocaleControl.GetString(121802001);
			param.messageList = new string[2]{LocaleControl.GetString(121303002), status_extra};
			param.btnOkText = LocaleControl.GetString(121304001);
			return Popup.Open ("System/Popup_Exception_1Btn", param, callback);
		}

		public static Popup OpenAssetDataUpdatedPopup(Popup.OnResultCallback callback)
		{
			LoadingIndicator.Complete ();
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(121501001);
			param.title = LocaleControl.GetString(121502001);
			param.message = LocaleControl.GetString(121503001);
			param.btnOkText = LocaleControl.GetString(121504001);
			return Popup.Open ("System/Popup_Exception_1Btn", param, callback);
		}

		public static Popup OpenClientUpdatedPopup()
		{
			LoadingIndicator.Complete ();
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(123101001);
			param.title = LocaleControl.GetString(123102001);
			param.message = LocaleControl.GetString(123103001);
			param.btnOkText = LocaleControl.GetString(123104001);
			// Any button quits the app. Before that, it tries to open a URL read from locale key
			// 202. A lookup exception is only logged, and an empty or null URL skips the open.
			return Popup.Open ("System/Popup_Exception_1Btn", param, (popup, btn) => {
				string url = null;
				try {
					url = LocaleControl.GetString (202);
				} catch(System.Exception e) {
					Debug.LogWarning (e);
				}
				if (!string.IsNullOrEmpty (url)) {
					Application.OpenURL (url);
				}
				SystemControl.Quit ();
			});
		}

		public static Popup OpenDuplicateLoginPopup(Popup.OnResultCallback callback)
		{
			LoadingIndicator.Complete ();
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(120601001);
			param.title = LocaleControl.GetString(120602001);
			param.message = LocaleControl.GetString(120603001);
			param.btnOkText = LocaleControl.GetString(120604001);
			return Popup.Open ("System/Popup_Exception_1Btn", param,callback);
		}

		public static Popup OpenServerMainternancePopup(Popup.OnResultCallback callback)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(122101001);
			param.title = LocaleControl.GetString(122102001);
			param.message = LocaleControl.GetString(122103001);
			param.btnOkText = LocaleControl.GetString(122104001);
			return Popup.Open ("System/Popup_Exception_1Btn", param,callback);
		}

		/// <summary>
		/// Same code and comment format as the API failure popup, with the storage error texts.
		/// </summary>
		public static Popup OpenClientStorageErrorPopup(int code, Popup.OnResultCallback callback, string comment = null)
		{
			string message_extra = string.IsNullOrEmpty (comment) ? code.ToString () : string.Format ("{0}\n{1}", code, comment);
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(121901001);
			param.title = LocaleControl.GetString(121902001);
			param.messageList = new string[2]{LocaleControl.GetString(121903001), message_extra};
			param.btnOkText = LocaleControl.GetString(121904001);
			return Popup.Open ("System/Popup_Exception_1Btn", param, callback);
		}

		public static Popup OpenRestartWithAlreadyPurchase()
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(60601001);
			param.title = LocaleControl.GetString(60602001);
			param.message = LocaleControl.GetString(60603002);
			param.btnOkText = LocaleControl.GetString(60604001);
			// On close the system is reset, whatever button was pressed.
			return Popup.Open ("System/Popup_Notice_1Btn", param, (popup, btn) => {
				SystemControl.Reset ();
			});
		}

		/// <summary>
		/// A null list skips the reward flow and runs the callback at once. Otherwise pending
		/// rewards are cleared before this list is added, so earlier entries are not shown again.
		/// </summary>
		public static void PlayPurchaseDonePopup(List<ProvideControl.Data> provideList, System.Action callback, bool isCard = false)
		{
			if (provideList != null) {
				ProvideControl.Clear ();
				ProvideControl.AddRewards (provideList, string.Empty);


				string icon;
				string title;
				string message;
				ProvideControl.TYPE type;

				// Card purchases use card texts and the Card type. All others use the store texts
				// and the All type.
				if (isCard) {
					icon = LocaleControl.GetString(120101001);
					title = LocaleControl.GetString(120102001);
					message = LocaleControl.GetString(120104001);
					type = ProvideControl.TYPE.Card;
				} else {
					icon = LocaleControl.GetString(60201001);
					title = LocaleControl.GetString(60202001);
					message = LocaleControl.GetString(60204001);
					type = ProvideControl.TYPE.All;
				}

				ProvideControl.AddParams (new ProvideControl.Param(type,icon,title,message,null));
				// The callback runs when ProvideControl finishes showing the rewards.
				ProvideControl.Open (() => {
					if (null != callback) {
						callback();
					}
				}, string.Empty);

			} else if (null != callback) {
				callback();
			}
		}

		/// <summary>
		/// The callback always receives true. The AlreadyReceived, NetworkExcept and
		/// InvalidPurchaseExcept popups reset the system instead, so the callback is never run for
		/// them. Except and unknown results both use the store-failed popup.
		/// </summary>
		public static Popup OpenInAppPurchaseResultPopup(StoreControl.IAP_RESULT ret, int responseCode, System.Action<bool> callback)
		{
			switch (ret) {
			case StoreControl.IAP_RESULT.Ok:
				return OpenInAppPurchasePopup_Ok (() => {
					if (null != callback) {
						callback (true);
					}
				});
			case StoreControl.IAP_RESULT.Cancel:
				return OpenInAppPurchasePopup_Cancel (() => {
					if (null != callback) {
						callback (true);
					}
				});
            case StoreControl.IAP_RESULT.AlreadyReceived:
		        return OpenInAppPurchasePopup_AlreadyReceived (() => {
					if (null != callback) {
						callback (true);
					}
				});
            case StoreControl.IAP_RESULT.ExceededNumberOfPurchases:
		        return OpenInAppPurchasePopup_ExceededNumberOfPurchases (() => {
					if (null != callback) {
						callback (true);
					}
				});
			case StoreControl.IAP_RESULT.NetworkExcept:
				return OpenInAppPurchasePopup_NetworkExcept (responseCode, () => {
					if (null != callback) {
						callback (true);
					}
				});
			case StoreControl.IAP_RESULT.InvalidPurchaseExcept:
				return OpenInAppPurchasePopup_InvalidPurchaseExcept (responseCode, () => {
					if (null != callback) {
						callback (true);
					}
				});
			case StoreControl.IAP_RESULT.IapUnavailableExcept:
				return OpenInAppPurchasePopup_IapUnavailableExcept (() => {
					if (null != callback) {
						callback (true);
					}
				});
			case StoreControl.IAP_RESULT.IapStoreFailedExcept:
				return OpenInAppPurchasePopup_IapStoreFailedExcept (() => {
					if (null != callback) {
						callback (true);
					}
				});
			case StoreControl.IAP_RESULT.IapAppleExcept_BadJson:
				return OpenInAppPurchasePopup_IapAppleExcept_BadJson (() => {
					if (null != callback) {
						callback (true);
					}
				});
			case StoreControl.IAP_RESULT.IapAppleExcept_BadData:
				return OpenInAppPurchasePopup_IapAppleExcept_BadData (() => {
					if (null != callback) {
						callback (true);
					}
				});
			case StoreControl.IAP_RESULT.IapAppleExcept_InvalidReceipt:
				return OpenInAppPurchasePopup_IapAppleExcept_InvalidReceipt (() => {
					if (null != callback) {
						callback (true);
					}
				});
			case StoreControl.IAP_RESULT.IapAppleExcept_InvalidSharedSecretKey:
				return OpenInAppPurchasePopup_IapAppleExcept_InvalidSharedSecretKey (() => {
					if (null != callback) {
						callback (true);
					}
				});
			case StoreControl.IAP_RESULT.IapAppleExcept_InvalidReceiveServer:
				return OpenInAppPurchasePopup_IapAppleExcept_InvalidReceiveServer (() => {
					if (null != callback) {
						callback (true);
					}
				});
			case StoreControl.IAP_RESULT.IapAppleExcept_Subscription:
				return OpenInAppPurchasePopup_IapAppleExcept_Subscription (() => {
					if (null != callback) {
						callback (true);
					}
				});
			case StoreControl.IAP_RESULT.IapGoogleExcept_GoogleIabV3AlreadyOwned:
				return OpenInAppPurchasePopup_IapGoogleExcept_GoogleIabV3AlreadyOwned (() => {
					if (null != callback) {
						callback (true);
					}
				});
			case StoreControl.IAP_RESULT.NotImplementedExcept:
				return OpenInAppPurchasePopup_NotImplementedExcept (() => {
					if (null != callback) {
						callback (true);
					}
				});
			case StoreControl.IAP_RESULT.ApiNotImplementedExcept:
				return OpenInAppPurchasePopup_ApiNotImplementedExcept (() => {
					if (null != callback) {
						callback (true);
					}
				});
			case StoreControl.IAP_RESULT.Except:
			default:
				return OpenInAppPurchasePopup_Except (() => {
					if (null != callback) {
						callback (true);
					}
				});
			}
		}

		public static Popup OpenInAppPurchasePopup_Ok(System.Action callback)
		{
			// A successful in-app purchase shows the normal purchase-succeeded popup.
			return OpenBuySucceedPopup (callback);
		}

		public static Popup OpenInAppPurchasePopup_Cancel(System.Action callback)
		{
			return OpenBuyFailedByCanceledPopup (callback);
		}

        /// <summary>
        /// The callback is not used. The popup shown resets the system when closed.
        /// </summary>
        public static Popup OpenInAppPurchasePopup_AlreadyReceived(System.Action callback)
        {
			return OpenRestartWithAlreadyPurchase();
        }

		public static Popup OpenInAppPurchasePopup_ExceededNumberOfPurchases(System.Action callback)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(65101001);
			param.title = LocaleControl.GetString(65101002);
			param.message = LocaleControl.GetString(65101003);
			param.btnOkText = LocaleControl.GetString(65101004);
			return Popup.Open ("System/Popup_Notice_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		/// <summary>
		/// Shows the response code. The callback is not used, and closing resets the system.
		/// </summary>
		public static Popup OpenInAppPurchasePopup_NetworkExcept(int responseCode, System.Action callback)
		{
			return OpenIapNetworkErrorPopup (responseCode, () => {
				SystemControl.Reset ();
			});
		}

		/// <summary>
		/// The message list shows the localized text followed by the response code. The callback is
		/// not used, and closing resets.
		/// </summary>
		public static Popup OpenInAppPurchasePopup_InvalidPurchaseExcept(int responseCode, System.Action callback)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(60601001);
			param.title = LocaleControl.GetString(60602001);
			param.messageList = new string[]{LocaleControl.GetString(60603001),responseCode.ToString()};
			param.btnOkText = LocaleControl.GetString(60604001);
			return Popup.Open ("System/Popup_Exception_1Btn", param, (pop, btn) => {
				SystemControl.Reset ();
			});
		}

		/// <summary>
		/// Uses the same message key as the store-failed popup below, so both cases look the same
		/// to the user.
		/// </summary>
		public static Popup OpenInAppPurchasePopup_IapUnavailableExcept(System.Action callback)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(60601001);
			param.title = LocaleControl.GetString(60602001);
			param.message = LocaleControl.GetString(60603010);
			param.btnOkText = LocaleControl.GetString(60604001);
			return Popup.Open ("System/Popup_Notice_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenInAppPurchasePopup_IapStoreFailedExcept(System.Action callback)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(60601001);
			param.title = LocaleControl.GetString(60602001);
			param.message = LocaleControl.GetString(60603010);
			param.btnOkText = LocaleControl.GetString(60604001);
			return Popup.Open ("System/Popup_Notice_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		/// <summary>
		/// Each Apple or Google store error passes its own localized message into the shared
		/// market-failure popup.
		/// </summary>
		public static Popup OpenInAppPurchasePopup_IapAppleExcept_BadJson(System.Action callback)
		{
			return OpenBuyFailedByIAPMarketWithMessagePopup (LocaleControl.GetString(60603009),() => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenInAppPurchasePopup_IapAppleExcept_BadData(System.Action callback)
		{
			return OpenBuyFailedByIAPMarketWithMessagePopup (LocaleControl.GetString(60603004),() => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenInAppPurchasePopup_IapAppleExcept_InvalidReceipt(System.Action callback)
		{
			return OpenBuyFailedByIAPMarketWithMessagePopup (LocaleControl.GetString(60603005),() => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenInAppPurchasePopup_IapAppleExcept_InvalidSharedSecretKey(System.Action callback)
		{
			return OpenBuyFailedByIAPMarketWithMessagePopup (LocaleControl.GetString(60603006),() => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenInAppPurchasePopup_IapAppleExcept_InvalidReceiveServer(System.Action callback)
		{
			return OpenBuyFailedByIAPMarketWithMessagePopup (LocaleControl.GetString(60603007),() => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenInAppPurchasePopup_IapAppleExcept_Subscription(System.Action callback)
		{
			return OpenBuyFailedByIAPMarketWithMessagePopup (LocaleControl.GetString(60603008),() => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenInAppPurchasePopup_IapGoogleExcept_GoogleIabV3AlreadyOwned(System.Action callback)
		{
			return OpenBuyFailedByIAPMarketWithMessagePopup (LocaleControl.GetString(60603011),() => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenInAppPurchasePopup_NotImplementedExcept(System.Action callback)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(123301001);
			param.title = LocaleControl.GetString(123302001);
			param.message = LocaleControl.GetString(123303001);
			param.btnOkText = LocaleControl.GetString(123304001);
			return Popup.Open ("System/Popup_Notice_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenInAppPurchasePopup_ApiNotImplementedExcept(System.Action callback)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(123401001);
			param.title = LocaleControl.GetString(123402001);
			param.message = LocaleControl.GetString(123403001);
			param.btnOkText = LocaleControl.GetString(123404001);
			return Popup.Open ("System/Popup_Notice_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		/// <summary>
		/// Reuses the store-failed popup as is.
		/// </summary>
		public static Popup OpenInAppPurchasePopup_Except(System.Action callback)
		{
			return OpenInAppPurchasePopup_IapStoreFailedExcept (callback);
		}

		/// <summary>
		/// Returns nothing, unlike the other popup openers, so callers cannot keep a reference to
		/// this popup.
		/// </summary>
		public static void OpenInventoryFullPopup(System.Action callback = null)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(100601001);
			param.title = LocaleControl.GetString(100602001);
			param.message = LocaleControl.GetString(100603001);
			param.btnOkText = LocaleControl.GetString(100604001);
			Popup.Open ("Custom/Popup_Inventory_Full", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenBuySucceedPopup(System.Action callback = null)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(60301001);
			param.title = LocaleControl.GetString(60302001);
			param.message = LocaleControl.GetString(60303001);
			param.btnOkText = LocaleControl.GetString(60304001);
			return Popup.Open ("System/Popup_Notice_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenBuyFailedByInvenFullPopup(System.Action callback = null)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(60401001);
			param.title = LocaleControl.GetString(60402001);
			param.message = LocaleControl.GetString(60403004);
			param.btnOkText = LocaleControl.GetString(60404001);
			return Popup.Open ("System/Popup_Notice_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenBuyFailedByMaxCardInvenExpandPopup(System.Action callback = null)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(60401001);
			param.title = LocaleControl.GetString(60402001);
			param.message = LocaleControl.GetString(60403005);
			param.btnOkText = LocaleControl.GetString(60404001);
			return Popup.Open ("System/Popup_Notice_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenItemUpdatePopup(System.Action callback = null)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(60401001);
			param.title = LocaleControl.GetString(60402001);
			param.message = LocaleControl.GetString(60403006);
			param.btnOkText = LocaleControl.GetString(60404001);
			return Popup.Open ("System/Popup_Notice_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenBuyFailedByCanceledPopup(System.Action callback = null)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(61301001);
			param.title = LocaleControl.GetString(61302001);
			param.message = LocaleControl.GetString(61303001);
			param.btnOkText = LocaleControl.GetString(61304001);
			return Popup.Open ("System/Popup_Notice_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenBuyFailedByIAPMarketPopup(System.Action callback = null)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(60601001);
			param.title = LocaleControl.GetString(60602001);
			param.message = LocaleControl.GetString(60603001);
			param.btnOkText = LocaleControl.GetString(60604001);
			return Popup.Open ("System/Popup_Notice_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenBuyFailedByIAPMarketWithMessagePopup(string message, System.Action callback = null)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(60601001);
			param.title = LocaleControl.GetString(60602001);
			// The localized text is a format string. The given message fills its {0} placeholder.
			param.message = string.Format(LocaleControl.GetString(60603003), message);
			param.btnOkText = LocaleControl.GetString(60604001);
			return Popup.Open ("System/Popup_Notice_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenBuyFailedFromChannelPopup(System.Action callback = null)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(62601001);
			param.title = LocaleControl.GetString(62602001);
			param.message = LocaleControl.GetString(62603001);
			param.btnOkText = LocaleControl.GetString(62604001);
			return Popup.Open ("System/Popup_Notice_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenBuyFailedByExceptPopup(System.Action callback = null)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(62301001);
			param.title = LocaleControl.GetString(62302001);
			param.message = LocaleControl.GetString(62303001);
			param.btnOkText = LocaleControl.GetString(62304001);
			// With no callback, closing this popup resets the system.
			return Popup.Open ("System/Popup_Notice_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
				else {
					SystemControl.Reset ();
				}
			});
		}

		public static Popup OpenTutorialFinishPopup(System.Action callback = null)
		{
			Popup.Params param = new Popup.Params();
			// Reuses the purchase-exception text key and the store-detail button key.
			param.message = LocaleControl.GetString(62303001);
			param.btnOkText = LocaleControl.GetString(63204001);
			return Popup.Open ("System/Popup_Message_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenRewardFinishPopup(System.Action callback = null)
		{
			Popup.Params param = new Popup.Params();
			param.message = LocaleControl.GetString(90000009);
			param.btnOkText = LocaleControl.GetString(63204001);
			return Popup.Open ("System/Popup_Message_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenPreOpenOfferWallPopup(System.Action callback = null)
		{
			Popup.Params param = new Popup.Params();
			param.message = LocaleControl.GetString(90000010);
			param.btnOkText = LocaleControl.GetString(63204001);
			return Popup.Open ("System/Popup_Message_1Btn", param, (pop, btn) => {
				// The popup is aborted before the callback runs.
				pop.Abort();
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenIapNetworkErrorPopup(int code, System.Action callback, string comment = null)
		{
			// Formatted like the network error popups: the code alone, or the code and comment on
			// a new line.
			string message_extra = string.IsNullOrEmpty (comment) ? code.ToString () : string.Format ("{0}\n{1}", code, comment);
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(61101001);
			param.title = LocaleControl.GetString(61102001);
			param.messageList = new string[2]{LocaleControl.GetString(61103001), message_extra};
			param.btnOkText = LocaleControl.GetString(61104001);
			return Popup.Open ("System/Popup_Exception_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		/// <summary>
		/// Two-button popup. The caller's callback receives the button and decides whether to
		/// retry.
		/// </summary>
		public static Popup OpenIapRetryPopup(Popup.OnResultCallback callback)
		{
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(62441001);
			param.title = LocaleControl.GetString(62442001);
			param.message = LocaleControl.GetString(62443001);
			param.btnOkText = LocaleControl.GetString(62444001);
			param.btnCancelText = LocaleControl.GetString(62444002);
			return Popup.Open ("System/Popup_Notice_2Btn", param, callback);
		}

		public static Popup OpenGetDataFailedPopup(int code, System.Action callback, string comment = null)
		{
			// Same format as the other code popups, with the data-fetch failure texts.
			string message_extra = string.IsNullOrEmpty (comment) ? code.ToString () : code + "\n" + comment;
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(126101001);
			param.title = LocaleControl.GetString(126102001);
			param.messageList = new string[2]{LocaleControl.GetString(126103001), message_extra};
			param.btnOkText = LocaleControl.GetString(126104001);
			return Popup.Open ("System/Popup_Exception_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenLoginSessionExpiredPopup(int code, System.Action callback, string comment = null)
		{
			string message_extra = string.IsNullOrEmpty (comment) ? code.ToString () : code + "\n" + comment;
			Popup.Params param = new Popup.Params();
			param.icon = LocaleControl.GetString(126121001);
			param.title = LocaleControl.GetString(126122001);
			param.messageList = new string[2]{LocaleControl.GetString(126123001), message_extra};
			param.btnOkText = LocaleControl.GetString(126124001);
			return Popup.Open ("System/Popup_Exception_1Btn", param, (pop, btn) => {
				if (null != callback) {
					callback ();
				}
			});
		}

		public static Popup OpenPresentPopup(Popup.OnResultCallback callback)
		{
			Popup.Params param = new Popup.Params();
			param.title = LocaleControl.GetString(90000000);
			param.message = LocaleControl.GetString(90000001);
			// The OK button is an image, and a blind is shown behind the popup.
			param.btnOkIsImage = true;
			param.useBlind = true;
			return Popup.Open ("Custom/Popup_Present", param, callback);
		}

		public static void OpenCardBookGradeupPopup(System.Action callback = null)
		{
			// Needs CardBookControl.MyInfo and its GroupList to be set. Only items flagged
			// IsGradeup are collected.
			CardBookControl.Info info = CardBookControl.MyInfo;
			List<CardBookControl.GroupItem> grades = new List<CardBookControl.GroupItem> ();
			for (int i = 0; i < info.GroupList.Count; i ++) {
				CardBookControl.GroupItem item = info.GroupList[i];
				if (null != item && item.IsGradeup) {
					grades.Add(item);
				}
			}
			// With no grade-ups, the callback runs directly and no popup or loading indicator
			// appears.
			if (null != grades && 0 < grades.Count) {
				List<Ext.Unity3D.Cdn.WWWFile.DownloadPath> emblems = new List<Ext.Unity3D.Cdn.WWWFile.DownloadPath>();
				for (int i = 0; i < grades.Count; i ++) {
					emblems.Add (grades [i].Data.EmblemImagePath);
				}
				LoadingIndicator.Active ();
				// All emblem textures are preloaded under a loading indicator before the popup is
				// built, so the popup opens with its images ready.
				AssetControl.PreloadTexture(emblems, () => {
					LoadingIndicator.Complete();
					CardBookGradeupPopup.Params param = new CardBookGradeupPopup.Params();
					param.icon = LocaleControl.GetString(180301001);
					param.title = LocaleControl.GetString(180302001);
					param.message = LocaleControl.GetString(180303001);
					param.btnOkText = LocaleControl.GetString(180304001);
					param.emblemPathList = new List<Ext.Unity3D.Cdn.WWWFile.DownloadPath>();
					param.gradeList = new List<int>();
					for (int i = 0; i < grades.Count; i ++) {
						CardBookControl.GroupItem item = grades[i];
						// GetGrade(true) gives the grade shown for each group. An analytics event
						// is sent for each group.
						CardGrade target = item.GetGrade (true);
						param.emblemPathList.Add (item.Data.EmblemImagePath);
						param.gradeList.Add ((int)target);
						string action = string.Format("complete{0}", item.Data.AnalyticsData);
						string label = string.Empty;
						// R grades include the level in the label, so R at level 3 gives "R3".
						// Other grades use only the enum name.
						if (target == CardGrade.R) {
							label = string.Format ("{0}{1}", target, item.Level);
						} else {
							label = target.ToString();
						}
						TapjoyControl.TrackEvent("06_cardbook",action,null,null,label,1,null,0,null,0);
					}
					Popup.Open ("Custom/Popup_CardBook_Gradeup", param, (pop, btn) => {
						// IsGradeup is cleared only after the popup closes, so the same grade-ups
						// show again if it never closes.
						for (int i = 0; i < grades.Count; i ++) {
							CardBookControl.GroupItem item = grades[i];
							item.IsGradeup = false;
						}
						if (null != callback) {
							callback ();
						}
					});
				});
			} else if (null != callback) {
				callback ();
			}
		}

	}
}
