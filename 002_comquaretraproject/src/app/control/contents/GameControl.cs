/*
 * Holds the game's shared static state and the rules built on it: the selected song, difficulty
 * and hidden game, per-song clear records, star totals, unlock and challenge missions, and the
 * current result set. Most values live either in static fields or in preference storage, so they
 * persist between scenes, and some also persist between sessions. Song records are read from and
 * written to Storage<short, Record>, and lock, clear and mission checks are all built on the
 * grades held there. Server calls for stage start, completion and status hand their responses back
 * through callbacks, and they refresh the challenge state as a side effect. Open resets the shared
 * state, and OpenResults or LoadResults must run before StageComplete, because StageComplete reads
 * ResultsInstance.
 */
using System.Collections.Generic;

using UnityEngine;


using com.quaretra.project.client;
using com.quaretra.project.client.command;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;


using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents.model;


namespace com.quaretra.project.app.control.contents
{
	
	
	////
	// ゲーム中に必要とする静的情報などをまとめた機能群
	//
	public static class GameControl
	{
		////
		// メンバ変数群
		//
		const string CLASSNAME = "GameControl";			// クラス名

		public const short MUSIC_AUTOSYNC = 58;			// オートシンク楽曲ID
		public static bool bDuplLogin = false;			// 二重起動時のみ、リザルトが呼ばれて、連続でゲームを起動するのを許可する。

		
		
		
		
		public static int RPBonusRevision	= 9000;			// 強制で指定してコイン獲得率を直接変動する（エアバトル対応）
		public static int RPBonus			= 275;			// コイン獲得率ボーナス
		public static int RPBonusEasy 		= 30;			// コイン獲得率ボーナス（難易度に依存するも）
		public static int RPBonusNormal		= 75;			// コイン獲得率ボーナス（難易度に依存するも）
		public static int RPBonusHard		= 150;			// コイン獲得率ボーナス（難易度に依存するも）
		public static int RPBonusAdFully	= 200;			// コイン獲得率ボーナス（一分広告）

		public static int ContinueRecoveryEnergyRate = 50;	// 到達度がコンティニュー復活時に、何％になるか


		////
		// プロパティ
		//
		
		public static bool IsOpened { get; private set; }	// オープンされているか？
		
		
		////
		// 前提パラメータを作成する
		//
		public static void Open()
		{
			// Closing first discards any selected hidden game and chapter-reward set left over
			// from an earlier session before the flag is raised again.
			Close();
			IsOpened = true;
		}
		
		////
		// 前提パラメータを破棄する
		//
		public static void Close()
		{
			// Fields are cleared only while open, so calling Close twice is harmless.
			if(IsOpened)
			{
				IsOpened = false;
				OwnChapterRewards			= null;
				SelectedHiddenGame			= null;
			}
		}
		
		
		////
		// プロパティ
		//
		
		// ゲーム起動回数
		public static int PlayCount
		{
			get
			{
				// Stored through Unity PlayerPrefs rather than UserControl.Prefs, and defaults to
				// 0 when the key is missing.
				return PlayerPrefs.GetInt("Once_PlayCount", 0);
			}
			set
			{
				PlayerPrefs.SetInt("Once_PlayCount", value);
			}
		}

		// プレイ時間
		public static long PlayTime
		{
			get
			{
				// PlayerPrefs has no long setter, so the value is kept as text; a missing or empty
				// entry reads as 0, and any other text must parse as a long.
				string sTime = PlayerPrefs.GetString("Once_PlayTime", null);
				return	!string.IsNullOrEmpty(sTime) ? long.Parse(sTime) : 0L;
			}
			set
			{
				PlayerPrefs.SetString("Once_PlayTime", value.ToString());
			}
		}
		
		
		////
		// 選択された難易度
		//
		public static Difficult SelectedDifficult
		{
			get
			{
				// A hidden game that forces a difficulty overrides the saved choice without
				// changing it.
				if(SelectedHiddenGame != null)
				{
					if(SelectedHiddenGame.ForceDifficult.HasValue)
					{
						return	SelectedHiddenGame.ForceDifficult.Value;
					}
				}
				// With nothing saved, this falls back to EASY.
				return	(Difficult) UserControl.Prefs.GetInt("cfg_dif", (int) Difficult.EASY);
			}
			set
			{
				// The setter always writes the preference, so while a forced difficulty is active,
				// reading back may not return the value just set.
				UserControl.Prefs.SetInt("cfg_dif", (int) value);
			}
		}
		
		
		////
		// 隠し要素をプレイ中か？
		//
		public static HiddenGameControl.Data SelectedHiddenGame { get; set; }
		
		
		////
		// ゲームプレイ情報の分類
		//
		public static string IngameAnalyticsCategory
		{
			get
			{
				MusicControl.Data	musicData	= SelectedMusic;
				// A null song counts as ordinary play.
				return	(musicData != null && musicData.IsHidden) ? "HiddenPlay" : "Play";
			}
		}
		
