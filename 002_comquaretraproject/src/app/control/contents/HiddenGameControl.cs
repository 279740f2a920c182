/*
 * Builds a code-keyed table of hidden-game entries from the HiddenGameData storage, queues the
 * music, sequence and loading-image assets those entries need for download, and on the result
 * scene picks one entry whose random roll, valid term and parsed conditions all pass. Open must
 * run before Find or GetHiddenGame, because both read Map without a null check and Close sets it
 * to null. Each Data turns its condition script into Condition objects through the
 * ConditionFactory table, keyed by keyword. A condition whose keyword is unknown or whose value
 * fails to parse is dropped without notice. Every shown condition reads global game state
 * (selected music, results, challenge mission) rather than the Data passed to Test.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using Ext.Collection.AntiGC;
using Ext.Unity3D.Cdn;
using static Ext.Unity3D.Cdn.WWWFile;
using com.quaretra.project.app.control.contents.model;
using com.quaretra.project.app.util;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;

namespace com.quaretra.project.app.control.contents {
	public static class HiddenGameControl {

		private const string CLASSNAME = "HiddenGameControl";

		public static bool IsOpened { get; private set; }
		public static Dictionary<short, Data> Map { get; private set; }
		/// <summary>
		/// When false, GetHiddenGame returns null without looking at Map.
		/// </summary>
		public static bool IsEnabled = true;
		
		public static void Open () {
			Close ();
			IsOpened = true;
			// Capacity comes from the storage count, so Map does not regrow while it is filled.
			Map = new Dictionary<short, Data> (Storage<short, HiddenGameData>.Count);
			// Music codes whose image and sound are already queued, so each music's shared assets
			// are queued once.
			var openedMusicCodes = new HashSet<short> ();
			// Music-and-difficulty keys whose sequences are already queued; for music 12 the key
			// is "12:" when ForceDifficult is null, because a null nullable concatenates as an
			// empty string, and "12:" plus the difficulty name otherwise.
			var openedSeqKeys = new HashSet<string> ();
			var node = Storage<short, HiddenGameData>.First;
			while (node != null) {
				KeyValuePair<short, HiddenGameData> pair = node.Value;
				// The cursor advances before the pair is used, so the loop ends when Next is null.
				node = node.Next;
				Data data = new Data (pair.Value);
				// Add throws if the storage yields the same code twice; an entry is kept in Map
				// even when the asset steps below are skipped.
				Map.Add (pair.Key, data);
				//---
				bool musicOpened = openedMusicCodes.Contains (data.MusicCode);
				// A repeated music-and-difficulty pair skips all asset queuing, since the earlier
				// entry already queued the same files.
				if (!openedSeqKeys.Add (data.MusicCode + ":" + data.ForceDifficult)) {
					continue;
				}
				openedMusicCodes.Add (data.MusicCode);
				//---
				MusicControl.Data musicData = MusicControl.GetData (data.MusicCode);
				// An entry whose music is unknown stays in Map with no music assets queued, and
				// GetHiddenGame later skips it.
				if (musicData != null) {
					if (!musicOpened) {
						AssetControl.AddDownloadPath (musicData.ImagePath);
						AssetControl.AddDownloadPath (musicData.SoundDownloadPath);
					}
					// With no forced difficulty, the entry can be played at any difficulty, so all
					// three sequence files are queued.
					if (data.ForceDifficult == null) {
						AssetControl.AddDownloadPath (musicData.SeqDownloadPathEasy);
						AssetControl.AddDownloadPath (musicData.SeqDownloadPathNormal);
						AssetControl.AddDownloadPath (musicData.SeqDownloadPathHard);
					} else {
						// A Difficult value other than these three queues no sequence.
						switch (data.ForceDifficult.Value) {
						case Difficult.EASY:
							AssetControl.AddDownloadPath (musicData.SeqDownloadPathEasy);
							break;
						case Difficult.NORMAL:
							AssetControl.AddDownloadPath (musicData.SeqDownloadPathNormal);
							break;
						case Difficult.HARD:
							AssetControl.AddDownloadPath (musicData.SeqDownloadPathHard);
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Repeated calls do nothing; assets already added with AssetControl.AddDownloadPath are
		/// not removed.
		/// </summary>
		public static void Close () {
			if (IsOpened) {
				IsOpened = false;
				Map = null;
			}
		}
		
		/// <summary>
		/// Returns null for an unknown code; Open must have run first.
		/// </summary>
		public static Data Find (short code) {
			Data first;
			if (Map.TryGetValue (code, out first)) {
				return first;
			}
			return null;
		}
		
		/// <summary>
		/// Returns the first entry, in Map's enumeration order, that passes every check, so when
		/// several qualify the earlier one wins; each entry rolls its own random number, so the
		/// same results can give different picks.
		/// </summary>
		public static Data GetHiddenGame () {
			if (IsEnabled && SceneControl.SceneId == SceneControl.SCENE_TYPE.Result) {
				var enumerator = Map.GetEnumerator ();
				while (enumerator.MoveNext()) {
					// Stays true unless a condition fails.
					bool vaildate = true;
					Data data = enumerator.Current.Value;
					//1)
					if (data == GameControl.SelectedHiddenGame) {
						continue;
					}
					MusicControl.Data musicData = MusicControl.GetData (data.MusicCode);
					if (musicData == null) {
						continue;
					}
					//2)
					float rate = data.Rate;
					// A rate of 0 means the entry is never offered.
					if (rate == 0.0f) {
						continue;
					}
					// UnityEngine.Random.value is in [0, 1]; the entry passes when the roll is at
					// most its rate, so a rate of 0.25 passes about one roll in four and a rate of
					// 1 always passes.
					float rndValue = UnityEngine.Random.value;
					if (rate < rndValue) {
						continue;
					}
					//3)
					Term validDate = data.ValidDate;
					// The term is tested against TimeControl.RealTime.
					DateTime dt = TimeControl.RealTime;
					if (!validDate.Contains (dt)) {
						continue;
					}
					FastArray<Condition> conditions = data.Conditions;
					// All conditions must pass; an entry with no conditions passes this step.
					for (int i = 0, count = conditions.Count; i < count; i++) {
						Condition condition = conditions [i];
						if (!condition.Test(data)) {
							vaildate = false;
							break;
						}
					}
					if (vaildate) {
						return data;
					}
				}
			}
			return null;
		}
		
		//-----------------------------------------------------------------------------
		
		public class Data {
			/// <summary>
			/// Each keyword/value pair from the script goes through ConditionFactory.
			/// </summary>
			public Data (HiddenGameData model) {
				this.model = model;
				var parseData = SimpleScriptParser.Parse (this.model.conditionScript);
				Conditions = new FastArray<Condition> (parseData.Count);
				for (int i = 0, count = parseData.Count; i < count; ++i) {
					var _data = parseData [i];
					// The catch covers both an unknown keyword and a value that a condition
					// constructor fails to parse, so a bad condition is dropped and the entry
					// becomes less restrictive instead of failing to load.
					try {
						ConditionMaker maker;
						if (ConditionFactory.TryGetValue (_data.keyword, out maker)) {
							Condition c = maker.Invoke (_data.value);
							Conditions.Add (c);
						} else {
							throw new Exception ("HIDDENGAME_NOT_FOUND_CONDITION:" + _data.keyword);
						}
					} catch (Exception) {
					}
				}
				//--- asset
				LoadingImagePath = AssetPathControl.ToImagePath(
									this.model.loadingImage, 
									AssetPathControl.PATH_FOLDER_IMAGE_HIDDEN, 
									Code.ToString());
				// Every entry queues its loading image here, including entries whose music assets
				// Open skips.
				AssetControl.AddDownloadPath (LoadingImagePath);
			}
			//---
			private HiddenGameData model;
			public short Code {
				get {
					return model.code;
				}
			}
			public short MusicCode {
				get {
					return model.musicCode;
				}
			}
			public DownloadPath LoadingImagePath { get; private set; }
			public Difficult? ForceDifficult {
				get {
					return model.forceDifficult;
				}
			}
			public float Rate {
				get {
					return model.rate;
				}
			}
			public Term ValidDate {
				get {
					// A new Term is built from the model on each read.
					return TypeUtility.ToTerm (model, 5, -5);
				}
			}
			public FastArray<Condition> Conditions { get; private set; }
			//-------------------------------------------------------------------------
			
			public override string ToString () {
				return model.ToString ();
			}
		}
		
		//-----------------------------------------------------------------------------
		private delegate Condition ConditionMaker (string value);
		
		/// <summary>
		/// Names match the ConditionFactory keys; each subclass sets its own value in its
		/// constructor.
		/// </summary>
		public enum CONDITION_TYPE {
			ComposerContains,
			ComposerEqual,
			ChallengeMission,
			ChallengeCountMinMax,
			CardGradeMinMax,
			JudgementMissMinMax,
			JudgementGoodMinMax,
			JudgementPerfectMinMax,
			JudgementSPerfectMinMax,
			ScoreMinMax,
			MaxComboMinMax,
			Groups,
			Musics,
		}
		
		/// <summary>
		/// Keys are the keywords in a condition script and are matched case-sensitively; a new
		/// condition needs both a subclass and an entry here, or its keyword is dropped by Data.
		/// </summary>
		static Dictionary<string, ConditionMaker> ConditionFactory = new Dictionary<string, ConditionMaker> () {
			{"ComposerContains",		(string value)=>{return new Condition_ComposerContains (value);}},
			{"ComposerEqual",			(string value)=>{return new Condition_ComposerEqual (value);}},
			{"ChallengeMission",		(string value)=>{return new Condition_ChallengeMission (value);}},
			{"ChallengeCountMinMax",	(string value)=>{return new Condition_ChallengeCountMinMax (value);}},
			/*result*/
			{"CardGradeMinMax",			(string value)=>{return new Condition_CardGradeMinMax (value);}},
			{"JudgementMissMinMax",		(string value)=>{return new Condition_JudgementMissMinMax (value);}},
			{"JudgementGoodMinMax",		(string value)=>{return new Condition_JudgementGoodMinMax (value);}},
			{"JudgementPerfectMinMax",	(string value)=>{return new Condition_JudgementPerfectMinMax (value);}},
			{"JudgementSPerfectMinMax",	(string value)=>{return new Condition_JudgementSPerfectMinMax (value);}},
			{"ScoreMinMax",				(string value)=>{return new Condition_ScoreMinMax (value);}},
			{"MaxComboMinMax",			(string value)=>{return new Condition_MaxComboMinMax (value);}},
			{"Groups",					(string value)=>{return new Condition_Groups (value);}},
			{"Musics",					(string value)=>{return new Condition_Musics (value);}},
		};
		
		//-----------------------------------------------------------------------------
		public abstract class Condition {
			/// <summary>
			/// Set by each subclass constructor; among the shown members only ToString reads it.
			/// </summary>
			public CONDITION_TYPE Type { get; set; }
			//--- 
			protected Condition () {
			}
			//--- abstract ---------------------------------------------------
			public abstract bool Test (Data data);
		}
		
		//-----------------------------------------------------------------------------
		
		abstract class ConditionBoolValue : Condition {
			/// <summary>
			/// bool.Parse accepts "true" or "false" in any letter case and throws otherwise; the
			/// throw is caught by Data.
			/// </summary>
			public ConditionBoolValue (string value) {
				this.Value = bool.Parse (value);
			}
			//---
			public bool Value { get; private set; }
			//---
			public override string ToString () {
				return string.Format ("{{Type:{0}, Value:{1}}}", 
				                      this.Type, this.Value);
			}
		}
		
		//-----------------------------------------------------------------------------
		
		abstract class ConditionStringValue : Condition {
			public ConditionStringValue (string value) {
				this.Value = value;
			}
			//---
			public string Value { get; private set; }
			//---
			public override string ToString () {
				return string.Format ("{{Type:{0}, Value:{1}}}", 
				                      this.Type, this.Value);
			}
		}

		//-----------------------------------------------------------------------------

		abstract class ConditionMinMax : Condition {
			/// <summary>
			/// Expects "min,max", e.g. "0,10" gives Min 0 and Max 10; a value without a comma
			/// throws, and values after the second are ignored.
			/// </summary>
			public ConditionMinMax (string value) {
				var values = value.Split (new char[] {','});
				this.Min = int.Parse (values [0]);
				this.Max = int.Parse (values [1]);
			}
			//---
			public int Min { get; private set; }
			public int Max { get; private set; }
			//---
			public bool Contains (float value) {
				// Both ends are inclusive: with Min 3 and Max 5, 5 passes and 6 fails.
				return (this.Min <= value) && (value <= this.Max);
			}
			//---
			public override string ToString () {
				return string.Format ("{{Type:{0}, Min:{1}, Max:{2}}}", 
				                      this.Type, this.Min, this.Max);
			}
		}
		
		//-----------------------------------------------------------------------------
		
		abstract class ConditionMinMaxF : Condition {
			/// <summary>
			/// Same "min,max" form as ConditionMinMax but parsed as floats with the current
			/// culture's number format.
			/// </summary>
			public ConditionMinMaxF (string value) {
				var values = value.Split (new char[] {','});
				this.Min = float.Parse (values [0]);
				this.Max = float.Parse (values [1]);
			}
			//---
			public float Min { get; private set; }
			public float Max { get; private set; }
			//---
			public bool Contains (int value) {
				// Both ends are inclusive, as in ConditionMinMax.
				return (this.Min <= value) && (value <= this.Max);
			}
			//---
			public override string ToString () {
				return string.Format ("{{Type:{0}, Min:{1}, Max:{2}}}", 
				                      this.Type, this.Min, this.Max);
			}
		}
		
		//-----------------------------------------------------------------------------
		
		abstract class ConditionShorts : Condition {
			/// <summary>
			/// Expects a comma list, e.g. "3,7,12" gives { 3, 7, 12 }; any part that is not a short
			/// throws.
			/// </summary>
			public ConditionShorts (string value) {
				string[] values = value.Split (new char[] {','});
				this.Values = new short[values.Length];
				for (int i = 0; i < this.Values.Length; i++) {
					this.Values [i] = short.Parse (values [i]);
				}
			}
			//---
			public short[] Values { get; private set; }
			//---
			public bool Contains (short value) {
				// Linear scan; true on the first match.
				for (int i = 0; i < this.Values.Length; i++) {
					if (this.Values[i].Equals (value)) {
						return true;
					}
				}
				return false;
			}
			//---
			public override string ToString () {
				// Leaves a trailing comma, e.g. "3,7,12,".
				StringBuilder sb = new StringBuilder (this.Values.Length * 4);
				for (int i = 0; i < this.Values.Length; i++) {
					sb.Append (this.Values [i]).Append (',');
				}
				return string.Format ("{{Type:{0}, Values:{1}}}", 
				                      this.Type, sb.ToString ());
			}
		}

		//------------------------------------------------------------------
		//compoer

		class Condition_ComposerContains : ConditionStringValue {
			public Condition_ComposerContains (string value) :
				base (value) {
				this.Type = CONDITION_TYPE.ComposerContains;
			}
			/// <summary>
			/// Tests the currently selected music, not the given entry.
			/// </summary>
			public override bool Test (Data data) {
				MusicControl.Data musicData = GameControl.SelectedMusic;
				return musicData.IsContainsComposer (Value);
			}
		}
		
		class Condition_ComposerEqual : ConditionStringValue {
			public Condition_ComposerEqual (string value) :
				base (value) {
				this.Type = CONDITION_TYPE.ComposerEqual;
			}
			public override bool Test (Data data) {
				MusicControl.Data musicData = GameControl.SelectedMusic;
				// Exact, case-sensitive string equality with the selected music's composer.
				return (musicData.Composer == Value);
			}
		}
		
		//------------------------------------------------------------------
		
		class Condition_ChallengeMission : ConditionBoolValue {
			public Condition_ChallengeMission (string value) :
				base (value) {
				this.Type = CONDITION_TYPE.ChallengeMission;
			}
			public override bool Test (Data data) {
				GameControl.Results resultsData = GameControl.ResultsInstance;
				// Matches when challenge mode equals the configured flag, so a value of "false"
				// requires a normal play.
				return resultsData.IsChallengeMode == Value;
			}
		}
		
		//------------------------------------------------------------------
		
		class Condition_ChallengeCountMinMax : ConditionMinMax {
			public Condition_ChallengeCountMinMax (string value) :
				base (value) {
				this.Type = CONDITION_TYPE.ChallengeCountMinMax;
			}
			public override bool Test (Data data) {
				// Compares GameControl.ChallengeMission.BeforeCount with the range.
				return Contains (GameControl.ChallengeMission.BeforeCount);
			}
		}

		//------------------------------------------------------------------

		class Condition_CardGradeMinMax : ConditionMinMax {
			public Condition_CardGradeMinMax (string value) :
				base (value) {
				this.Type = CONDITION_TYPE.CardGradeMinMax;
			}
			/// <summary>
			/// Passes if any card in the results has a grade in range; null scores and null card
			/// items are skipped, and an empty list fails.
			/// </summary>
			public override bool Test (Data data) {
				GameControl.Results resultsData = GameControl.ResultsInstance;
				List<CardScore> cardScores = resultsData.CardScoresWithExistsCard;
				int count = cardScores.Count;
				for (int i = 0; i < count; i++) {
					CardScore cardScore = cardScores [i];
					if (cardScore == null) {
						continue;
					}
					InventoryControl.CardItem cardItem = cardScore.CardItem;
					if (cardItem == null) {
						continue;
					}
					// The grade is cast to int to compare with the range.
					if (Contains ((int)cardItem.Grade)) {
						return true;
					}
				}
				return false;
			}
		}

		//-----------------------------------------------------------------------------
		//judge

		class Condition_JudgementMissMinMax : ConditionMinMax {
			public Condition_JudgementMissMinMax (string value) :
				base (value) {
				this.Type = CONDITION_TYPE.JudgementMissMinMax;
			}
			public override bool Test (Data data) {
				GameControl.Results resultsData = GameControl.ResultsInstance;
				// Miss count from the last results.
				return Contains (resultsData.MissCount);
			}
		}
		
		class Condition_JudgementGoodMinMax : ConditionMinMax {
			public Condition_JudgementGoodMinMax (string value) :
				base (value) {
				this.Type = CONDITION_TYPE.JudgementGoodMinMax;
			}
			public override bool Test (Data data) {
				GameControl.Results resultsData = GameControl.ResultsInstance;
				// Good count from the last results.
				return Contains (resultsData.GoodCount);
			}
		}
		
		class Condition_JudgementPerfectMinMax : ConditionMinMax {
			public Condition_JudgementPerfectMinMax (string value) :
				base (value) {
				this.Type = CONDITION_TYPE.JudgementPerfectMinMax;
			}
			public override bool Test (Data data) {
				GameControl.Results resultsData = GameControl.ResultsInstance;
				// Perfect count from the last results.
				return Contains (resultsData.PerfectCount);
			}
		}
		
		class Condition_JudgementSPerfectMinMax : ConditionMinMax {
			public Condition_JudgementSPerfectMinMax (string value) :
				base (value) {
				this.Type = CONDITION_TYPE.JudgementSPerfectMinMax;
			}
			public override bool Test (Data data) {
				GameControl.Results resultsData = GameControl.ResultsInstance;
				// SPerfect count from the last results.
				return Contains (resultsData.SPerfectCount);
			}
		}

		//---

		class Condition_ScoreMinMax : ConditionMinMax {
			public Condition_ScoreMinMax (string value) :
				base (value) {
				this.Type = CONDITION_TYPE.ScoreMinMax;
			}
			public override bool Test (Data data) {
				GameControl.Results resultsData = GameControl.ResultsInstance;
				// Total score from the last results.
				return Contains (resultsData.TotalScore);
			}
		}

		class Condition_MaxComboMinMax : ConditionMinMax {
			public Condition_MaxComboMinMax (string value) :
				base (value) {
				this.Type = CONDITION_TYPE.MaxComboMinMax;
			}
			public override bool Test (Data data) {
				GameControl.Results resultsData = GameControl.ResultsInstance;
				// Max combo from the last results.
				return Contains (resultsData.MaxCombo);
			}
		}

		//------------------------------------------------------------------
		
		class Condition_Groups : ConditionShorts {
			public Condition_Groups (string value) :
				base (value) {
				this.Type = CONDITION_TYPE.Groups;
			}
			public override bool Test (Data data) {
				MusicControl.Data musicData = GameControl.SelectedMusic;
				// Passes when the selected music's group code is in the list.
				return Contains (musicData.GroupCode);
			}
		}
		
		class Condition_Musics : ConditionShorts {
			public Condition_Musics (string value) :
				base (value) {
				this.Type = CONDITION_TYPE.Musics;
			}
			public override bool Test (Data data) {
				// Passes when the selected music's code is in the list.
				return Contains (GameControl.SelectedMusicCode);
			}
		}

		//------------------------------------------------------------------
	}
}
