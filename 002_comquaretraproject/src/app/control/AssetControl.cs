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
			Done,
			Except,
		}

		/// <summary>
		/// 데이터 테이블이 DisposeMap 에 등록되는 태그.
		/// </summary>
		const string TAG = "Asset";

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
		/// </summary>
		public static void Open()
		{
			Close();
			IsOpened = true;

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
				DisposeMap.DisposeAllByTag(TAG);
				DownloadPaths.Clear();
			}
			State = STATE.None;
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
			var downloads = new List<WWWFile.Result>();
			foreach (var path in DownloadPaths)
			{
				if (!WWWFile.DownloadPathExists(path, null))
					downloads.Add(WWWFile.LoadFrom_File_or_Location(WWWFile.TYPE.BINARY, path.FilePath(), path.Version(), WWWFile.Location.CreateNet(path.Url()), 0, WWWFile.ORDER.Auto, null));
			}
			while (downloads.Exists(download => !download.Value.IsDone))
			{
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

			State = STATE.Done;
		}
	}
}