		////
		// 選択された楽曲
		//
		private static short SelectedMusicCode_;
		
		// 選択された楽曲ID
		public static short SelectedMusicCode
		{
			get
			{
				// While a hidden game is selected its song wins, so a value set here stays
				// invisible until SelectedHiddenGame is cleared.
				return	(SelectedHiddenGame != null) ? SelectedHiddenGame.MusicCode : SelectedMusicCode_;
			}
			set
			{
				SelectedMusicCode_ = value;
			}
		}
		
		// 選択された楽曲情報
		public static MusicControl.Data SelectedMusic
		{
			get
			{
				// Resolves the code through SelectedMusicCode, so the hidden-game override applies
				// here too.
				return	MusicControl.GetData(SelectedMusicCode);
			}
		}
		
		
		
		////
		// リザルトで成績を表示させてから開くとき、指定する
		//
		private static short forceSelectMusicCode_ = -1;	// 強制的に最初だけ選曲する
		
		// 強制的に最初だけ楽曲IDを設定する
		public static short ForceSelectedMusicCode
		{
			get
			{
				// -1 means no forced selection is pending.
				return	forceSelectMusicCode_;
			}
			set
			{
				forceSelectMusicCode_ = value;
			}
		}
		
		
		
		
		////
		// コンティニューした
		//
		private static bool isContinued;
		public static bool IsContinued
		{
			get
			{
				return	isContinued;
			}
			set
			{
				isContinued = value;
			}
		}
		
		
		
		////
		// スター総数を集計する
		//
		static int StarCountAll_;
		
		// スター総数を集計する
		private static void CalcStarCountAll()
		{
			// The total starts again from zero on each call, and it stays zero if the record
			// storage is not open yet.
			StarCountAll_ = 0;

			// 各楽曲の獲得スター数集計処理
			//
			if(Storage<short, Record>.IsOpened)
			{
				foreach(Record record in Storage<short, Record>.Values)
				{
					StarCountAll_ += GetRecordStarCount(record);
				}
			}
		}
		
		
		////
		// すでに受け取ったチャプター報酬か？
		//
		static HashSet<short> OwnChapterRewards;
		
		// すでに受け取ったチャプター報酬か？
		public static bool IsAlreadyOwnChapterReward(short chapterCode)
		{
			// Before any set is assigned, and again after Close, every chapter counts as not yet
			// received.
			if(OwnChapterRewards == null) return false;
			
			return	OwnChapterRewards.Contains(chapterCode);
		}
		
		
		////
		// 楽曲IDから獲得情報を返す
		//
		public static Record GetRecord(short musicCode)
		{
			return Storage<short, Record>.Find(musicCode);
		}
		
		// サーバーから受け取ったデータ同様に情報を加算する（クライアント演算のみ）
		public static bool SetRecord_ForClient(short musicCode, int score, long timeMs, ScoreGrade? easyGrade, ScoreGrade? normalGrade, ScoreGrade? hardGrade)
		{
			// Applies a play result locally in the same way a server update would, and reports
			// whether the best score was beaten or the record is brand new.
			Record is_record	= GetRecord(musicCode);
			
			bool bNewRecord		= false;
			
			
			// なにもないとき
			//
			if(is_record == null)
			{
				// A song with no record gets one built from the arguments as they are, and this
				// always counts as a new record.
				is_record				= new Record();
				is_record.highscore		= score;
				is_record.updatedAt		= timeMs;
				is_record.easyScoreGrade	= easyGrade;
				is_record.normalScoreGrade	= normalGrade;
				is_record.hardScoreGrade	= hardGrade;
				Storage<short, Record>.Add(musicCode, is_record);
				bNewRecord				= true;
			}
			else
			{
				// ハイスコア更新
				//
				if(is_record.highscore < score)
				{
					is_record.highscore		= score;
					
					// The timestamp has to move forward: an older or equal timeMs bumps the stored
					// value by one instead, for example stored 5000 and given 4000 gives 5001.
					if(is_record.updatedAt < timeMs)	is_record.updatedAt = timeMs;
					else								is_record.updatedAt++;
					
					bNewRecord			= true;
				}
				
				
				// 高評価更新
				//
				if(easyGrade != null)
				{
					if(is_record.easyScoreGrade == null || is_record.easyScoreGrade < easyGrade)
					{
						is_record.easyScoreGrade = easyGrade;
					}
				}
				
				if(normalGrade != null)
				{
					if(is_record.normalScoreGrade == null || is_record.normalScoreGrade < normalGrade)
					{
						is_record.normalScoreGrade = normalGrade;
					}
				}
				
				if(hardGrade != null)
				{
					
					if(is_record.hardScoreGrade == null || is_record.hardScoreGrade < hardGrade)
					{
						is_record.hardScoreGrade = hardGrade;
					}
				}
			}
			
			// A higher grade on its own does not set the result.
			return bNewRecord;
		}
		
