/*
 * Fills empty slots of a ranking table with made-up NPC entries drawn from NPC storage data. Open
 * loads every stored NPC into Map, which Find reads, so Open must run before SetupNpc. SetupNpc
 * first lets InitNpc pick a random set of distinct NPC codes and save them in user prefs under a
 * per-type key. It then walks the ranking to find a real player and a card, and SettingNpc fills
 * each user-less slot with a fake user whose score, song records and leader card are randomized
 * around that player's. The prefs flag keeps the same NPC lineup across calls until it is set
 * again.
 */
using System.Collections.Generic;
using com.quaretra.project.app.control.contents.model;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;
using Math = System.Math;
using UnityEngine;

namespace com.quaretra.project.app.control.contents
{
    /// <summary>
    /// NPC 관련 컨트롤러.
    /// </summary>
    public class NpcControl
    {
        /// <summary>
        /// 로거 TAG.
        /// </summary>
        private const string CLASSNAME = "NpcControl";
        
        #region Inner_Class
        /// <summary>
        /// Read-only wrapper over one NpcData record; its getters look values up on every read
        /// instead of caching them.
        /// </summary>
        public class Data
        {
            #region Private
            private NpcData model;
            #endregion

            #region Constructor
            public Data(NpcData model)
            {
                this.model = model;
            }
            #endregion

            #region Public
            public string Nickname
            {
                // Resolved through LocaleControl on each read, so the text depends on
                // LocaleControl's state at that moment.
                get { return LocaleControl.GetString(model.nickname); }
            }

            public ArtistControl.Data Artist
            {
                // Returns whatever ArtistControl.Find gives for the stored artist code; SettingNpc
                // uses its Code as the NPC's profile image.
                get { return ArtistControl.Find(model.artist); }
            }
            #endregion
        }
        #endregion

        #region Utility_Class
        /// <summary>
        /// NPC 타입.
        /// </summary>
        public enum TYPE
        {
            /// <summary>
            /// 주간랭킹.
            /// </summary>
            Weekly,
        }
        #endregion

        #region Property
        /// <summary>
        /// 오픈 여부.
        /// </summary>
        /// <value>
        /// <c>true</c> if is opened; otherwise, <c>false</c>.
        /// </value>
        public static bool IsOpened { get; private set; }

        /// <summary>
        /// 맵.
        /// </summary>
        /// <value>The map.</value>
        public static Dictionary<short, Data> Map { get; private set; }
        #endregion

        #region Public
        /// <summary>
        /// Open this instance.
        /// </summary>
        public static void Open()
        {
            // Closing first drops any earlier Map, so a second Open rebuilds from current storage
            // instead of adding to old entries.
            Close();

            IsOpened = true;

            // Capacity is set to the storage count, and Dictionary.Add throws if storage yields
            // the same key twice.
            Map = new Dictionary<short, Data>(Storage<short, NpcData>.Count);
            for (LinkedListNode<KeyValuePair<short, NpcData>> node = Storage<short, NpcData>.First; node != null; node = node.Next)
            {
                KeyValuePair<short, NpcData> entry = node.Value;

                Data data = new Data(entry.Value);

                Map.Add(entry.Key, data);
            }
        }

        /// <summary>
        /// Close this instance.
        /// </summary>
        public static void Close()
        {
            // Returns early when already closed, so Close can be called at any time, including
            // from Open.
            if (false == IsOpened)
                return;

            IsOpened = false;
            Map = null;
        }

        /// <summary>
        /// Find the specified code.
        /// </summary>
        /// <returns>The find.</returns>
        /// <param name="code">Code.</param>
        public static Data Find(short code)
        {
            Data data;

            // IsOpened is tested first because Map is null while closed; a closed control and an
            // unknown code both give null.
            if (IsOpened && Map.TryGetValue(code, out data))
                return data;

            return null;
        }

        public static void SetBuilding(TYPE type, bool isBuilding)
        {
            // Stores 1 or 0 under a key such as npc_create_weekly; while it is 1, the next
            // SetupNpc redraws the NPC lineup for that type.
            UserControl.Prefs.SetInt(string.Format(@"npc_create_{0}", type.ToString().ToLower()), isBuilding ? 1 : 0);
        }

        static bool GetBuilding(TYPE type)
        {
            // Defaults to 1 when the key was never written, so the first SetupNpc for a type
            // always builds a lineup.
            return 1 == UserControl.Prefs.GetInt(string.Format(@"npc_create_{0}", type.ToString().ToLower()), 1);
        }


