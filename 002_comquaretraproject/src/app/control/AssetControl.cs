using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Newtonsoft.Json;
using Ext.Async;
using Ext.Unity3D.Cdn;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.client.command;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.storage;
using DownloadPath = Ext.Unity3D.Cdn.WWWFile.DownloadPath;

namespace com.quaretra.project.app.control
{
	/// <summary>
	/// 게임 데이터를 설치하고 연다. 서버의 에셋 목록(AssetContext: 이름 → 파일 URL, 버전)과 설치된 버전을 비교해
	/// 바뀐 데이터 파일만 CDN 에서 내려받고, 파일마다(모델 행의 JSON 배열) Storage 테이블로 읽은 뒤, 컨텐츠 컨트롤을
	/// 생성자가 필요로 하는 순서로 연다. 마지막으로 컨트롤들이 등록한(AddDownloadPath) 파일을 내려받는다.
	/// </summary>
	public static class AssetControl
	{
		public enum STATE
		{
			None,
			Network,
			OpenStorage,
			OpenContents,
			Download,
			Done,
			Except,
			UpdatedClientVersion,
		}

		/// <summary>
		/// 데이터 테이블이 DisposeMap 에 등록되는 태그.
		/// </summary>
		const string TAG = "Asset";

		/// <summary>
		/// 설치를 마친 데이터의 버전(에셋 목록의 version)을 적어 두는 키.
		/// </summary>
		const string KEY_INSTALLED_ASSET_VERSION = "asset_installed_version";

		public static readonly string PATH_FOLDER_DATA = AssetPathControl.PATH_FOLDER_DATA.ToString();
		static readonly string PATH_FOLDER_SOUND = AssetPathControl.PATH_FOLDER_DOCUMENT + "sound/";
		static readonly string PATH_FOLDER_SEQ = AssetPathControl.PATH_FOLDER_DOCUMENT + "seq/";

		/// <summary>
		/// 효과음 파일 이름 (SoundFx 의 폴더 아래).
		/// </summary>
		public const string SOUND_NORMALCARD = "normalcard.ogg";
		public const string SOUND_RARECARD = "rarecard.ogg";

		/// <summary>
		/// 앱에 들어 있는 효과음 폴더와 그 아래의 파일 이름 (인게임, 보상 팝업).
		/// </summary>
		public static readonly string PATH_BUILTIN_SOUNDFX = AssetPathControl.PATH_FOLDER_BUILTIN + "soundfx/";
		public const string SOUND_CLOSE = "close.ogg";
		public const string SOUND_DECIDE = "decide.ogg";
		public const string SOUND_CARDSELECT = "cardselect.ogg";
		public const string SOUND_EQUIP = "equip.ogg";
		public const string SOUND_UNEQUIP = "unequip.ogg";
		public const string SOUND_SLIDEGROUPLIST = "slidegrouplist.ogg";
		public const string SOUND_EASY = "easy.ogg";
		public const string SOUND_NORMAL = "normal.ogg";
		public const string SOUND_HARD = "hard.ogg";
		public const string SOUND_START = "start.ogg";
		public const string SOUND_STAR = "star.ogg";
		public const string SOUND_EXCELLENT = "excellent.ogg";
		public const string SOUND_MISSIONFAILED = "missionfailed.ogg";
		public const string SOUND_NEWRECORD = "newrecord.ogg";
		public const string SOUND_RESULTCHEER = "resultcheer.ogg";
		public const string SOUND_RESULTSCORE2S = "resultscore2s.ogg";
		public const string SOUND_POWERUPSUCCESS = "powerupsuccess.ogg";
		public const string SOUND_POWERUPFAIL = "powerupfail.ogg";

		/// <summary>
		/// 앱에 들어 있는 배경음 폴더와 그 아래의 파일 이름 (BgmPlayer).
		/// </summary>
		public static readonly string PATH_BUILTIN_BGM = AssetPathControl.PATH_FOLDER_BUILTIN + "bgm/";
		public const string BGM_MAIN = "main.ogg";
		public const string BGM_SHOP = "shop.ogg";
		public const string BGM_INVENTORY = "inventory.ogg";
		public const string BGM_RESULT = "result.ogg";