		// 強制的にアンロック状態にする
		public static void SetForceUnlock_Client(short musicCode)
		{
			// Makes a record with no score or grades if the song has none yet, so the unlock flag
			// has somewhere to live.
			Record is_record	= GetRecord(musicCode);
			
			
			if(is_record == null)
			{
				is_record = new Record();
				Storage<short, Record>.Add(musicCode, is_record);
			}
			
			is_record.isForceUnlock = true;
		}

		// 評価を数値に変換する（表示用）
		public static int ParseStar(ScoreGrade grade)
		{
			// Maps by grade name, so the same star count is returned for every difficulty; any
			// other value returns 0.
			switch(grade)
			{
			case ScoreGrade.EASY_ONE_STAR:		// 星1 EASY
			case ScoreGrade.NORMAL_ONE_STAR:	// 星1 NORMAL
			case ScoreGrade.HARD_ONE_STAR:		// 星1 HARD
				return	1;
			case ScoreGrade.EASY_TWO_STAR:		// 星2 EASY
			case ScoreGrade.NORMAL_TWO_STAR:	// 星2 Normal
			case ScoreGrade.HARD_TWO_STAR:		// 星2 HARD
				return	2;
			case ScoreGrade.EASY_THREE_STAR:	// 星3 EASY
			case ScoreGrade.NORMAL_THREE_STAR:	// 星3 Normal
			case ScoreGrade.HARD_THREE_STAR:	// 星3 HARD
				return	3;
			default:
				return	0;
			}
		}

		// ドダバEASYの評価を数値に変換する（表示用）
		public static int GetMusicStarCount_Easy(short musicCode)
		{
			Record record	= GetRecord(musicCode);

			// A missing record and a missing grade both read as zero stars.
			if(record != null && record.easyScoreGrade != null)
			{
				return	ParseStar(record.easyScoreGrade.Value);
			}

			return	0;
		}

		// ドダバNORMALの評価を数値に変換する（表示用）
		public static int GetMusicStarCount_Normal(short musicCode)
		{
			Record record	= GetRecord(musicCode);
			
			if(record != null && record.normalScoreGrade != null)
			{
				return	ParseStar(record.normalScoreGrade.Value);
			}
			
			return	0;
		}
		
		// ドダバHARDの評価を数値に変換する（表示用）
		public static int GetMusicStarCount_Hard(short musicCode)
		{
			Record record	= GetRecord(musicCode);
			
			if(record != null && record.hardScoreGrade != null)
			{
				return	ParseStar(record.hardScoreGrade.Value);
			}
			
			return	0;
		}

		// 楽曲と難易度を指定して評価を数値に変換する（表示用）
		public static int GetMusicStarCount(short musicCode, Difficult difficult)
		{
			// Sends the request to the accessor for that difficulty; any other difficulty yields
			// 0.
			switch(difficult)
			{
			case Difficult.EASY:
				return	GetMusicStarCount_Easy(musicCode);
			case Difficult.NORMAL:
				return	GetMusicStarCount_Normal(musicCode);
			case Difficult.HARD:
				return	GetMusicStarCount_Hard(musicCode);
			default:
				return	0;
			}
		}
		
		// 指定した難易度の星の数からサーバーに送る引数を作成する
		public static ScoreGrade? ToScoreGrade(int starCount, Difficult difficult)
		{
			// This is the reverse of ParseStar; a star count outside 1 to 3, or a difficulty other
			// than the three handled, returns null.
			switch(difficult)
			{
			case Difficult.EASY:
				if(starCount == 1)
				{
					return	ScoreGrade.EASY_ONE_STAR;
				}
				else if(starCount == 2)
				{
					return	ScoreGrade.EASY_TWO_STAR;
				}
				else if(starCount == 3)
				{
					return	ScoreGrade.EASY_THREE_STAR;
				}
				
				break;
			case Difficult.NORMAL:
				if(starCount == 1)
				{
					return	ScoreGrade.NORMAL_ONE_STAR;
				}
				else if(starCount == 2)
				{
					return	ScoreGrade.NORMAL_TWO_STAR;
				}
				else if(starCount == 3)
				{
					return	ScoreGrade.NORMAL_THREE_STAR;
				}
				
				break;
			case Difficult.HARD:
				if(starCount == 1)
				{
					return	ScoreGrade.HARD_ONE_STAR;
				}
				else if(starCount == 2)
				{
					return	ScoreGrade.HARD_TWO_STAR;
				}
				else if(starCount == 3)
				{
					return	ScoreGrade.HARD_THREE_STAR;
				}
				
				break;
			}

			return	null;
		}