        static void SetNpc(TYPE type, int index, short value)
        {
            // One pref per slot, e.g. npc_code_weekly_0 for the first weekly NPC; the value is an
            // NpcData storage key.
            UserControl.Prefs.SetInt(string.Format(@"npc_code_{0}_{1}", type.ToString().ToLower(), index), value);
        }

        static short GetNpc(TYPE type, int index)
        {
            // Slots that were never written read back as code 0.
            return (short)UserControl.Prefs.GetInt(string.Format(@"npc_code_{0}_{1}", type.ToString().ToLower(), index), 0);
        }


        /// <summary>
        /// With promote above zero, the ranking is scanned top to bottom; with zero or less, bottom
        /// to top. Entries with a null User are the slots to fill. Each filled slot reads the next
        /// saved NPC code, and codes are saved only for slots 0 to maxCount - 1.
        /// </summary>
        public static void SetupNpc(Ranking[] ranking, int maxCount, TYPE type, short promote = 5)
        {
            InitNpc(maxCount, type);

            Ranking lastRank = null;
            InventoryControl.CardItem chooseCard = null;

            // The forward scan leaves lastRank at the last real player in array order, and the
            // reverse scan leaves it at the first. In both scans, chooseCard is the last non-null
            // card met in scan order.
            if (0 < promote)
            {
                for (int ii = 0; ii < ranking.Length; ii++)
                {
                    Ranking rank = ranking[ii];

                    if (null != rank && null != rank.User)
                    {
                        lastRank = rank;

                        if (null != rank.CardItem)
                        {
                            chooseCard = rank.CardItem;
                        }
                    }
                }
            }
            else
            {
                for (int ii = ranking.Length - 1; 0 <= ii; ii--)
                {
                    Ranking rank = ranking[ii];

                    if (null != rank && null != rank.User)
                    {
                        lastRank = rank;

                        if (null != rank.CardItem)
                        {
                            chooseCard = rank.CardItem;
                        }
                    }
                }
            }

            // If no entry had a User, lastRank stays null and chooseCard stays null.
            SettingNpc(ranking, lastRank, chooseCard, type, promote);
        }
        #endregion
        #region Private
        /// <summary>
        /// Runs only while the building flag is set and storage is not empty; otherwise the codes
        /// saved by an earlier run are reused.
        /// </summary>
        static void InitNpc(int maxCount, TYPE type)
        {
            bool isInit = GetBuilding(type);
            if (isInit && 0 < Storage<short, NpcData>.Count)
            {
                int ii = 0;

                List<int> avoidCode = new List<int>();
                while (ii < maxCount)
                {
                    // Unity's int Random.Range excludes the maximum, so candidates run from 0 to
                    // Count - 1. Keys missing from storage or already chosen are redrawn until
                    // maxCount distinct keys are saved.
                    short code = (short)Random.Range(0, Storage<short, NpcData>.Count);

                    if (Storage<short, NpcData>.Contains(code) && !avoidCode.Contains(code))
                    {
                        SetNpc(type, ii, code);
                        avoidCode.Add(code);
                        ii += 1;
                    }
                }

                // Clearing the flag freezes this lineup until SetBuilding(type, true) is called.
                SetBuilding(type, false);
            }
        }

