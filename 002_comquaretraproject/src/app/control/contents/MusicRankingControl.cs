/*
 * Keeps a per-song world ranking cache for the current user. Open creates the in-memory maps.
 * LoadRankData goes through Request, which reuses a Full list fetched less than 15 minutes ago or
 * else calls RankingCommand.getWorldRecord. requestSuccess turns the result into a Data, merges
 * the player's own record, sorts, trims to 100, stores it in Map, queues a JSON save and hands it
 * to the callback. Data wraps the raw MusicRank and rebuilds a ranked List of MusicRanking from
 * it. Coroutines save and load the JSON and stop silently once the control is closed; Open must
 * run first because the maps are null until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ext.Async;
using Newtonsoft.Json;
using UnityEngine;
using com.quaretra.project.client.command;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.account.based;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.asset.custom;
using com.quaretra.project.app.control.contents.model;
using com.quaretra.project.app.view;

namespace com.quaretra.project.app.control.contents
{
    public static class MusicRankingControl
    {
        /// <summary>
        /// 곡별 랭킹 컨트롤케이스
        /// </summary>
        /// - 유저ID 및 곡코드를 이용해 저장
        /// 
        private const string CLASSNAME = "MusicRankingControl";

        /// <summary>
        /// Each CancellableSignal made in LoadRankData reads this flag, so Close turns every
        /// pending response into a no-op.
        /// </summary>
        public static bool IsOpened { get; private set; }
        /// <summary>
        /// Read only by MigrateForMyRank; the trim in requestSuccess uses a literal 100, so
        /// changing this value does not change that limit.
        /// </summary>
        public static int DisplayCount = 100;

        /// <summary>
        /// 10 days, which is 864000 seconds; used for Summary requests.
        /// </summary>
        public static long RefreshSummarySeconds = 10 * 24 * 60 * 60; 	//곡선곡에서 데이터가져올때 갱신시간 10일
        /// <summary>
        /// 1800 seconds; used for every type other than Summary.
        /// </summary>
        public static long RefreshViewSeconds = 30 * 60;                // 랭킹화면에서 데이터가져올때 갱신시간 30분
        /// <summary>
        /// 900 seconds that a fetched Full list is served from FullMusicRanks before the server is
        /// asked again.
        /// </summary>
        private static long Full_Music_Rank_Expired_Second = 15 * 60;   // 전체 랭킹키스킵을 위한 유지시간

        public static void Open()
        {
            // Closing first means a second Open throws away the previous maps instead of keeping
            // stale rankings.
            Close();
            IsOpened = true;

            Map = new Dictionary<short, Data>();

            FullMusicRanks = new Dictionary<int, List<MusicRank.Item>>();
            FullMusicRankExpiredTimes = new Dictionary<int, DateTime>();
        }

        public static void Close()
        {
            // The guard makes repeated Close calls harmless.
            if (IsOpened)
            {
                IsOpened = false;
                // After this, Get, Request and DeleteCache throw until Open is called again.
                Map = null;

                FullMusicRanks = null;
                FullMusicRankExpiredTimes = null;
            }
        }

        public static Dictionary<short, Data> Map { get; private set;}

        /// <summary>
        /// Returns null for a code that has not been loaded; throws if Open has not been called.
        /// </summary>
        public static Data Get(short musicCode)
        {
            Data data;
            if (Map.TryGetValue(musicCode, out data))
                return data;
            else
                return null;
        }

        /// <summary>
        /// Every call goes to Request no matter the flags. A synchronous exception, such as the
        /// maps being null before Open, is logged and swallowed, and then the callback is never
        /// invoked.
        /// </summary>
        public static void LoadRankData(short musicCode, bool needRequest, MusicRank.Type type, Action<Data> callback, bool isSummary = true)
        {
            // The predicate is checked later, when the response arrives, so a Close in between
            // makes the response be dropped.
            CancellableSignal signal = new CancellableSignal(() => { return !IsOpened; });

            Data rankData = null;

            try
            {
                rankData = Get(musicCode);
                Request(signal, musicCode, type, callback);
            }
            catch (Exception e)
            {
                Debug.LogWarning("MUSICRANK_CONTROL_CHECK_RAMCACHE_EXCEPT:" + e);
            }
        }

        /// <summary>
        /// Keyed by music code and filled only for Full requests; entries expire through
        /// FullMusicRankExpiredTimes.
        /// </summary>
        private static Dictionary<int, List<MusicRank.Item>> FullMusicRanks { get; set; }
        private static Dictionary<int, DateTime> FullMusicRankExpiredTimes { get; set; }

        private static void Request(CancellableSignal signal, short musicCode, MusicRank.Type musicRankType, Action<Data> callback)
        {
            // The check ignores musicRankType, so any type asked for a code with an unexpired Full
            // entry gets that list. Example: stored at 12:00:00, it expires at 12:15:00, and a
            // request at exactly 12:15:00 still hits because of <=.
            if (FullMusicRankExpiredTimes.ContainsKey(musicCode) && TimeControl.CurrentTime <= FullMusicRankExpiredTimes[musicCode])
            {
                requestSuccess(signal, musicCode, musicRankType, callback, FullMusicRanks[musicCode]);
                return;
            }

            // Each branch of the response below calls Complete, so the indicator is always
            // balanced once a response arrives.
            LoadingIndicator.Active();


            RankingCommand.getWorldRecord(
                (handle, list) =>
                {
                    // A cancelled request only clears the indicator; the callback is never called.
                    if (CancellableSignal.IsCanceled(signal))
                    {
                        LoadingIndicator.Complete();
                        return;
                    }

                    if (handle.isSucceed)
                    {
                        // Only Full lists are cached in memory; other types always go to the
                        // server.
                        if (musicRankType == MusicRank.Type.Full)
                        {
                            FullMusicRanks[musicCode] = list;
                            FullMusicRankExpiredTimes[musicCode] = TimeControl.CurrentTime.AddSeconds(Full_Music_Rank_Expired_Second);
                        }

                        requestSuccess(signal, musicCode, musicRankType, callback, list);
                        LoadingIndicator.Complete();
                    }
                    else
                    {
                        // On failure the callback gets an Empty-type Data with zero items, which
                        // is neither stored in Map nor saved.
                        LoadFinalStep(CreateEmptyRankData(musicCode), callback);
                        LoadingIndicator.Complete();
                    }
                }, musicCode, musicRankType).setExternalOption((int)Network.Option.SILENT);

        }

        /// <summary>
        /// Builds the Data for a successful list, merges the local record and publishes it through
        /// Map, the file cache and the callback.
        /// </summary>
        private static void requestSuccess(CancellableSignal signal, short musicCode, MusicRank.Type musicRankType, Action<Data> callback, List<MusicRank.Item> list)
        {
            #region 갱신시간 계산
            long startTime = TimeControl.CurrentTimeMs;     // ms

            // Example: with startTime 1,000,000 ms and Summary, nextUpdateTime is 1,000,000 +
            // 864,000,000 = 865,000,000 ms.
            long intervalSecond = musicRankType == MusicRank.Type.Summary ? RefreshSummarySeconds : RefreshViewSeconds;
            long intervalSecond_ms = intervalSecond * 1000; // 갱신시간

            long nextUpdateTime = startTime + intervalSecond_ms;

            // The Data constructor calls Rebuild, which sorts the list and finds MyRanking by
            // UserControl.ObjectID.
            Data newRankData = new Data(musicCode, MusicRank.Create(list.ToArray(), musicRankType, startTime, nextUpdateTime));
            #endregion


            int displayCount = 0;

            #region 내 기록을 중복없이 넣는다...
            // Without a local record the list keeps Rebuild's order and is neither re-sorted nor
            // trimmed.
            var record = GameControl.GetRecord(musicCode);
            if (record != null)
            {
                // The server list has no entry for this user, so one built from the local record
                // is appended with RawIndex equal to the current count. It goes into List only,
                // not into Raw, so the saved JSON does not contain it.
                if (newRankData.MyRanking == null)
                {
                    var myItem = new MusicRank.Item();
                    myItem.UpdateUser(UserControl.Me);
                    myItem.UpdateRecord(record.highscore, record.updatedAt);

                    MusicRanking myRanking = new MusicRanking(newRankData.List.Count, myItem);
                    newRankData.List.Add(myRanking);

                    newRankData.MyRanking = myRanking;
                }
                else
                {
                    // The existing entry takes the local profile and high score; its updated time
                    // is left as the server sent it.
                    newRankData.MyRanking.UpdateUser(UserControl.Me);
                    newRankData.MyRanking.Score = record.highscore;
                }

                // Sorts by score only, highest first; List.Sort is not stable, so entries with
                // equal scores may change places.
                newRankData.List.Sort(delegate (MusicRanking x, MusicRanking y)
                {
                    return y.Score.CompareTo(x.Score);
                });

                // Ranks are 0-based. Example: 150 entries get ranks 0 to 99, and the following
                // RemoveRange drops the last 50.
                displayCount = newRankData.List.Count;
                if (displayCount > 100)
                    displayCount = 100;

                for (int i = 0; i < displayCount; ++i)
                    newRankData.List[i].Rank = i;

                if (newRankData.List.Count > 100)
                    newRankData.List.RemoveRange(100, newRankData.List.Count - 100);

            }
            #endregion

            // Replaces any earlier Data for this code so that later Get calls return the new list.
            if (Map.ContainsKey(musicCode))
            {
                Map.Remove(musicCode);
                Map.Add(musicCode, newRankData);
            }
            else
                Map.Add(musicCode, newRankData);

            // The save is only queued; the callback below runs before the file is written.
            newRankData.SaveCacheAsync(signal, null); //저장은 비동기로
            LoadFinalStep(newRankData, callback);
        }


        /// <summary>
        /// A null callback is allowed and just skips notification.
        /// </summary>
        private static void LoadFinalStep(Data rankData, Action<Data> callback)
        {
            if (callback != null)
                callback(rankData);
        }

        /// <summary>
        /// Builds a placeholder for failed requests; nextUpdate is left at its default value.
        /// </summary>
        private static Data CreateEmptyRankData(short musicCode)
        {
            MusicRank rawData = new MusicRank();
            {
                rawData.type = MusicRank.Type.Empty;
                rawData.ranking = new MusicRank.Item[0];
            }

            var rankData = new Data(musicCode, rawData);
            return rankData;
        }

        /// <summary>
        /// Copies the identity fields of a user onto a ranking item; score and time are untouched.
        /// </summary>
        public static void UpdateUser(this MusicRank.Item item, IUser user)
        {
            item.objectID = user.objectID;
            item.nickname = user.nickname;
            item.profileImage = user.profileImage;
            item.leaderCard = user.leaderCard;
        }

        public static void UpdateRecord(this MusicRank.Item item, int score, long updatedAt)
        {
            item.highscore = score;
            item.updatedAt = updatedAt;
        }

        /// <summary>
        /// Returns -1 when the left entry stays ahead, 1 when the right one should be ranked above
        /// it, and 0 when all three keys match. Higher score wins, then the larger updatedAt, then
        /// the larger objectID. Example: both scores 9000, left updatedAt 100, right 200, so the
        /// result is 1.
        /// </summary>
        public static int CalcNewRanker(int l_highscore, int r_highscore, long l_updatedAt, long r_updatedAt, long l_objectID, long r_objectID)
        {
            if (l_highscore < r_highscore)
                return 1;
            else if (l_highscore > r_highscore)
                return -1;
            else if (l_updatedAt < r_updatedAt)
                return 1;
            else if (l_updatedAt > r_updatedAt)
                return -1;
            else if (l_objectID < r_objectID)
                return 1;
            else if (l_objectID > r_objectID)
                return -1;
            else return 0;
        }

        /// <summary>
        /// Ranking data for one song. Raw holds the stored form, and List is a sorted view rebuilt
        /// from it.
        /// </summary>
        public class Data
        {
            public short Code
            {
                get;
                private set;
            }

            /// <summary>
            /// The form that is saved to JSON and merged by Migrate; List is derived from it by
            /// Rebuild.
            /// </summary>
            protected MusicRank Raw;

            public Data(short code, MusicRank raw)
            {
                this.Code = code;
                Raw = raw;

                Rebuild();
            }

            /// <summary>
            /// Replaces the raw slot only; List is not rebuilt, so callers either Rebuild or update
            /// the matching MusicRanking themselves.
            /// </summary>
            public void Link(int itemIndex, MusicRank.Item item)
            {
                Raw.ranking[itemIndex] = item;
            }

            /// <summary>
            /// Looked up on every access and not cached.
            /// </summary>
            public MusicControl.Data Music
            {
                get
                {
                    return MusicControl.GetData(Code);
                }
            }

            public List<MusicRanking> List
            {
                get;
                private set;
            }

            /// <summary>
            /// The first element of List, which is the top entry under the last sort; null when the
            /// list is empty.
            /// </summary>
            public MusicRanking WorldRanker
            {
                get
                {
                    if (List != null && 0 < List.Count)
                        return List[0];

                    return null;
                }
            }
            /// <summary>
            /// Set by Rebuild to the entry whose user matches UserControl.ObjectID, or by
            /// requestSuccess when it appends the local record.
            /// </summary>
            public MusicRanking MyRanking
            {
                get;
                set;
            }

            /// <summary>
            /// Refreshes the profile on the user's own entry from UserControl.Me while keeping its
            /// score and time. Raw and the view are both updated so they agree without a Rebuild.
            /// Does nothing when there is no own entry.
            /// </summary>
            public void UpdateMyRankInfo_ForClient()
            {
                MusicRanking myRank = this.MyRanking;
                if (myRank != null)
                {
                    MusicRank.Item item = new MusicRank.Item();
                    {
                        item.UpdateUser(UserControl.Me);
                        item.UpdateRecord(myRank.Score, myRank.UpdatedTimeMs);
                    }
                    this.Link(myRank.RawIndex, item);
                    myRank.UpdateRaw(item);
                }
                else
                {
                    
                }
            }


            /// <summary>
            /// Returns the top entry unless the given user's record ties or beats it, in which case
            /// a new MusicRanking with RawIndex -1 for that user is returned. Example: top score
            /// 9000 against a record of 9500 gives -1? No: CalcNewRanker returns 1, so the user's
            /// entry is returned.
            /// </summary>
            public MusicRanking CalcWorldRanker(User user, Record record)
            {
                MusicRanking worldRanker = this.WorldRanker;
                if (worldRanker != null)
                {
                    if (record != null)
                    {
                        // When the user already holds first place, the top entry is returned
                        // unchanged.
                        if (worldRanker.User.ObjectID != user.objectID)
                        {
                            int compare_result = CalcNewRanker(worldRanker.Score, record.highscore, worldRanker.UpdatedTimeMs, record.updatedAt, worldRanker.User.ObjectID, user.objectID);
                            // A result of 0 also counts, so a full tie on all three keys returns
                            // the given user's entry.
                            if (compare_result != -1)
                            {
                                MusicRank.Item item = new MusicRank.Item();
                                {
                                    item.UpdateUser(user);
                                    item.UpdateRecord(record.highscore, record.updatedAt);
                                }
                                return new MusicRanking(-1, item);
                            }
                        }
                    }
                }
                return worldRanker;
            }

            #region 필드

            public DateTime NextUpdateTime
            {
                get
                {
                    return Raw.nextUpdate.MsToDateTime();
                }
            }

            public MusicRank.Type MusicRankType
            {
                get
                {
                    return Raw.type;
                }
            }
            #endregion



            /// <summary>
            /// Builds one MusicRanking per raw item with RawIndex set to its raw position, then
            /// sorts with Ranking.Compare. After sorting, Rank and RawIndex differ, which is why
            /// Link and UpdateMyRankInfo_ForClient use RawIndex.
            /// </summary>
            public void Rebuild()
            {
                List = new List<MusicRanking>(Raw.ranking.Length);
                for (int i = 0; i < Raw.ranking.Length; ++i)
                    List.Add(new MusicRanking(i, Raw.ranking[i]));
                List.Sort(Ranking.Compare);

                // Cleared first so that a stale own entry does not survive when the user is no
                // longer in the list.
                MyRanking = null;
                long userObjectID = UserControl.ObjectID;
                for (int i = 0; i < List.Count; ++i)
                {
                    var obj = List[i];
                    obj.Rank = i;

                    // If the user appears more than once, the lowest-placed match is the one kept.
                    if (obj.User.ObjectID == userObjectID)
                        MyRanking = obj;
                }
            }

            /// <summary>
            /// Passes the other Data's raw ranking and its list count to MusicRank.Migrate, then
            /// rebuilds the view from the merged raw.
            /// </summary>
            public void Migrate(Data data)
            {
                Raw.Migrate(data.Raw, data.List.Count);
                Rebuild();
            }

            /// 마이랭킹에서는 최신정보를 얻기 위해서 업데이트 시간과 상관 없이 메소드를 통화하도록 했기 때문에
            /// 클라이언트가 가지고 있는 랭킹이 실제보다 낮을 경우 최신으로 업데이트 되지 않을 수 있다
            /// 이문제를 해결하기 위해 랭킹보다 높을 경우 마이 랭킹으로 넣어주기 위한 메서드
            /// 랭킹이 비어있을 경우에도 체크해서 마이랭킹을 넣어준다.
            public void MigrateForMyRank(MusicRanking differenceMyRanking)
            {
                if (this.MyRanking != null)
                {
                    MusicRanking myRanking = this.MyRanking;

                    int compare_result = CalcNewRanker(myRanking.Score, differenceMyRanking.Score, myRanking.UpdatedTimeMs, differenceMyRanking.UpdatedTimeMs, myRanking.User.ObjectID, differenceMyRanking.User.ObjectID);
                    // 1 means the incoming entry ranks above the stored own entry, so it
                    // overwrites the own entry's raw slot and the list is rebuilt.
                    if (compare_result == 1)
                    {
                        MusicRank.Item myRankItem = new MusicRank.Item();
                        myRankItem.UpdateUser(differenceMyRanking.User.Data);
                        myRankItem.UpdateRecord(differenceMyRanking.Score, differenceMyRanking.UpdatedTimeMs);

                        this.Link(myRanking.RawIndex, myRankItem);
                        this.Rebuild();
                    }
                    else
                    {
                        /// RankingControl.Data에 마이랭킹을 넣을 필요가 없을 경우 리턴
                        return;
                    }
                }
                else
                {
                    // With no own entry, a one-item Summary ranking is merged in, limited by
                    // DisplayCount.
                    MusicRank.Item myRankItem = new MusicRank.Item();

                    myRankItem.UpdateUser(differenceMyRanking.User.Data);
                    myRankItem.UpdateRecord(differenceMyRanking.Score, differenceMyRanking.UpdatedTimeMs);

                    MusicRank rankdata = new MusicRank();
                    rankdata.ranking = new MusicRank.Item[] { myRankItem };
                    rankdata.type = MusicRank.Type.Summary;
                    // Carries the current next-update time over so the merge keeps the existing
                    // refresh window.
                    rankdata.nextUpdate = NextUpdateTime.DateTimeToUnixTimeMs();
                    
                    this.Raw.Migrate(rankdata, MusicRankingControl.DisplayCount);

                    this.Rebuild();
                }
            }


            // 데이터를 매번 다운로드 받지 않기 위해서 Json파일로 캐시를 생성한다.
            #region JsonCache
            class JsonCache
            {
                /// <summary>
                /// Public fields so that Newtonsoft.Json serializes and restores them by default.
                /// </summary>
                public short code;
                public MusicRank rankDataRaw;
            }

            /// <summary>
            /// Queues a coroutine that writes the raw ranking to a per-user file. Example: user 42
            /// and code 7 give the data folder followed by "42/7.json".
            /// </summary>
            public void SaveCacheAsync(CancellableSignal signal, Action callback)
            {
                JsonCache jsonCache = new JsonCache();
                jsonCache.code = Code;
                jsonCache.rankDataRaw = Raw;

                string filePath = string.Format("{0}{1}/{2}.json", AssetControl.PATH_FOLDER_DATA, UserControl.ObjectID, Code);

                CoroutineTaskManager.AddTask(OnSave(signal, jsonCache, filePath, callback));
            }

            /// <summary>
            /// Creating the folder, serializing and writing each happen on a separate frame. Any
            /// failure logs, calls the callback and stops; cancellation stops without calling the
            /// callback.
            /// </summary>
            static IEnumerator OnSave(CancellableSignal signal, JsonCache cache, string path, Action callback)
            {
                //Prepare
                {
                    try
                    {
                        string dirPath = Path.GetDirectoryName(path);
                        // Creates the per-user folder the first time a ranking is saved for that
                        // user.
                        if (!Directory.Exists(dirPath))
                            Directory.CreateDirectory(dirPath);
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("MUSICRANK_CONTROL_SAVE_EXCEPT:" + e);

                        if (callback != null)
                            callback();

                        yield break;
                    }
                    // Yielding here spreads the work over frames before the check for
                    // cancellation.
                    yield return 0;

                    if (CancellableSignal.IsCanceled(signal))
                        yield break;
                }

                //serialize
                string jsonText = null;
                {
                    try
                    {
                        jsonText = JsonConvert.SerializeObject(cache);
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("MUSICRANK_CONTROL_SAVE_EXCEPT:" + e);

                        if (callback != null)
                            callback();

                        yield break;
                    }
                    yield return 0;

                    if (CancellableSignal.IsCanceled(signal))
                        yield break;
                }

                //write
                if (jsonText != null)
                {
                    try
                    {
                        File.WriteAllText(path, jsonText, Encoding.UTF8);
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("MUSICRANK_CONTROL_SAVE_EXCEPT:" + e);

                        if (callback != null)
                            callback();

                        yield break;
                    }
                    yield return 0;

                    if (CancellableSignal.IsCanceled(signal))
                        yield break;
                }

                if (callback != null)
                    callback();
            }

            /// <summary>
            /// A missing file calls the callback with null right away, synchronously; otherwise
            /// reading and parsing run as a coroutine.
            /// </summary>
            public static void LoadCacheAsync(CancellableSignal signal, short musicCode, Action<Data> callback)
            {
                string filePath = string.Format("{0}{1}/{2}.json", AssetControl.PATH_FOLDER_DATA, UserControl.ObjectID, musicCode);
                if (!File.Exists(filePath))
                {
                    if (callback != null)
                        callback(null);
                    return;
                }
                Debug.Log(" LoadCacheAsync :: " + filePath);
                CoroutineTaskManager.AddTask(OnLoad(signal, musicCode, filePath, callback));
            }

            /// <summary>
            /// Delivers a Data only when the file parses and Map has no entry for the code yet. In
            /// every other completed case it delivers null; a cancelled run delivers nothing.
            /// </summary>
            private static IEnumerator OnLoad(CancellableSignal signal, short musicCode, string path, Action<Data> callback)
            {
                if (CancellableSignal.IsCanceled(signal))
                    yield break;

                string jsonText = null;
                {
                    try
                    {
                        jsonText = File.ReadAllText(path, Encoding.UTF8);
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("MUSICRANK_CONTROL_SAVE_EXCEPT:" + e);

                        if (callback != null)
                            callback(null);
                        yield break;
                    }
                    yield return 0;

                    if (CancellableSignal.IsCanceled(signal))
                        yield break;
                }

                if (jsonText != null)
                {
                    JsonCache cache = null;
                    {
                        try
                        {
                            cache = JsonConvert.DeserializeObject<JsonCache>(jsonText);
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning("MUSICRANK_CONTROL_SAVE_EXCEPT:" + e);

                            if (callback != null)
                                callback(null);
                            yield break;
                        }
                        yield return 0;

                        if (CancellableSignal.IsCanceled(signal))
                            yield break;
                    }

                    Data rankData = null;
                    if (cache != null)
                    {
                        // A Data already in memory wins over the file and is left as it is.
                        rankData = Get(musicCode);
                        yield return 0;

                        if (CancellableSignal.IsCanceled(signal))
                            yield break;

                        if (rankData == null)   //맵에 없는거면 새로 추가한다.
                        {
                            rankData = new Data(musicCode, cache.rankDataRaw);
                            yield return 0;

                            if (CancellableSignal.IsCanceled(signal))
                                yield break;

                            // Checked again because another request may have filled Map during the
                            // yields above.
                            if (!MusicRankingControl.Map.ContainsKey(musicCode))
                                MusicRankingControl.Map.Add(musicCode, rankData);
                            yield return 0;

                            if (CancellableSignal.IsCanceled(signal))
                                yield break;

                            if (callback != null)
                                callback(rankData);
                            yield break;
                        }
                        else
                        {
                            /// 맵에 있는거면 놔둔다.
                        }
                    }
                }

                // Reached when parsing gave null or an entry already existed, so the callback
                // receives null.
                yield return 0;

                if (CancellableSignal.IsCanceled(signal))
                    yield break;

                if (callback != null)
                    callback(null);
            }

            /// <summary>
            /// Removes both the file and the in-memory entry. A failed delete is only logged, and
            /// the Map entry is still removed, which needs Open to have been called.
            /// </summary>
            public static void DeleteCache(short code)
            {
                string filePath = string.Format("{0}{1}/{2}.json", AssetControl.PATH_FOLDER_DATA, UserControl.ObjectID, code);
                if (File.Exists(filePath))
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning(e);
                    }
                }
                MusicRankingControl.Map.Remove(code);
            }
            #endregion
        }

        /// <summary>
        /// A Ranking that also remembers which raw slot it came from, so edits can be written back
        /// through Data.Link.
        /// </summary>
        public class MusicRanking : Ranking
        {
            public int RawIndex
            {
                get;
                set;
            }

            /// <summary>
            /// Stores the raw position, then copies time, user and score from the item.
            /// </summary>
            public MusicRanking(int rawIndex, MusicRank.Item raw) : base(raw)
            {
                RawIndex = rawIndex;
                UpdateRaw(raw);
            }

            /// <summary>
            /// Refreshes time, user and score from a raw item; Rank and RawIndex are left
            /// unchanged.
            /// </summary>
            public void UpdateRaw(MusicRank.Item raw)
            {
                UpdatedAt = new RankingTime(raw);
                UpdateUser(raw);
                Score = raw.highscore;
            }
        }
    }
}