		// 指定した楽曲IDをあるだけ回して、指定した処理を行う
		public delegate short GetStarCallback(Record record);
		/// <summary>
		/// Sums whatever the callback returns for each listed song that has a record; songs without
		/// one are skipped, and the callback is never called for them.
		/// </summary>
		public static short ExtractStarCount(List<short> musicCodes, GetStarCallback callback)
		{
			short starCount		= 0;
			
			for(int i=0; i<musicCodes.Count; i++)
			{
				short musicCode	= musicCodes[i];
				
				Record record	= GameControl.GetRecord(musicCode);
				
				if(record != null)
				{
					starCount	+= callback(record);
				}
			}

			return	starCount;
		}
		
		// 指定した楽曲IDをあるだけ回して、指定した処理を行う
		public static short ExtractStarCount(Ext.Collection.AntiGC.FastArray<MusicControl.Data> musics, GetStarCallback callback)
		{
			short starCount		= 0;
			
			for(int i=0; i<musics.Count; i++)
			{
				// Same walk as the list overload, but the song codes come from the music data
				// entries.
				short musicCode	= musics[i].Code;
				
				Record record	= GameControl.GetRecord(musicCode);
				
				if(record != null)
				{
					starCount	+= callback(record);
				}
			}
			
			return	starCount;
		}
		
		// 獲得情報から星の総数を取得する
		public static short GetRecordStarCount(Record record)
		{
			short starCount		= 0;
			
			if(record != null)
			{
				// Counts stars from the grade's underlying numeric value rather than through
				// ParseStar: easy adds value plus one, for example 2 gives 3.
				if(record.easyScoreGrade != null)	starCount += (short) ((short) record.easyScoreGrade.Value + 1);
				
				// Normal adds value minus two, for example 5 gives 3.
				if(record.normalScoreGrade != null)	starCount += (short) ((short) record.normalScoreGrade.Value - 3 + 1);
				
				// Hard adds value minus five, for example 8 gives 3; all three grades add
				// together, so a record can total up to three difficulties' worth.
				if(record.hardScoreGrade != null)	starCount += (short) ((short) record.hardScoreGrade.Value - 6 + 1);
			}
			
			return	starCount;
		}
		
		// 獲得情報から星の総数を取得する
		public static short GetRecordStarCountByDifficult(Record record, Difficult difficult)
		{
			// Uses the same arithmetic as GetRecordStarCount, but for one difficulty only.
			if(record == null) return 0;
			
			if(difficult == Difficult.EASY)
			{
				return	(record.easyScoreGrade != null) ? (short) ((short) record.easyScoreGrade.Value + 1) : (short) 0;
			}
			else if(difficult == Difficult.NORMAL)
			{
				return	(record.normalScoreGrade != null) ? (short) ((short) record.normalScoreGrade.Value - 3 + 1) : (short) 0;
			}
			else
			{
				// Any difficulty other than EASY or NORMAL lands in the hard branch.
				return	(record.hardScoreGrade != null) ? (short) ((short) record.hardScoreGrade.Value - 6 + 1) : (short) 0;
			}
		}


		////
		// 遊び方に依存する制限情報
		//
		public static PLAYMODE_TYPE PlayMode { get; set; }

		public enum PLAYMODE_TYPE
		{
			/// <summary>
			/// Values are listed explicitly as 0, 1 and 2.
			/// </summary>
			Game		= 0x00000000,		// 通常
			AutoSync	= 0x00000001,		// オートシンク
			HiddenGame	= 0x00000002,		// 隠し
		}

		
		
		
		
		
		////
		// リーダーカード選出を行う
		//
		public static InventoryControl.CardItem CalcLeaderCard(int totalScore, InventoryControl.CardItem leaderCardNew)
		{
			// With no weekly ranking, or no card on it, the newly chosen card is returned
			// unchanged, even if that card is null.
			LeagueControl.WeeklyRanking weeklyRanking	= LeagueControl.MyRanking;
			
			if(weeklyRanking == null)
			{
				return	leaderCardNew;
			}
			
			if(weeklyRanking.CardItem == null)
			{
				return	leaderCardNew;
			}


			InventoryControl.CardItem leaderCardOld		= weeklyRanking.CardItem;
			
			// 指定したカードがあればそれ
			// 指定したカードがなければ、前回指定したカード
			//
			if(leaderCardNew == null)
			{
				// With no new card, the card already on the ranking is kept.
				return	leaderCardOld;
			}
			
			// -1 stands in when there is no top record, so any non-negative score picks the new
			// card.
			int leaderRecordMax			= weeklyRanking.TopRecord != null ? weeklyRanking.TopRecord.Score : -1;		// 一番高いリーダーカード設定状態の数値
			
			// 一番スコアが高くなった場合は、現在のカードに上書きする
			//
			return	(leaderRecordMax <= totalScore) ? leaderCardNew : leaderCardOld;
		}
		
		
		
		
		
		
		