        static void SettingNpc(Ranking[] ranking, Ranking lastRank, InventoryControl.CardItem tempCard, TYPE type, short promote = 5)
        {
            int level = 1;

            int npcIndex = 0;
            int myCount = 0;

            int lastRankCount = 0;

            // myCount counts the player's records that hold a song (MusicID not -1), and
            // lastRankCount is the total slot count including empty ones. GetRecord uses both so
            // the NPC records look like the player's.
            if (null != lastRank && null != lastRank.RecordList)
            {
                lastRankCount = lastRank.RecordList.Count;

                foreach (RecordInfo record in lastRank.RecordList)
                {
                    if (-1 != record.MusicID)
                    {
                        myCount += 1;
                    }
                }
            }

            // The two branches differ only in direction, which matches SetupNpc's scan so that
            // npcIndex 0 is the first empty slot met from that side.
            if (0 < promote)
            {
                for (int ii = 0; ii < ranking.Length; ii++)
                {
                    Ranking rank = ranking[ii];

                    if (null != rank && null == rank.User)
                    {
                        level = CalcLevel(level, type, npcIndex, promote);

                        // Scores chain: once this slot is filled, lastRank becomes this entry, so
                        // each next NPC is scored against the one before it. In this branch that
                        // gives falling scores down the table.
                        int score = CalcScore(lastRank, type, npcIndex, promote);

                        List<RecordInfo> recordList = GetRecord(myCount, lastRankCount, score);

                        LeaderCard leaderCard = GetCard(tempCard, recordList);

                        short songNo = GetNpc(type, npcIndex);

                        // data is read directly below, so Open must have run and the saved code
                        // must exist in Map.
                        Data data = Find(songNo);
                        User npcUser = new User();
                        // Every NPC user gets objectID -1, the NPC's localized nickname and its
                        // artist code as profile image.
                        npcUser.objectID = -1;
                        npcUser.nickname = data.Nickname;
                        npcUser.profileImage = data.Artist.Code;
                        npcUser.leaderCard = leaderCard;

                        // Writes into the caller's array itself, so SetupNpc's result is the
                        // changed ranking.
                        ranking[ii].UpdateUser(npcUser);
                        ranking[ii].Record = new RankingRecord(recordList);
                        ranking[ii].Score = score;

                        lastRank = rank;
                        npcIndex += 1;
                    }
                }
            }
            else
            {
                // Walks bottom to top; here CalcScore puts each next score above the previous
                // entry's, giving rising scores up the table.
                for (int ii = ranking.Length - 1; 0 <= ii; ii--)
                {
                    Ranking rank = ranking[ii];

                    if (null != rank && null == rank.User)
                    {
                        level = CalcLevel(level, type, npcIndex, promote);

                        int score = CalcScore(lastRank, type, npcIndex, promote);

                        List<RecordInfo> recordList = GetRecord(myCount, lastRankCount, score);

                        LeaderCard leaderCard = GetCard(tempCard, recordList);

                        short songNo = GetNpc(type, npcIndex);

                        Data data = Find(songNo);
                        User npcUser = new User();
                        npcUser.objectID = -1;
                        npcUser.nickname = data.Nickname;
                        npcUser.profileImage = data.Artist.Code;
                        npcUser.leaderCard = leaderCard;

                        ranking[ii].UpdateUser(npcUser);
                        ranking[ii].Record = new RankingRecord(recordList);
                        ranking[ii].Score = score;

                        lastRank = rank;
                        npcIndex += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fake record list of exactly max entries: about count songs with score shares
        /// taken from RatioList, then padding with empty (-1, 0) records. Returns null when
        /// totalScore or count is zero or less.
        /// </summary>
        static List<RecordInfo> GetRecord(int count, int max, int totalScore)
        {
            if (totalScore <= 0)
            {
                return null;
            }

            if (count <= 0)
            {
                return null;
            }

            // Because the maximum is excluded, newCount is count - 1, count or count + 1. Clamping
            // keeps at least one song and at most max slots; e.g. count 3 with max 5 gives 2, 3 or
            // 4.
            int newCount = Random.Range((count - 1), (count + 2));

            newCount = Mathf.Clamp(newCount, 1, max);

            if (0 < newCount)
            {
                float[] ratio = AllocateRatio(newCount);


                List<RecordInfo> recordList = new List<RecordInfo>(max);

                int scoreSum = 0;
                for (int ii = 0; ii < max; ii++)
                {
                    if (ii < newCount)
                    {
                        short musicCode = GetMusicCode(recordList);

                        // Truncation can leave the parts short of totalScore. Example: newCount 3
                        // gives ratios 0.36, 0.33 and 0.30, so totalScore 10000 gives items 3600,
                        // 3300 and 3000, which sum to 9900.
                        int scoreItem = (int)(totalScore * ratio[ii]);

                        recordList.Add(new RecordInfo(musicCode, scoreItem));

                        scoreSum += scoreItem;
                    }
                    else
                    {
                        recordList.Add(new RecordInfo(-1, 0));
                    }
                }

                // The shortfall goes to the first record so the items sum exactly to totalScore;
                // in the example the first item becomes 3700.
                if (scoreSum < totalScore)
                {
                    int remain = totalScore - scoreSum;

                    recordList[0].Score += remain;
                }

                return recordList;
            }

            return null;
        }

        /// <summary>
        /// Normalizes the first musicCount weights of RatioList to shares of about 1 in total.
        /// musicCount must not exceed RatioList's five entries.
        /// </summary>
        static float[] AllocateRatio(int musicCount)
        {
            float totalRatio = GetTotalRatio(musicCount);

            float[] rateList = new float[musicCount];
            for (int ii = 0; ii < musicCount; ii++)
            {
                // Rounded to two places, e.g. 1.2 / 3.3 = 0.3636 becomes 0.36. The shares can
                // therefore sum to slightly less than 1, which GetRecord's remainder step makes
                // up.
                float temp = (float)Math.Round((RatioList[ii] / totalRatio), 2);

                rateList[ii] = temp;
            }

            return rateList;
        }

        static float GetTotalRatio(int musicCount)
        {
            float total = 0f;

            for (int ii = 0; ii < musicCount; ii++)
            {
                total += RatioList[ii];
            }

            return total;
        }

        /// <summary>
        /// Keeps drawing until it finds a song that exists in MusicControl and shares neither its
        /// code nor its group with a record already in the list.
        /// </summary>
        static short GetMusicCode(List<RecordInfo> recordList )
        {
            while (true)
            {
                // Draws codes from 0 to Map.Count - 1; codes that GetData does not find are
                // skipped and drawn again.
                short code = (short)Random.Range(0, MusicControl.Map.Count);

                MusicControl.Data music = MusicControl.GetData(code);

                if (null != music)
                {
                    bool isContains = IsContainsMusic(recordList, music);

                    if (false == isContains)
                    {
                        return code;
                    }
                }
            }
        }

        private static bool IsContainsMusic(List<RecordInfo> recordList, MusicControl.Data musicData)
        {
            foreach (RecordInfo record in recordList)
            {
                if (record.MusicID == musicData.Code)
                {
                    return true;
                }

                // A match on GroupCode also counts, so one record list never holds two songs of
                // the same group.
                MusicControl.Data recordMusicData = MusicControl.GetData(record.MusicID);

                if (null != recordMusicData)
                {
                    if (recordMusicData.GroupCode == musicData.GroupCode)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the NPC's leader card from the first record's song: a random card of that song's
        /// group, the grade of the chosen player card and a random level. Returns null when there
        /// are no records, the first record is empty, or no card was chosen.
        /// </summary>
        static LeaderCard GetCard(InventoryControl.CardItem cardItem, List<RecordInfo> recordList)
        {
            if( null != recordList && 0 < recordList.Count )
            {
                RecordInfo record = recordList[0];

                if( null != record && -1 != record.MusicID && null != cardItem )
                {
                    MusicControl.Data music = MusicControl.GetData(record.MusicID);

                    if( null != music )
                    {
                        List<CardControl.Data> cardList = CardControl.FindToCardList( music.GroupCode );

                        // The maximum is excluded, so the index stays within cardList.
                        int cardIndex = Random.Range( 0, cardList.Count );

                        CardControl.Data card = cardList[ cardIndex ];

                        // For an R card the level is capped at the player's card level: level 7
                        // gives prevLevel 8 and a random level from 1 to 7. Other cards use
                        // InventoryControl.MaxCardLevel as the excluded cap, so they range from 1
                        // to MaxCardLevel - 1.
                        int prevLevel = cardItem.IsRCard ? cardItem.Level + 1 : InventoryControl.MaxCardLevel;

                        short level = ( short )Random.Range( 1, prevLevel );

                        return new LeaderCard()
                        {
                            grade = cardItem.Grade,
                            cardID = card.Code,
                            level = level,
                        };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// At npcIndex 0, 5, 10 and so on, a level above 3 moves one step: down when promote is
        /// above zero, up otherwise. Other indexes and levels of 3 or less return level unchanged,
        /// and type is not read.
        /// </summary>
        static int CalcLevel(int level, TYPE type, int npcIndex, int promote = 5)
        {
            if (0 == npcIndex % 5)
            {
                if (3 < level)
                {
                    return level + (0 < promote ? -1 : 1);
                }
            }

            return level;
        }

        static int CalcScore(Ranking ranking, TYPE type, int npcIndex, int promote = 5 )
        {
            int min = 0;
            int max = int.MaxValue;

            // With promote above zero, the score runs from 95% of the previous entry's score up to
            // one below it; e.g. previous 1000 gives 950 to 999. Otherwise it runs from one above
            // up to one below 105%, e.g. 1001 to 1049.
            if (0 < promote)
            {
                min = Mathf.Clamp((int)(ranking.Score * 0.95f), 0, int.MaxValue);
                max = ranking.Score;
            }
            else
            {
                min = ranking.Score + 1;
                max = Mathf.Clamp((int)(ranking.Score * 1.05f), 0, int.MaxValue);
            }

            // The excluded maximum keeps a promoted NPC strictly below the previous score. When
            // min equals max, Unity returns min; e.g. previous score 0 gives 0, which makes
            // GetRecord return null.
            int totalScore = Random.Range(min, max);

            return totalScore;
        }
        #endregion

        #region Data
        /// <summary>
        /// Score weights for up to five songs, largest first, so the first record gets the biggest
        /// share.
        /// </summary>
        static float[] RatioList = { 1.2F, 1.1F, 1.0F, 0.9F, 0.8F };
        #endregion

    }
}
