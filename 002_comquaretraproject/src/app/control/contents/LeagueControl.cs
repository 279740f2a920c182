/*
 * Keeps the player's weekly league state in static members and fetches league data, end-of-week
 * rewards and league gifts from the server. GetRank passes the server's league data to Open. Open
 * clears the old state through Close, sorts the non-null rankings and places them into MaxCount
 * slots, then fills the empty slots with placeholder entries for NpcControl. Find, GetRanking,
 * IsReward and the LeagueTakeHeadphone constructor read that static state, so they only give
 * useful results after Open. GetReward builds a Reward that lays out its own ranking slots the
 * same way, using the Promote value from the last Open, and then reports the class change to
 * TapjoyControl and AdjustControl.
 */
namespace com.quaretra.project.app.control.contents
{
    using com.quaretra.project.app.control.based;
    using com.quaretra.project.app.control.contents.model;
    using com.quaretra.project.client;
    using com.quaretra.project.client.command;
    using com.quaretra.project.client.model.account;
    using com.quaretra.project.client.model.account.based;
    using com.quaretra.project.client.model.type;
    using Ext.Collection.AntiGC;
    using Ext.Event;
    using Ext.Unity3D.Cdn;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// 주간 리그 제어 클래스.
    /// </summary>
    public class LeagueControl
    {
        private const string CLASSNAME = "LeagueControl";

        /// <summary>
        /// 주간 유저수. (20)
        /// </summary>
        public static int MaxCount = 20;

        /// <summary>
        /// 승급 수.
        /// </summary>
        public static short ForcedPromote = 5;

        /// <summary>
        /// 리그를 사용중인지 여부.
        /// </summary>
        public static bool IsOpened { get; private set; }

        /// <summary>
        /// 리그 정보를 준비하고 등록합니다.
        /// 주간 유저 수 만큼은 리스트 공간을 Alloc 합니다.
        /// </summary>
        /// <param name="league">주간 리그 데이터.</param>
        public static void Open(LeagueWeeklyInfo league)
        {
            // Close runs first so that reopening drops the previous RankingList. Close does
            // nothing when the league is not open, so a first call is harmless.
            Close();

            IsOpened = true;

            // The class's table row supplies Degrade, Promote, ClassColor and TipImageUrl below.
            // The league class is cast to short for the lookup.
            LeagueWeeklyInfoControl.Data leagueInfo = LeagueWeeklyInfoControl.Find((short)league.leagueClass);

            LeagueClass = league.leagueClass;
            EndTime = league.endAt.MsToDateTime();
            Degrade = leagueInfo.Degrade;
            // ForcedPromote defaults to 5, so the table's Promote is used only when ForcedPromote
            // is set to 0 or less. Whether Promote is positive decides how the slots are laid out
            // below.
            Promote = ForcedPromote > 0 ? ForcedPromote : leagueInfo.Promote;
            ClassColor = leagueInfo.ClassColor;
            TipImageUrl = leagueInfo.TipImageUrl;

            List<WeeklyRanking> sort = new List<WeeklyRanking>();

            // Null server entries are skipped, so sort.Count can be lower than ranking.Length.
            for (int i = 0; i < league.ranking.Length; ++i)
            {
                LeagueWeeklyInfo.Ranking raw = league.ranking[i];

                if (null == raw)
                {
                    continue;
                }

                sort.Add(new WeeklyRanking(raw));
            }

            // Slot order follows Ranking.Compare, so index 0 of the sorted list is the first slot
            // filled.
            sort.Sort(Ranking.Compare);

            RankingList = new FastArray<WeeklyRanking>(MaxCount, MaxCount);

            for (int i = 0; i < sort.Count; ++i)
            {
                WeeklyRanking ranking = sort[i];

                // With Promote > 0 the entries fill from the top, so sorted index i goes to slot
                // i. Otherwise they fill from the bottom: with 15 entries and MaxCount 20, i=0
                // goes to slot 5 and i=14 goes to slot 19, which leaves slots 0 to 4 empty.
                int rank = Promote > 0 ? i : MaxCount - (sort.Count - i);

                if (ranking.IsMe)
                {
                    // 나의 인덱스.
                    MyRanking = ranking;
                    // The player's own entry is kept in MyRanking and refreshed from
                    // UserControl.Me before it is stored.
                    MyRanking.UpdateUser(UserControl.Me);
                }

                RankingList[rank] = ranking;
                // Rank is overwritten with the slot index, so Find(rank) returns the entry whose
                // Rank equals rank.
                RankingList[rank].Rank = rank;
            }

            // NULL 체크 후 비어잇는 슬롯들에는 NPC를 채움.
            for (int i = 0; i < MaxCount; ++i)
            {
                // A slot that was not assigned above reads as null here. After this loop every
                // slot holds an entry.
                WeeklyRanking ranking = RankingList[i];

                if (null == ranking)
                {
                    // A placeholder built from a slot index only has its Rank set; SetupNpc later
                    // turns these slots into NPCs.
                    ranking = new WeeklyRanking(i);
                }

                RankingList[i] = ranking;
            }

            // Weekly NPC Setup
            NpcControl.SetupNpc(RankingList.ToArray(), MaxCount, NpcControl.TYPE.Weekly, Promote);
        }