		/// <summary>
		/// Extension method that builds a new LeaderCard from a card, copying only its grade, ID
		/// and level.
		/// </summary>
		public static LeaderCard ToLeaderCard(this Card card)
		{
			LeaderCard newCard	= new LeaderCard();
			
			newCard.grade		= card.grade;
			newCard.cardID		= card.cardID;
			newCard.level		= card.level;

			return	newCard;
		}
		
		
		
		////
		// リザルト中の結果情報
		//
		public class Results
		{
			public bool IsStageClear;
			public bool IsForceClear;
			public bool IsNewRecord;
			public bool IsMissionCompleted;
			public bool IsChallengeMode;	// チャレンジモードでやった
			public int MissCount;
			public int GoodCount;
			public int PerfectCount;
			public int SPerfectCount;
			public int NoneCount;
			public int LongExceptCount;
			public int NoteCount;
			public int IngameScore;
			public int MusicStatScore;
			public int TotalScore;
			public int MaxCombo;
			public int GemNormal;
			public int GemSpecial;
			/// <summary>
			/// -1 means no event gem type was earned in that slot.
			/// </summary>
			public short GemEvent1Code = -1;
			public int GemEvent1;
			public short GemEvent2Code = -1;
			public int GemEvent2;
			public InventoryControl.CardItem LeaderCard;
			/// <summary>
			/// Each list starts empty with room for 32 entries.
			/// </summary>
			public List<CardScore> CardScoresWithOrderIndex = new List<CardScore>(32);
			public List<CardScore> CardScoresWithScore = new List<CardScore>(32);
			public List<CardScore> CardScoresWithExistsCard = new List<CardScore>(32);
			
			public int StarCount;
			
			public int GameMoney;
			public int GameMoneyLevelBonus;
		}
		public static Results ResultsInstance { get; private set; }
		public static Results OpenResults()
		{
			// 二重でバトルが開始された時の予防線
			CloseResults();
			// Any earlier result set is dropped first, so only one is ever live.
			return ResultsInstance = new Results();
		}
		public static void CloseResults()
		{
			if(ResultsInstance != null)
			{
				ResultsInstance = null;
			}
		}
		public static void SaveResults()
		{
			if(ResultsInstance != null)
			{
				// The whole result set, including the card score lists, is saved as Newtonsoft
				// JSON in the user preferences.
				string json = Newtonsoft.Json.JsonConvert.SerializeObject(ResultsInstance);
				UserControl.Prefs.SetString("cvddsgdf", json);
			}
		}
		public static void LoadResults()
		{
			// Clearing first means a missing or empty saved entry leaves ResultsInstance null
			// instead of stale.
			CloseResults();
			
			string json = UserControl.Prefs.GetString("cvddsgdf", null);
			if(!string.IsNullOrEmpty(json))
			{
				ResultsInstance = Newtonsoft.Json.JsonConvert.DeserializeObject<Results>(json);
			}
		}


		////
		// 指定した楽曲が既にアンロック状態か取得する
		//
		public static bool IsUnlock(MusicControl.Data musicData)
		{
			if(musicData != null)
			{
				Record record	= GetRecord(musicData.Code);
				
				if(record != null)
				{
					// Only the forced-unlock flag counts here; a record with grades but no flag
					// still reads as locked.
					return	record.isForceUnlock;
				}
			}

			return	false;
		}


		////
		// 楽曲単位の情報を取得する
		//
		public static bool ContainsGradeByDifficult(short musicCode, Difficult difficult, bool clearLowDiffcult)
		{
			Record	record	= GetRecord(musicCode);

			if(record != null)
			{
				// With clearLowDiffcult set, a grade on a harder level also satisfies an easier
				// one, so a hard-only grade counts for EASY, NORMAL and HARD.
				if(clearLowDiffcult)
				{
					switch(difficult)
					{
					case Difficult.EASY:
						return	(record.easyScoreGrade != null || record.normalScoreGrade != null || record.hardScoreGrade != null);
					case Difficult.NORMAL:
						return	(record.normalScoreGrade != null || record.hardScoreGrade != null);
					case Difficult.HARD:
						return	(record.hardScoreGrade != null);
					}
				}
				else
				{
					switch(difficult)
					{
					case Difficult.EASY:
						return	(record.easyScoreGrade != null);
					case Difficult.NORMAL:
						return	(record.normalScoreGrade != null);
					case Difficult.HARD:
						return	(record.hardScoreGrade != null);
					}
				}
			}
			
			return	false;
		}
		