		/// <summary>
		/// 내려받은 그림 폴더, 그룹 엠블럼 폴더(EmblemInfo 가 설치한다)와 그 목록 파일.
		/// </summary>
		public static readonly string PATH_FOLDER_IMAGE = AssetPathControl.PATH_FOLDER_IMAGE.ToString();
		public static readonly string PATH_FOLDER_IMAGE_EMBLEM = PATH_FOLDER_IMAGE + "emblem/";
		public static readonly string PATH_FILE_EMBLEM_LOADING = PATH_FOLDER_IMAGE_EMBLEM + "emblem.csv";
		public const string SOUND_RAVE1 = "rave1.ogg";
		public const string SOUND_RAVE2 = "rave2.ogg";
		public const string SOUND_RAVE3 = "rave3.ogg";
		public const string SOUND_RAVE4 = "rave4.ogg";
		public const string SOUND_RAVEFAIL = "ravefail.ogg";
		public const string SOUND_PAUSE = "pause.ogg";
		public const string SOUND_RESUMEBEEP = "resumebeep.ogg";
		public const string SOUND_SELECT = "select.ogg";
		public const string SOUND_CANCEL = "cancel.ogg";
		public const string SOUND_GAMEOVER = "gameover.ogg";
		public const string SOUND_GEMOBTAIN = "gemobtain.ogg";
		public const string SOUND_BOUNS = "bonus.ogg";

		public static bool IsOpened { get; private set; }
		public static STATE State { get; private set; }

		/// <summary>
		/// 0..1 의 진행. 데이터 파일 읽기가 앞의 반, 컨트롤이 등록한 파일 내려받기가 뒤의 반.
		/// </summary>
		public static float Progress { get; private set; }

		/// <summary>
		/// 설치를 마친 데이터의 버전. 한 번도 설치하지 않았으면 0.
		/// </summary>
		public static int InstalledAssetVersion { get { return PlayerPrefs.GetInt(KEY_INSTALLED_ASSET_VERSION, 0); } }

		/// <summary>
		/// 에셋 목록의 버전이 설치된 것과 달라 데이터를 새로 받는지.
		/// </summary>
		public static bool IsUpdating { get; private set; }

		/// <summary>
		/// 내려받기 전에 허락을 기다리는지(Open 에 true 를 주었고 TryDownload 가 아직 불리지 않았다).
		/// </summary>
		public static bool IsRequireTryDownload { get; private set; }

		/// <summary>
		/// 내려받을 파일이 있어 Download 단계에 있는지.
		/// </summary>
		public static bool IsDownloading { get; private set; }

		static CancellableSignal Signal;
		static readonly List<DownloadPath> DownloadPaths = new List<DownloadPath>();

		/// <summary>
		/// 에셋 목록의 이름(모델의 형식 이름), 설치 경로, 읽은 텍스트로 테이블을 여는 함수.
		/// </summary>
		class Table
		{
			public string Name;
			public string Path;
			public Action<string> Open;
		}

		static Table Of<T>(string path) where T : IAsset
		{
			return new Table { Name = typeof(T).Name, Path = path, Open = json => Storage<short, T>.Open(JsonConvert.DeserializeObject<T[]>(json), model => model.code, TAG) };
		}

