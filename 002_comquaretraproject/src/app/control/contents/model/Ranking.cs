/*
 * Models a ranking entry: a Person plus rank, score, a record list and an update time, with
 * Compare ordering entries for a leaderboard. RankingRecord turns a raw five-song record into a
 * sorted RecordInfo list whose first entry is the top record. RankingTime converts the update time
 * from milliseconds.
 */
using com.quaretra.project.client.model.account.based;
using com.quaretra.project.app.control.contents.itf;
using static Ext.Unity3D.Cdn.WWWFile;
using System;
using System.Collections.Generic;

namespace com.quaretra.project.app.control.contents.model
{
    /// <summary>Ranking.</summary>
	public class Ranking {
		public Ranking() {
		}
		public Ranking(IUser user) {
			UpdateUser(user);
		}

		public Person User { get; set; }
		/// <summary>
		/// Needs both ObjectID and nickname to match the logged-in user; false when logged out or
		/// no user is set.
		/// </summary>
		public bool IsMe { 
			get { 
				if(!LoginControl.IsLogined || User == null) {
					return false;
				}
				return (User.ObjectID == UserControl.ObjectID && Name ==  UserControl.Nickname);
			}
		}
		public string Name{ get {
				return (User != null) ? User.Name : string.Empty;
			} 
		}
		public short ProfileArtistCode{ get {
				return (User != null) ? User.ProfileArtistCode : (short)-1;
			}
		}
		public InventoryControl.CardItem CardItem { get { 
				return (User != null) ? User.CardItem : null;
			} 
		}
		public short EmblemGroupCode{ get {
				return (User != null) ? User.EmblemGroupCode : (short)-1;
			}
		}

		public int Rank { get; set; }
		public int Score { get; set; }

		public IRankingRecord Record { get; set; }
		public RecordInfo TopRecord { get {
				return (Record != null) ? Record.TopRecord : null;
			} 
		}
		public List<RecordInfo> RecordList { get {
				return (Record != null) ? Record.List : null;
			} 
		}

		/// <summary>
		/// Reuses the existing Person, so references to User stay valid and only its data is
		/// replaced.
		/// </summary>
		public void UpdateUser(IUser user) {
			if (User == null) {
				User = new Person ();
			}
			User.SetData (user);
		}

		public void ExtractPath(List<DownloadPath> paths) {
			User.ExtractPath (paths);
		}

		/// <summary>
		/// Returns -1 for a missing list or an index outside 0 to Count-1; GetRecordMusic behaves
		/// the same way.
		/// </summary>
		public int GetRecordScore(int index){
			if(RecordList == null || index < 0 || RecordList.Count <= index){
				return -1;
			}
			return RecordList [index].Score;
		}

		public short GetRecordMusic(int index){
			if(RecordList == null || index < 0 || RecordList.Count <= index){
				return -1;
			}
			return RecordList [index].MusicID;
		}

		public IRankingTime UpdatedAt { get; set; }

		public long UpdatedTimeMs {
			get{	
				return (UpdatedAt != null) ? UpdatedAt.UpdatedTimeMs : -1;
			}
		}
		public DateTime UpdatedTime {
			get{	
				return (UpdatedAt != null) ? UpdatedAt.UpdatedTime : Ext.SystemExtension.DateNone;
			}
		}
		/// <summary>
		/// Orders by higher score first, then larger UpdatedTimeMs, then larger ObjectID. Example:
		/// two scores of 100 updated at 2000 and 1000 ms put the 2000 entry first. Both User values
		/// must be non-null when scores and times tie.
		/// </summary>
		public static int Compare(Ranking l, Ranking r){
			if (l.Score < r.Score){
				return 1;
			} else if (l.Score > r.Score){
				return -1;
			} else if (l.UpdatedTimeMs < r.UpdatedTimeMs) {
				return 1;
			} else if (l.UpdatedTimeMs > r.UpdatedTimeMs) {
				return -1;
			} else if (l.User.ObjectID < r.User.ObjectID) {
				return 1;
			} else if (l.User.ObjectID > r.User.ObjectID) {
				return -1;
			} else {
				return 0;
			}
		}
	}

	/// <summary>Record data.</summary>
	public class RecordInfo {
		public short MusicID;
		public int Score;

		public RecordInfo(short id, int score){
			MusicID = id;
			Score = score;
		}
	}

	/// <summary>Ranking record.</summary>
	public class RankingRecord : IRankingRecord {
		/// <summary>
		/// Always builds five entries, then sorts by score descending; ties put MusicID -1 last and
		/// otherwise order by MusicID ascending. Example: (7,50), (-1,50), (3,80) become (3,80),
		/// (7,50), (-1,50).
		/// </summary>
		public RankingRecord(IRecord raw){
			List = new List<RecordInfo> ();
			List.Add(new RecordInfo (raw.music1ID, raw.score1));
			List.Add(new RecordInfo (raw.music2ID, raw.score2));
			List.Add(new RecordInfo (raw.music3ID, raw.score3));
			List.Add(new RecordInfo (raw.music4ID, raw.score4));
			List.Add(new RecordInfo (raw.music5ID, raw.score5));
			List.Sort (new Comparison<RecordInfo>(
				(RecordInfo l, RecordInfo r) =>{
					if(l.Score < r.Score){
						return 1;
					}else if(l.Score > r.Score){
						return -1;
					}

					if(l.MusicID == -1){
						return 1;
					}else if(r.MusicID == -1){
						return -1;
					}

					return l.MusicID.CompareTo(r.MusicID);
				}
			));
		}

		/// <summary>
		/// Uses the given list as is, without sorting, so TopRecord is whatever comes first.
		/// </summary>
		public RankingRecord(List<RecordInfo> list) {
			List = list;
		}
		public IRecord Raw {get; private set;}
		public List<RecordInfo> List {get; private set;}
		public RecordInfo TopRecord {
			get{
				return (List != null && 0 < List.Count) ? List [0] : null;
			}
		}
		/// <summary>
		/// Sum of all entries' scores; 0 when there is no list.
		/// </summary>
		public int TotalScore {
			get{
				if(List == null){
					return 0;
				}
				int total = 0;
				foreach (RecordInfo info in List) {
					total += info.Score;
				}
				return total;
			}
		}
	}


	/// <summary>Ranking time.</summary>
	public class RankingTime : IRankingTime {
		public RankingTime(IUpdatedAt raw){
			Raw = raw;
		}
		public IUpdatedAt Raw {get; private set;}

		public long UpdatedTimeMs {
			get {	
				return Raw.updatedAt;
			}
		}
		public DateTime UpdatedTime {
			get {	
				return Raw.updatedAt.MsToDateTime();
			}
		}
	}
}