		public static bool ContainsGrade(short musicCode, Difficult difficult)
		{
			Record	record	= GetRecord(musicCode);
			
			if(record != null)
			{
				// Always applies the relaxed rule, like ContainsGradeByDifficult with
				// clearLowDiffcult set to true.
				switch(difficult)
				{
				case Difficult.EASY:
					return	(record.easyScoreGrade != null || record.normalScoreGrade != null || record.hardScoreGrade != null);
				case Difficult.NORMAL:
					return	(record.normalScoreGrade != null || record.hardScoreGrade != null);
				case Difficult.HARD:
					return	(record.hardScoreGrade != null);
				}
			}
			
			return	false;
		}

		// 指定した曲・難易度がクリア済か
		public static bool IsCleared(MusicControl.Data md, Difficult difficult)
		{
			// ロックされていない曲はすべてクリア済とする
			//
			if(md.IsLocked == false)
			{
				return	true;
			}
			
			if(GameControl.ContainsGrade(md.Code, difficult))
			{
				return	true;
			}
			
			// 同じ曲のリンク先の曲との間で条件を緩和する
			//
			MusicControl.Data linkMusic	= md.Link;

			if(linkMusic != null)
			{
				if(linkMusic.IsLocked == false)
				{
					return	true;
				}

				if(GameControl.ContainsGrade(linkMusic.Code, difficult))
				{
					return	true;
				}
			}

			return	false;
		}
		
		// 指定した曲・難易度がロックされているか
		public static bool IsLocked(MusicControl.Data md, Difficult difficult)
		{
			return !IsCleared(md, difficult);
		}
		
		// 指定した曲・難易度が挑戦可能か（解禁されていない曲でも、解禁ミッション対象なら挑戦を許可する）
		public static bool IsCanPlay(MusicControl.Data md, Difficult difficult)
		{
			// すでにクリア済
			if(IsCleared(md, difficult))
			{
				return	true;
			}
			
			// 未攻略楽曲
			if(GameControl.UnlockMission.IsMision(md, difficult))
			{
				return	true;
			}

			return	false;
		}




		////
		// 各種評価値を割合で取得する
		//
		public static int CalcMusicStarCountByMissRate(float missPercent)
		{
			// Checked from three stars downward, so the first threshold that missPercent does not
			// exceed wins; with thresholds 0.05, 0.1 and 0.2, a miss rate of 0.08 gives 2 stars.
			if(StarRateThree >= missPercent)
			{
				return	3;
			}
			if(StarRateTwo >= missPercent)
			{
				return	2;
			}
			if(StarRateOne >= missPercent)
			{
				return	1;
			}
			return	0;
		}

		/// <summary>
		/// All thresholds start at zero, so until they are assigned, only a miss rate of zero or
		/// less earns stars, and that earns three.
		/// </summary>
		public static float	StarRateOne		= 0.0f;
		public static float	StarRateTwo		= 0.0f;
		public static float	StarRateThree	= 0.0f;

		
		
		////
		// スコア目標を取得する
		//
		public static int GetGoalsValue(MusicControl.Data md, Difficult difficult)
		{
			// Returns -2 for an unlock mission, the stored target score for a challenge mission,
			// and -1 when neither applies; the unlock check runs first.
			if(GameControl.UnlockMission.IsMision(md, difficult))
			{
				return	-2;
			}
			
			if(GameControl.ChallengeMission.IsMision(md, difficult))
			{
				return	GameControl.ChallengeMission.TargetScore;
			}
			
			return	-1;
		}
		
		
		////
		// ステージ失敗回数を記録する（評価獲得済ならリセット）
		//
		public static void StageFailed(short musicCode, Difficult difficult)
		{
			int failedCount;
			
			// A grade held at this exact difficulty resets the count to zero; otherwise the stored
			// count goes up by one.
			if(ContainsGradeByDifficult(musicCode, difficult, false))
			{
				failedCount	= 0;
			}
			else
			{
				failedCount	= GetStageFailedCount(musicCode, difficult) + 1;
			}
			
			// The key combines the song code with the difficulty's enum name, so each song and
			// difficulty pair has its own counter.
			UserControl.Prefs.SetInt(string.Format("fij4tu8grej{0}.{1}", musicCode, difficult), failedCount);
		}
		
		// ステージ失敗回数を取得する
		public static int GetStageFailedCount(short musicCode, Difficult difficult)
		{
			return	UserControl.Prefs.GetInt(string.Format("fij4tu8grej{0}.{1}", musicCode, difficult), 0);
		}
		
		public static class UnlockMission
		{
			/// <summary>
			/// Maps each difficulty to the next song to unlock, with -1 meaning none; it is empty
			/// until Update runs.
			/// </summary>
			static Dictionary<Difficult, short> MusicCode = new Dictionary<Difficult, short>();
			