		static readonly Table[] Tables = {
			Of<ArtistData>(AssetPathControl.PATH_FILE_ASSET_ARTIST),
			Of<AttendanceConsecutiveData>(AssetPathControl.PATH_FILE_ASSET_ATTENDANCE_CONSECUTIVE),
			Of<AttendanceData>(AssetPathControl.PATH_FILE_ASSET_ATTENDANCE),
			Of<CardBalanceData>(AssetPathControl.PATH_FILE_ASSET_CARD_BALANCE),
			Of<CardData>(AssetPathControl.PATH_FILE_ASSET_CARD),
			Of<CardGradeBonusData>(AssetPathControl.PATH_FILE_ASSET_CARD_GRADE_BONUS),
			Of<CardIntensifyData>(AssetPathControl.PATH_FILE_ASSET_CARD_INTENSIFY),
			Of<CardInvenExpandStoreData>(AssetPathControl.PATH_FILE_ASSET_CARD_INVEN_EXPAND_STORE),
			Of<CardSellData>(AssetPathControl.PATH_FILE_ASSET_CARD_SELL),
			Of<CardStoreData>(AssetPathControl.PATH_FILE_ASSET_CARD_STORE),
			Of<CashPurchaseEventData>(AssetPathControl.PATH_FILE_ASSET_CASH_PUREVENT_DATA),
			Of<ComebackAttendanceData>(AssetPathControl.PATH_FILE_ASSET_COMBACKATTENDANCE),
			Of<DiamondStoreData>(AssetPathControl.PATH_FILE_ASSET_DIAMOND_STORE),
			Of<ExtraResourceData>(AssetPathControl.PATH_FILE_ASSET_EXTRA_RESOURCE),
			Of<GameConfigData>(AssetPathControl.PATH_FILE_ASSET_GAME_CONFIG),
			Of<GroupData>(AssetPathControl.PATH_FILE_ASSET_GROUP),
			Of<HeadphoneStoreData>(AssetPathControl.PATH_FILE_ASSET_HEADPHONE_STORE),
			Of<HiddenGameData>(AssetPathControl.PATH_FILE_ASSET_HIDDEN_GAME),
			Of<InputCharRangeData>(AssetPathControl.PATH_FILE_ASSET_INPUT_CHAR_RANGE),
			Of<IntensifyTimeData>(AssetPathControl.PATH_FILE_ASSET_INTENSIFY_TIME_DATA),
			Of<LanguageData>(AssetPathControl.PATH_FILE_ASSET_LANGUAGE),
			Of<LeagueWeeklyInfoData>(AssetPathControl.PATH_FILE_ASSET_LEAGUE_WEEKLY_INFO),
			Of<LeagueWeeklyRewardData>(AssetPathControl.PATH_FILE_ASSET_LEAGUE_WEEKLY_REWARD),
			new Table { Name = "LocaleData", Path = AssetPathControl.PATH_FILE_ASSET_LOCALE, Open = json => Storage<int, LocaleData>.Open(JsonConvert.DeserializeObject<LocaleData[]>(json), model => model.code32, TAG) },
			Of<MusicData>(AssetPathControl.PATH_FILE_ASSET_MUSIC),
			Of<NewsData>(AssetPathControl.PATH_FILE_ASSET_NEWS),
			Of<NpcData>(AssetPathControl.PATH_FILE_ASSET_NPC),
			Of<RecommendStoreData>(AssetPathControl.PATH_FILE_ASSET_RECOMMEND_STORE),
			Of<RhythmPointStoreData>(AssetPathControl.PATH_FILE_ASSET_RHYTHMPOINT_STORE),
			Of<SpecialStoreData>(AssetPathControl.PATH_FILE_ASSET_SPECIAL_STORE),
			Of<ThemeData>(AssetPathControl.PATH_FILE_ASSET_THEME),
			Of<ThemeTypeData>(AssetPathControl.PATH_FILE_ASSET_THEME_TYPE),
			Of<UpdateNoticeData>(AssetPathControl.PATH_FILE_ASSET_UPDATE_NOTICE_DATA),
			Of<WordFilterData>(AssetPathControl.PATH_FILE_ASSET_WORD_FILTER_DATA),
		};

		/// <summary>
		/// 컨텐츠 컨트롤을 여는 순서. 그룹은 아티스트를, 카드는 아티스트·그룹·테마를, 다이아몬드 상점은 현금 구매 이벤트를,
		/// 출석은 추가 리소스를, 음악은 그룹을, 히든 게임은 음악을 먼저 연 뒤에 연다.
		/// </summary>
		static readonly Action[] Opens = {
			ArtistControl.Open, GroupControl.Open, ThemeTypeControl.Open, ThemeControl.Open, CardControl.Open,
			CardIntensifyControl.Open, IntensifyTimeDataControl.Open, CashPurchaseEventDataControl.Open, DiamondStoreControl.Open,
			CardStoreControl.Open, CardInvenExpandStoreControl.Open, HeadphoneStoreControl.Open, RhythmPointStoreControl.Open,
			RecommendStoreControl.Open, SpecialStoreControl.Open, ExtraResourceControl.Open, AttendanceControl.Open, AttendanceConsecutiveControl.Open,
			ComebackAttendanceControl.Open, MusicControl.Open, HiddenGameControl.Open, NpcControl.Open, NewsControl.Open, UpdateNoticeControl.Open,
			LeagueWeeklyInfoControl.Open, LeagueWeeklyRewardControl.Open, HelpControl.Open, WordFilterControl.Open,
			GameControl.Open, ResultControl.Open,
		};

		static readonly Action[] Closes = {
			ResultControl.Close, GameControl.Close,
			WordFilterControl.Close, HelpControl.Close, UpdateNoticeControl.Close, NewsControl.Close, NpcControl.Close, HiddenGameControl.Close, LeagueWeeklyRewardControl.Close, LeagueWeeklyInfoControl.Close,
			MusicControl.Close, ComebackAttendanceControl.Close, AttendanceConsecutiveControl.Close, AttendanceControl.Close,
			ExtraResourceControl.Close, RecommendStoreControl.Close, RhythmPointStoreControl.Close, HeadphoneStoreControl.Close,
			SpecialStoreControl.Close, CardInvenExpandStoreControl.Close, CardStoreControl.Close, DiamondStoreControl.Close, CashPurchaseEventDataControl.Close,
			IntensifyTimeDataControl.Close, CardIntensifyControl.Close, CardControl.Close, ThemeControl.Close, ThemeTypeControl.Close,
			GroupControl.Close, ArtistControl.Close,
		};