        /// <summary>
        /// 리그 정보를 초기화 합니다.
        /// </summary>
        public static void Close()
        {
            // Only IsOpened and RankingList are reset. LeagueClass, EndTime, Promote, MyRanking
            // and the other statics keep their last values after Close.
            if (true == IsOpened)
            {
                IsOpened = false;
                RankingList = null;
            }
        }

        /// <summary>
        /// 리그.
        /// </summary>
        public static LeagueWeeklyClass LeagueClass { get; private set; }
        /// <summary>
        /// 종료 시간.
        /// </summary>
        public static DateTime EndTime { get; private set; }
        /// <summary>
        /// 강등.
        /// </summary>
        public static short Degrade { get; private set; }
        /// <summary>
        /// 승급.
        /// </summary>
        public static short Promote { get; private set; }
        /// <summary>
        /// 클래스명.
        /// </summary>
        public static string ClassName { get { var info = IsOpened ? LeagueWeeklyInfoControl.Find((short)LeagueClass) : null; return info != null ? info.ClassName : null; } }
        /// <summary>
        /// 클래스 색.
        /// </summary>
        public static Color32 ClassColor { get; private set; }
        /// <summary>
        /// TIP 이미지 URL.
        /// </summary>
        public static string TipImageUrl { get; private set; }
        /// <summary>
        /// 주간 리그 랭킹 리스트.
        /// </summary>
        public static FastArray<WeeklyRanking> RankingList { get; private set; }
        /// <summary>
        /// 나의 랭킹.
        /// </summary>
        public static WeeklyRanking MyRanking { get; private set; }

        /// <summary>
        /// 주간 리그 랭킹에서 해당 순위를 찾습니다.
        /// </summary>
        /// <param name="rank">순위.</param>
        /// <returns>주간 리그 랭킹.</returns>
        public static WeeklyRanking Find(int rank)
        {
            // Returns null when the league is closed or rank lies outside 0 to RankingList.Count -
            // 1.
            if (true == IsOpened)
            {
                if (rank < 0 || RankingList.Count <= rank)
                {
                    return null;
                }

                WeeklyRanking ranking = RankingList[rank];

                if (null != ranking)
                {
                    return ranking;
                }
            }

            return null;
        }