			public static void Update()
			{
				// Clearing first is required because Dictionary.Add throws on a key that already
				// exists.
				MusicCode.Clear();
				
				// Walks the difficulties from EASY to HARD through their enum values.
				for(Difficult difficult = Difficult.EASY; difficult <= Difficult.HARD; difficult++)
				{
					// 結果から次楽曲の情報を得る
					//
					short nextMusicCode = -1;
					
					for(int i=0; i<MusicControl.DisplayList.Count; i++)
					{
						MusicControl.Data data = MusicControl.DisplayList[i];
						
						// The target is the first song in display order that is locked and not
						// cleared at this difficulty.
						if(data.IsLocked == false)
						{
							continue;
						}
						
						if(GameControl.IsCleared(data, difficult))
						{
							continue;
						}
						
						// ここで該当曲
						nextMusicCode = data.Code;
						
						break;
					}
					
					MusicCode.Add(difficult, nextMusicCode);
				}
			}

			// この楽曲単位の判定でした
			public static bool IsMision(MusicControl.Data musicData, Difficult difficult)
			{
				if(MusicCode != null)
				{
					short nextMusicCode = GetMusicCode(difficult);
					
					if(-1 < nextMusicCode)
					{
						// The mission matches either the target song itself or a song whose Link
						// is the target.
						if(musicData.Code == nextMusicCode)
						{
							return true;
						}
						
						MusicControl.Data linkData = musicData.Link;
						
						if(linkData != null && linkData.Code == nextMusicCode)
						{
							return true;
						}
					}
				}

				return	false;
			}

			public static short GetMusicCode(Difficult difficult)
			{
				short musicCode;
				
				if(MusicCode != null && MusicCode.TryGetValue(difficult, out musicCode))
				{
					return musicCode;
				}
				
				return -1;
			}
		}
		
		public static class ChallengeMission
		{
			public static bool isSucceed;

			// 最大値
			public static int MaxCount = 3;

			public static bool IsMision(MusicControl.Data md, Difficult difficult)
			{
				// 解禁ミッションのほうが優先される
				if(-1 < GameControl.UnlockMission.GetMusicCode(difficult))
				{
					return false;
				}
				
				// Clear stores -1 here, which disables the mission; a count of 0 still passes this
				// check.
				if(TryCount < 0)
				{
					return false;
				}
				// Only the song is compared; the difficulty only matters through the unlock check
				// above.
				return (md.Code == MusicCode);
			}

			public static int BeforeCount
			{
				get
				{
					return	UserControl.Prefs.GetInt("velranex_challenge_beforecount", 0);
				}
				private set
				{
					UserControl.Prefs.SetInt("velranex_challenge_beforecount", value);
				}
			}
			
			public static int TargetScore
			{
				get
				{
					return	UserControl.Prefs.GetInt("velranex_challenge_targetscore", 0);
				}
				private set
				{
					UserControl.Prefs.SetInt("velranex_challenge_targetscore", value);
				}
			}
			
			public static short MusicCode
			{
				get
				{
					return	(short) UserControl.Prefs.GetInt("velranex_challenge_musiccode", 0);
				}
				private set
				{
					UserControl.Prefs.SetInt("velranex_challenge_musiccode", value);
				}
			}

			public static int TryCount
			{
				get
				{
					return	UserControl.Prefs.GetInt("dfgfdgdffdgfdg", 0);
				}
				set
				{
					UserControl.Prefs.SetInt("dfgfdgdffdgfdg", value);
				}
			}
			
			public static bool IsSucceed
			{
				get
				{
					return	isSucceed;
				}
				set
				{
					isSucceed = value;
				}
			}

			public static void Set(Challenge challenge)
			{
				if(challenge != null)
				{
					// Counters reset only when the challenge song changes, so receiving the same
					// challenge again keeps the remaining tries.
					if(MusicCode != challenge.musicID)
					{
						MusicCode		= challenge.musicID;
						TargetScore		= challenge.achieveReference;
						
						TryCount			= 3;
						BeforeCount			= 3;
						MaxCount			= 3;
					}
				}
				else
				{
					// A null challenge from the server wipes the stored mission.
					Clear();
				}
			}
			
			public static void Clear()
			{
				// Unlike Set, this leaves BeforeCount and MaxCount unchanged.
				MusicCode				= -1;
				TargetScore				= -1;
				TryCount				= -1;
			}

			public static void GiveUp(System.Action callback = null)
			{
				// BeforeCount keeps the count from before this give-up, for example tries 3 become
				// 2 with BeforeCount 3.
				if(0 < TryCount)
				{
					BeforeCount			= TryCount;
					TryCount				= TryCount - 1;
				}
				
				// When tries run out, for example 1 becomes 0, the server is told; the mission is
				// cleared and the callback runs only if that call succeeds, and on failure the
				// callback is not called.
				if(TryCount < 1)
				{
					// サーバーに諦める報告をする
					Game.giveUpChallenge
					(
						(Client.NetworkHandler handle) =>
						{
							if(handle.isSucceed)
							{
								Clear();
								if(callback != null) callback();
							}
						}
					);
				}
				else
				{
					// While tries remain, the callback runs at once with no server call.
					if(callback != null) callback();
				}
			}
		}