		/// <summary>
		/// 설치와 열기를 시작한다. 진행은 State 로 알 수 있다: 끝나면 Done, 파일을 받거나 읽지 못하면 Except.
		/// isRequireTryDownload 이면 내려받을 파일이 있을 때 TryDownload 가 불릴 때까지 기다린다(모바일 네트워크).
		/// </summary>
		public static void Open(bool isRequireTryDownload)
		{
			Close();
			IsOpened = true;
			IsRequireTryDownload = isRequireTryDownload;

			Signal = new CancellableSignal(null);
			CoroutineTaskManager.AddTask(OnOpen(Signal));
		}

		/// <summary>
		/// 진행 중인 설치를 멈추고, 연 컨트롤과 데이터 테이블을 닫는다.
		/// </summary>
		public static void Close()
		{
			if (IsOpened)
			{
				IsOpened = false;

				CancellableSignal.Cancel(Signal);
				foreach (var close in Closes)
					close();
				CloseAssetStorages();
				DownloadPaths.Clear();
			}
			State = STATE.None;
			Progress = 0f;
			IsUpdating = false;
			IsDownloading = false;
		}

		public static void CloseAssetStorages()
		{
			DisposeMap.DisposeAllByTag(TAG);
		}

		/// <summary>
		/// 기다리던 내려받기를 시작한다.
		/// </summary>
		public static void TryDownload()
		{
			IsRequireTryDownload = false;
		}

		/// <summary>
		/// 곡의 소리와 악보 가운데 앱에 들어 있지도 설치되지도 않은 것을 내려받는다. 매 프레임 callback(진행, 끝, 실패).
		/// 돌려준 신호를 취소하면 멈춘다.
		/// </summary>
		public static CancellableSignal DownloadMusic(MusicControl.Data music, Action<float, bool, bool> callback)
		{
			var paths = new List<DownloadPath>();
			if (!music.IsBuiltIn_Sound) paths.AddPathSafe(music.SoundDownloadPath);
			if (!music.IsBuiltIn_SeqEasy) paths.AddPathSafe(music.SeqDownloadPathEasy);
			if (!music.IsBuiltIn_SeqNormal) paths.AddPathSafe(music.SeqDownloadPathNormal);
			if (!music.IsBuiltIn_SeqHard) paths.AddPathSafe(music.SeqDownloadPathHard);
			var signal = new CancellableSignal(null);
			CoroutineTaskManager.AddTask(OnDownload(signal, WWWFile.TYPE.BINARY, paths, callback));
			return signal;
		}

		/// <summary>
		/// 그림들을 (없으면 내려받아) 메모리에 올린 뒤 callback.
		/// </summary>
		public static void PreloadTexture(List<DownloadPath> paths, Action callback)
		{
			CoroutineTaskManager.AddTask(OnDownload(new CancellableSignal(null), WWWFile.TYPE.TEXTURE, paths, (progress, isDone, isFailed) => {
				if (isDone && null != callback)
					callback();
			}));
		}

		static IEnumerator OnDownload(CancellableSignal signal, WWWFile.TYPE type, List<DownloadPath> paths, Action<float, bool, bool> callback)
		{
			var loads = new List<WWWFile.Result>();
			foreach (var path in paths)
			{
				if (null != path)
					loads.Add(WWWFile.LoadFrom_File_or_Location(type, path.FilePath(), path.Version(), WWWFile.Location.CreateNet(path.Url()), 0, WWWFile.ORDER.Auto, null));
			}
			while (loads.Exists(load => !load.Value.IsDone))
			{
				callback((float)loads.FindAll(load => load.Value.IsDone).Count / loads.Count, false, false);
				yield return null;
				if (CancellableSignal.IsCanceled(signal))
					yield break;
			}
			var failed = loads.Find(load => !load.Value.IsSucceed);
			if (null != failed)
				Debug.LogWarning(failed.Value.Error ?? failed.Value.Except.Message);
			callback(1f, true, null != failed);
		}

		/// <summary>
		/// 내려받을 파일로 등록한다(같은 것은 한 번만).
		/// </summary>
		public static void AddDownloadPath(DownloadPath path)
		{
			DownloadPaths.AddPathSafe(path);
		}

		/// <summary>
		/// null 이 아니고 아직 없는 경로만 더한다.
		/// </summary>
		public static void AddPathSafe(this List<DownloadPath> list, DownloadPath path)
		{
			if (null != path && !list.Contains(path))
				list.Add(path);
		}