        /// <summary>
        /// 주간 리그 랭킹에서 해당 객체를 찾습니다.
        /// </summary>
        /// <param name="objectID">객체 아이디.</param>
        /// <returns>주간 리그 랭킹.</returns>
        public static WeeklyRanking GetRanking(long objectID)
        {
            if (true == IsOpened)
            {
                // An objectID of -1 returns null without scanning the list.
                if (-1 == objectID)
                {
                    return null;
                }

                for (int i = 0; i < RankingList.Count; ++i)
                {
                    WeeklyRanking target = RankingList[i];

                    if (null == target)
                    {
                        continue;
                    }

                    // Linear scan; the first entry whose User.ObjectID matches is returned.
                    if (target.User.ObjectID == objectID)
                    {
                        return target;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 주간 리그 종료시간이 지났는지 여부.
        /// </summary>
        /// <param name="now">현재 시간.</param>
        /// <returns>주간 리그 종료시간이 지났는지 여부.</returns>
        public static bool IsReward(DateTime now)
        {
            // Compares only EndTime and ignores IsOpened. Before any Open, EndTime is
            // default(DateTime), so this returns true for any now.
            return EndTime <= now;
        }

        /// <summary>
        /// 주간 리그 랭킹을 가져옵니다.
        /// </summary>
        /// <param name="callback"></param>
        public static void GetRank(Action<API_RESULT> callback)
        {
            // The callback may be null. On failure the league state is left as it was and Except
            // is reported.
            LeagueWeekly.getRank((handle, rank) =>
            {
                if (false == handle.isSucceed)
                {
                    if (null != callback)
                    {
                        callback.Invoke(API_RESULT.Except);
                    }

                    return;
                }

                // Open runs before the notifications so that listeners read the new ranking, class
                // and colour.
                Open(rank);

                // Both broadcasts carry a null payload; they only tell listeners that league data
                // and emblem data changed.
                BroadcastTunnel<string, object [ ]>.Notify("com.quaretra.account.user.league", null);
                BroadcastTunnel<string, object [ ]>.Notify("com.quaretra.account.user.emblem", null);

                if (null != callback)
                {
                    callback.Invoke(API_RESULT.Ok);
                }
            });
        }

        /// <summary>
        /// 주간 리그 보상 정보를 요청합니다.
        /// </summary>
        /// <param name="callback"></param>
        public static void GetReward(Action<API_RESULT, Reward> callback)
        {
            LeagueWeekly.getWeeklyReward(delegate (Client.NetworkHandler handle, LeagueWeeklyReward leagueReward)
            {
                if (true == handle.isSucceed)
                {
                    // The Reward constructor rebuilds the weekly NPC slots from the reward ranking
                    // before SetBuilding below.
                    Reward reward = new Reward(leagueReward);

                    // Weekly NPC Setup
                    NpcControl.SetBuilding(NpcControl.TYPE.Weekly, true);

                    // Tapjoy GiftDelivery
                    TapjoyContentsControl.SendProvideList(reward.ProvideList, "normal", "rewardLeague");

                    // Tapjoy Track
                    // 05_league
                    // | result
                    // |- success, if(Class up : Class riseOrDescend)
                    // ||- value : Class from
                    // |   riseOrDescend : Class to
                    //
                    // |- value : Class to
                    // |   failure, if(Class down : Class riseOrDescend)

                    string successValue = null;
                    string failureValue = null;
                    // value stays empty when UpdateClass is not one of CLASS_A to CLASS_L, and the
                    // empty value is still sent to tracking.
                    string value = string.Empty;

                    switch (reward.UpdateClass)
                    {
                        case LeagueWeeklyClass.CLASS_A:
                            value = "bronze 01";
                            break;
                        case LeagueWeeklyClass.CLASS_B:
                            value = "bronze 02";
                            break;
                        case LeagueWeeklyClass.CLASS_C:
                            value = "bronze 03";
                            break;
                        case LeagueWeeklyClass.CLASS_D:
                            value = "silver 01";
                            break;
                        case LeagueWeeklyClass.CLASS_E:
                            value = "silver 02";
                            break;
                        case LeagueWeeklyClass.CLASS_F:
                            value = "silver 03";
                            break;
                        case LeagueWeeklyClass.CLASS_G:
                            value = "gold 01";
                            break;
                        case LeagueWeeklyClass.CLASS_H:
                            value = "gold 02";
                            break;
                        case LeagueWeeklyClass.CLASS_I:
                            value = "gold 03";
                            break;
                        case LeagueWeeklyClass.CLASS_J:
                            value = "platinum 01";
                            break;
                        case LeagueWeeklyClass.CLASS_K:
                            value = "platinum 02";
                            break;
                        case LeagueWeeklyClass.CLASS_L:
                            value = "platinum 03";
                            break;
                    }

                    // This relies on the enum's numeric order. A higher UpdateClass is sent as a
                    // success, a lower one as a failure, and an equal class leaves both null so
                    // that only value is sent.
                    if (reward.LeagueClass < reward.UpdateClass)
                    {
                        successValue = value;
                    }
                    else if (reward.LeagueClass > reward.UpdateClass)
                    {
                        failureValue = value;
                    }

                    TapjoyControl.TrackEvent("05_league", "result", successValue, failureValue, value, 1);

                    // Adjust Event Track
                    string eventToken = string.Empty;

                    // eventToken stays empty for a class outside A to L and is still passed to
                    // AdjustControl.TrackEvent.
                    switch (reward.UpdateClass)
                    {
                        case LeagueWeeklyClass.CLASS_A:
                            eventToken = "ADJUST_EVENT_TOKEN_CLASS_A";
                            break;
                        case LeagueWeeklyClass.CLASS_B:
                            eventToken = "ADJUST_EVENT_TOKEN_CLASS_B";
                            break;
                        case LeagueWeeklyClass.CLASS_C:
                            eventToken = "ADJUST_EVENT_TOKEN_CLASS_C";
                            break;
                        case LeagueWeeklyClass.CLASS_D:
                            eventToken = "ADJUST_EVENT_TOKEN_CLASS_D";
                            break;
                        case LeagueWeeklyClass.CLASS_E:
                            eventToken = "ADJUST_EVENT_TOKEN_CLASS_E";
                            break;
                        case LeagueWeeklyClass.CLASS_F:
                            eventToken = "ADJUST_EVENT_TOKEN_CLASS_F";
                            break;
                        case LeagueWeeklyClass.CLASS_G:
                            eventToken = "ADJUST_EVENT_TOKEN_CLASS_G";
                            break;
                        case LeagueWeeklyClass.CLASS_H:
                            eventToken = "ADJUST_EVENT_TOKEN_CLASS_H";
                            break;
                        case LeagueWeeklyClass.CLASS_I:
                            eventToken = "ADJUST_EVENT_TOKEN_CLASS_I";
                            break;
                        case LeagueWeeklyClass.CLASS_J:
                            eventToken = "ADJUST_EVENT_TOKEN_CLASS_J";
                            break;
                        case LeagueWeeklyClass.CLASS_K:
                            eventToken = "ADJUST_EVENT_TOKEN_CLASS_K";
                            break;
                        case LeagueWeeklyClass.CLASS_L:
                            eventToken = "ADJUST_EVENT_TOKEN_CLASS_L";
                            break;
                    }

                    AdjustControl.TrackEvent(eventToken);

                    if (null != callback)
                    {
                        callback.Invoke(API_RESULT.Ok, reward);
                    }

                }
                else
                {
                    // The server codes -11001, -11002 and -11003 map to NotRewardTiming,
                    // RewardPeriodOver and HaveReward. Any other code becomes Except, and every
                    // failure passes a null Reward.
                    switch (handle.code)
                    {
                        case -11001: // 보상 시간이 아님.
                            if (null != callback)
                            {
                                callback.Invoke(API_RESULT.NotRewardTiming, null);
                            }
                            break;
                        case -11002:
                            if (null != callback)
                            {
                                callback.Invoke(API_RESULT.RewardPeriodOver, null);
                            }
                            break;
                        case -11003:
                            if (null != callback)
                            {
                                callback.Invoke(API_RESULT.HaveReward, null);
                            }
                            break;
                        default:
                            if (null != callback)
                            {
                                callback.Invoke(API_RESULT.Except, null);
                            }
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// 리그 선물함 헤드폰 모두 가져오기.
        /// </summary>
        /// <param name="callback"></param>
        public static void TakeLeagueGiftAll(Action<API_RESULT, List<LeagueTakeHeadphone>> callback)
        {
            LeagueWeekly.takeLeagueGiftAll((handle, list) =>
            {
                if (true == handle.isSucceed)
                {
                    // When the server list is null or empty, takeList stays null and the callback
                    // still gets Ok with a null list.
                    List<LeagueTakeHeadphone> takeList = null;

                    if ((null != list) && (0 < list.Count))
                    {
                        // length counts null entries too; the headphone credit and the tracked
                        // quantity are the summed gift quantities of the non-null entries.
                        int length = list.Count;
                        int quantity = 0;
                        takeList = new List<LeagueTakeHeadphone>();
                        
                        for (int i = 0; i < length; ++i)
                        {
                            GiveSendHeadphone raw = list[i];

                            if (null == raw)
                            {
                                continue;
                            }

                            takeList.Add(new LeagueTakeHeadphone(raw));
                            // A quantity counts even when the sender is not found in the weekly
                            // ranking and the LeagueTakeHeadphone entry is left empty.
                            quantity += raw.quantity;
                        }

                        // Add Free Headphone
                        UserControl.FreeHeadphone += quantity;

                        // Tapjoy Track - Event(ID) : 리그-순위밀리기
                        // 01_economy
                        // | 07_earnHeadphone
                        // |- normal
                        // ||- quantity : 헤드폰 수

                        TapjoyControl.TrackEvent("01_economy", "07_earnHeadphone", "normal", null, "quantity", quantity, "FREE_leagueFallAstern", quantity);
                    }

                    // UserControl.FreeHeadphone is increased before the callback, so the callback
                    // already sees the new total.
                    if (null != callback)
                    {
                        callback.Invoke(API_RESULT.Ok, takeList);
                    }

                }
                else
                {
                    if (null != callback)
                    {
                        callback.Invoke(API_RESULT.Except, null);
                    }
                }
            });
        }

        /// <summary>
        /// 주간 리그 내 버젼입니다. (클라이언트 전용)
        /// </summary>
        public class WeeklyRanking : Ranking
        {
            /// <summary>
            /// A placeholder slot entry: only Rank is set. Open creates these for slots with no
            /// player.
            /// </summary>
            public WeeklyRanking(int rank)
            {
                Rank = rank;
            }

            public WeeklyRanking(LeagueWeeklyInfo.Ranking raw) : base(raw)
            {
                UpdatedAt = new RankingTime(raw);
                Record = new RankingRecord(raw);

                // Score comes from the RankingRecord's TotalScore, which is built from the same
                // raw entry.
                Score = Record.TotalScore;
            }
        }

        public class RewardRanking : Ranking
        {
            public RewardRanking(int rank)
            {
                Rank = rank;
            }

            /// <summary>
            /// A reward-ranking entry; only UpdatedAt and Score are set beyond what the base
            /// constructor takes from raw.
            /// </summary>
            public RewardRanking(LeagueWeeklyReward.Ranking raw) : base(raw)
            {
                UpdatedAt = new RankingTime(raw);

                // RewardRanking takes its Score straight from the raw totalScore and builds no
                // RankingRecord.
                Score = raw.totalScore;
            }
        }

        /// <summary>
        /// 리그 보상.
        /// 클라이언트 전용으로 변경해서 사용합니다.
        /// </summary>
        public class Reward
        {
            public LeagueWeeklyClass LeagueClass
            {
                // LeagueClass and UpdateClass read and write the stored model directly, so setting
                // them changes the LeagueWeeklyReward passed in.
                get { return model.leagueClass; }
                set { model.leagueClass = value; }
            }

            public LeagueWeeklyClass UpdateClass
            {
                get { return model.updateClass; }
                set { model.updateClass = value; }
            }

            public List<ProvideControl.Data> ProvideList { get; private set; }

            public FastArray<RewardRanking> RankingList { get; private set; }
            public RewardRanking MyRanking { get; private set; }

            private LeagueWeeklyReward model;

            public Reward(LeagueWeeklyReward model)
            {
                // The model is kept by reference; the two class properties above go through it.
                this.model = model;

                // Reward
                ProvideList = new List<ProvideControl.Data>();

                // Null reward entries are skipped, so ProvideList can be shorter than
                // model.reward.
                for (int rewardIndex = 0; rewardIndex < model.reward.Length; ++rewardIndex)
                {
                    RecentProvide raw = model.reward[rewardIndex];

                    if (null == raw)
                    {
                        continue;
                    }

                    ProvideList.Add(new ProvideControl.Data(raw));
                }

                // Ranking
                List<RewardRanking> sort = new List<RewardRanking>();

                for (int i = 0; i < model.ranking.Length; ++i)
                {
                    LeagueWeeklyReward.Ranking raw = model.ranking[i];

                    if (null == raw)
                    {
                        continue;
                    }

                    sort.Add(new RewardRanking(raw));
                }

                sort.Sort(Ranking.Compare);

                // MaxCount and Promote here are the outer class's statics, so the layout matches
                // the last Open. If Open never ran, Promote is 0 and the entries fill from the
                // bottom.
                RankingList = new FastArray<RewardRanking>(MaxCount, MaxCount);

                for (int i = 0; i < sort.Count; ++i)
                {
                    // The same placement as Open: 15 entries with Promote 0 go to slots 5 to 19,
                    // and with Promote > 0 they go to slots 0 to 14.
                    int rank = Promote > 0 ? i : MaxCount - (sort.Count - i);

                    // MyRanking stays null when no entry has IsMe set.
                    if (sort [ i ].IsMe)
                    {
                        // 나의 인덱스.
                        MyRanking = sort [ i ];
                    }

                    RankingList [ rank ] = sort[ i ];
                    RankingList [ rank ].Rank = rank;
                }

                // NULL 체크 후 비어잇는 슬롯들에는 NPC를 채움.
                for (int i = 0; i < MaxCount; ++i)
                {
                    // Unassigned slots read as null and get a RewardRanking placeholder that
                    // carries only its slot index as Rank.
                    RewardRanking ranking = RankingList [ i ];

                    if (null == ranking)
                    {
                        ranking = new RewardRanking(i);
                    }

                    // After this loop every reward slot holds an entry, which the
                    // NpcControl.SetupNpc call below relies on.
                    RankingList [ i ] = ranking;
                }

                // Weekly NPC Setup
                NpcControl.SetupNpc(RankingList.ToArray(), MaxCount, NpcControl.TYPE.Weekly, Promote);
            }
        }

        /// <summary>
        /// 리그 매일 가져오기 보상.
        /// 클라이언트 전용으로 변경해서 사용합니다.
        /// </summary>
        public class LeagueTakeHeadphone
        {
            public string Nickname { get; set; }
            public WWWFile.DownloadPath ProfilePath { get; set; }
            public int Quantity { get; set; }

            public LeagueTakeHeadphone()
            {

            }

            public LeagueTakeHeadphone(GiveSendHeadphone sender)
            {
                // The sender is looked up in the current weekly RankingList. If the league is
                // closed or the sender is not listed, Nickname and ProfilePath stay null and
                // Quantity stays 0.
                WeeklyRanking ranking = GetRanking(sender.senderID);

                if (null != ranking)
                {
                    Nickname = ranking.Name;
                    ProfilePath = ranking.ProfileArtistCode.ToProfilePath();
                    Quantity = sender.quantity;
                }
            }
        }
    }
}