		////
		// UNITY ゲームスタート
		//
		public static void StageStart(System.Action<API_RESULT> callback, bool useHeaphone)
		{
			Game.stageStart
			(
				(Client.NetworkHandler handle, Challenge challenge) =>
				{
					if(handle.isSucceed)
					{
						// Counters and challenge state are updated only after the server accepts
						// the start.
						LoginControl.GamePlayCount++;
						
						GameControl.ChallengeMission.Set(challenge);
						
						// Every new stage starts without a continue.
						IsContinued			= false;
						
						
						
						if(useHeaphone)
						{
							UserControl.UseHeadphone(true);
							
							MusicControl.Data musicData = SelectedMusic;
							if(musicData != null)
							{
								// The analytics event is split by whether this play is the
								// challenge mission, using the challenge just set above.
								bool bChallenge = GameControl.ChallengeMission.IsMision(musicData, GameControl.SelectedDifficult);
								if(bChallenge)
								{
									TapjoyControl.TrackEvent("01_economy", "08_useHeadphone", musicData.AnalyticsData, musicData.Group.AnalyticsData, "quantity", 1, "playChallenge", 1);
								}
								else
								{
									TapjoyControl.TrackEvent("01_economy", "08_useHeadphone", musicData.AnalyticsData, musicData.Group.AnalyticsData, "quantity", 1, "playNormal", 1);
								}
							}
						}
						
						if(callback != null) callback(API_RESULT.Ok);
					}
					else
					{
						switch(handle.code)
						{
						// This one server code is reported as Leave; any other failure becomes
						// Except.
						case -6002:
							if(callback != null) callback(API_RESULT.Leave);
							break;
						default:
							if(callback != null) callback(API_RESULT.Except);
							break;
						}
					}
				}
				,
				SelectedMusicCode,
				(short) SelectedDifficult
			);
		}


		////
		// UNITY ゲーム完了
		//
		public delegate void StageCompleteCallback(API_RESULT result, List<ProvideControl.Data> list, int count);
		public static void StageComplete(StageCompleteCallback callback)
		{
			// Requires a live result set from OpenResults or LoadResults; the values below are
			// read from it when the request is built.
			Results results = GameControl.ResultsInstance;

			Game.stageComplete
			(
				(Client.NetworkHandler handle, List<RecentProvide> list, int count) =>
				{
					if(handle.isSucceed)
					{
						List<ProvideControl.Data> provides = ProvideControl.CreateList(list);
						// Card registration must finish before the caller hears of success, so the
						// reward list is passed on to the second step.
						StageComplete_Step2(provides, count, callback);
					}
					else
					{
						switch(handle.code)
						{
						default:
							// Every failure code maps to Except, with no reward list and a count
							// of 0.
							if(callback != null) callback(API_RESULT.Except, null, 0);
							break;
						}
					}
				}
				,
				results.TotalScore,
				(short) results.MissCount,
				(short) results.GoodCount,
				(short) results.PerfectCount,
				(short) results.SPerfectCount,
				(short) results.MaxCombo,
				(results.LeaderCard != null) ? results.LeaderCard.ObjectID : 0,
				results.IsChallengeMode
			);
		}

		// カード情報の登録だけ
		private static void StageComplete_Step2(List<ProvideControl.Data> provideList, int count, StageCompleteCallback callback)
		{
			CardBookControl.RegistWithProvideList
			(
				provideList,
				(API_RESULT result) =>
				{
					switch(result)
					{
					// Invalid is treated the same as Ok, so the caller still receives the reward
					// list and count.
					case API_RESULT.Ok:
					case API_RESULT.Invalid:
						if(callback != null) callback(API_RESULT.Ok, provideList, count);
						break;
					default:
						if(callback != null) callback(API_RESULT.Except, null, 0);
						break;
					}
				}
				,
				string.Empty,
				false
			);
		}

		
		////
		// UNITY ステージ状態更新
		//
		public static void GetStageStatus(System.Action<API_RESULT> callback)
		{
			Game.getStageStatus
			(
				(Client.NetworkHandler handle, Challenge challenge) =>
				{
					if(handle.isSucceed)
					{
						// Recomputes the star total from local records before the challenge state
						// is refreshed from the response.
						CalcStarCountAll();							// 獲得スター再計算

						GameControl.ChallengeMission.Set(challenge);
						
						if(callback != null) callback(API_RESULT.Ok);
					}
					else
					{
						switch(handle.code)
						{
						default:
							if(callback != null) callback(API_RESULT.Except);
							break;
						}						
					}
				}
			);
		}
	}
}