		public static string MakeSeqEasyFilePath(short code) { return PATH_FOLDER_SEQ + code + "_easy.seq"; }
		public static string MakeSeqNormalFilePath(short code) { return PATH_FOLDER_SEQ + code + "_normal.seq"; }
		public static string MakeSeqHardFilePath(short code) { return PATH_FOLDER_SEQ + code + "_hard.seq"; }
		public static string MakeSoundFilePath(short code) { return PATH_FOLDER_SOUND + code + ".a.bytes"; }
		public static string MakeSoundPreviewFilePath(short code) { return PATH_FOLDER_SOUND + code + "_preview.a.bytes"; }

		static IEnumerator OnOpen(CancellableSignal signal)
		{
			// 에셋 목록. 요청이 실패하면 NetworkControl 이 실패를 이 콜백에 돌려주고(context 는 null), Except 로 끝난다.
			State = STATE.Network;
			AssetContext bundle = null;
			bool answered = false;
			Platform.checkAssetBundle((handle, context) => { bundle = context; answered = true; return null != context; });
			while (!answered)
			{
				yield return null;
				if (CancellableSignal.IsCanceled(signal))
					yield break;
			}
			if (null == bundle)
			{
				State = STATE.Except;
				yield break;
			}

			// 바뀐 파일은 내려받고, 나머지는 설치된 파일을 읽는다. 모두 읽은 뒤에야 테이블을 연다.
			IsUpdating = bundle.version != InstalledAssetVersion;
			State = STATE.OpenStorage;
			var tables = new List<Table>();
			var loads = new List<WWWFile.Result>();
			foreach (var table in Tables)
			{
				AssetContext.Context file;
				if (bundle.context.TryGetValue(table.Name, out file))
				{
					tables.Add(table);
					loads.Add(WWWFile.LoadFrom_File_or_Location(WWWFile.TYPE.BINARY, table.Path, file.version.ToString(), WWWFile.Location.CreateNet(file.file), 0, WWWFile.ORDER.Auto, null));
				}
			}
			while (loads.Exists(load => !load.Value.IsDone))
			{
				Progress = 0.5f * loads.FindAll(load => load.Value.IsDone).Count / loads.Count;
				yield return null;
				if (CancellableSignal.IsCanceled(signal))
					yield break;
			}

			try
			{
				for (int i = 0; i < loads.Count; ++i)
				{
					if (!loads[i].Value.IsSucceed)
						throw new Exception(string.Format("{0}: {1}", tables[i].Name, loads[i].Value.Error ?? loads[i].Value.Except.Message));
				}
				for (int i = 0; i < loads.Count; ++i)
					tables[i].Open(Encoding.UTF8.GetString(loads[i].Value.Bytes));

				State = STATE.OpenContents;
				foreach (var open in Opens)
					open();
			}
			catch (Exception e)
			{
				Debug.LogWarning(e);
				State = STATE.Except;
				yield break;
			}

			// 컨트롤들이 등록한 파일 가운데 설치되지 않은 것을 내려받는다.
			State = STATE.Download;
			var missing = DownloadPaths.FindAll(path => !WWWFile.DownloadPathExists(path, null));
			IsDownloading = 0 < missing.Count;
			while (IsDownloading && IsRequireTryDownload)
			{
				yield return null;
				if (CancellableSignal.IsCanceled(signal))
					yield break;
			}
			var downloads = new List<WWWFile.Result>();
			foreach (var path in missing)
			{
				downloads.Add(WWWFile.LoadFrom_File_or_Location(WWWFile.TYPE.BINARY, path.FilePath(), path.Version(), WWWFile.Location.CreateNet(path.Url()), 0, WWWFile.ORDER.Auto, null));
			}
			while (downloads.Exists(download => !download.Value.IsDone))
			{
				Progress = 0.5f + 0.5f * downloads.FindAll(download => download.Value.IsDone).Count / downloads.Count;
				yield return null;
				if (CancellableSignal.IsCanceled(signal))
					yield break;
			}

			var failed = downloads.Find(download => !download.Value.IsSucceed);
			if (null != failed)
			{
				Debug.LogWarning(failed.Value.Error ?? failed.Value.Except.Message);
				State = STATE.Except;
				yield break;
			}

			IsDownloading = false;
			PlayerPrefs.SetInt(KEY_INSTALLED_ASSET_VERSION, bundle.version);
			PlayerPrefs.Save();
			Progress = 1f;
			State = STATE.Done;
		}
	}
}
