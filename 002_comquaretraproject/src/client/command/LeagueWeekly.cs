/*
 * Fetches weekly league data for the signed-in user and converts the JSON result into client
 * models before calling back. Every request sends Client.userObjectID and Client.accessToken, read
 * at the moment the method is called, and uses the request overload without a timeout argument. If
 * a request fails, the callback still runs but receives a null model, so callers must check
 * handle.isSucceed before using the second argument.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.type;


///
/// LeagueWeekly
///
namespace com.quaretra.project.client.command
{
    public class LeagueWeekly : ICommand
    {
        #region //!ランキングデータ取得
        /// <summary>
        /// ランキングデータ取得
        /// </summary>
        /// <param name="callback">コールバック</param>
        public static Client.NetworkHandler getRank(Action<Client.NetworkHandler, LeagueWeeklyInfo> callback)
        {
            return client.request(
                (handle) =>  {
                    LeagueWeeklyInfo weeklyInfo = null;
                    if (handle.isSucceed)
                    {
                        // Assumes the result is a JSON object. Its fields are bound straight onto
                        // LeagueWeeklyInfo by Newtonsoft's name matching.
                        JObject dictionary = (JObject)handle.response.result;
                        weeklyInfo = dictionary.ToObject<LeagueWeeklyInfo>();
                    }
                    if(callback != null) callback(handle, weeklyInfo);
                }, false,
                "LeagueWeekly", "GetRank", new Hashtable() {
                {"UserObjectID", Client.userObjectID},
                {"AccessToken", Client.accessToken},
            });
        }
        #endregion

        #region //!報酬情報取得
        /// <summary>
        /// 報酬情報取得
        /// </summary>
        /// <param name="callback">コールバック</param>
        public static Client.NetworkHandler getWeeklyReward(Action<Client.NetworkHandler, LeagueWeeklyReward> callback)
        {
            return client.request(
                (handle) =>
                {
                    LeagueWeeklyReward leagueWeeklyReward = null;
                    if(handle.isSucceed)
                    {
                        JObject dictionary = (JObject)handle.response.result;
                        // Converting to a Hashtable leaves nested arrays as JSON tokens. That is
                        // why RankInfo and Reward are turned back into text and re-read with
                        // JArray.Parse below.
                        var result = dictionary.ToObject<Hashtable>();
                        leagueWeeklyReward = new LeagueWeeklyReward();
                        // ToString followed by int.Parse accepts either a JSON integer or a
                        // numeric string; for example, 2 becomes (LeagueWeeklyClass)2. A
                        // non-numeric value throws before the callback runs.
                        leagueWeeklyReward.leagueClass = (LeagueWeeklyClass)(int.Parse(result["LeagueClass"].ToString()));
                        leagueWeeklyReward.updateClass = (LeagueWeeklyClass)(int.Parse(result["UpdateClass"].ToString()));
                        JArray rankInfoArray = JArray.Parse(result["RankInfo"].ToString());
                        // Each RankInfo element is bound by name to LeagueWeeklyReward.Ranking. An
                        // empty array yields an empty ranking, not null.
                        leagueWeeklyReward.ranking = rankInfoArray.ToObject<LeagueWeeklyReward.Ranking[]>();
                        JArray rewardArray = JArray.Parse(result["Reward"].ToString());
                        leagueWeeklyReward.reward = rewardArray.ToObject<RecentProvide[]>();
                    }
                    if (callback != null) callback(handle, leagueWeeklyReward);
                }, false,
                "LeagueWeekly", "GetReward", new Hashtable()
                {
                    {"UserObjectID", Client.userObjectID},
                    {"AccessToken", Client.accessToken},
                });
        }
        #endregion

        #region リーグ賞品受け取り
        /// <summary>
        ///  リーグ賞品受け取り
        /// </summary>
        /// <param name="callback">コールバック</param>
        public static Client.NetworkHandler takeLeagueGiftAll(Action<Client.NetworkHandler, List<GiveSendHeadphone>> callback)
        {
            return client.request(
                (handle) => {
                    List<GiveSendHeadphone> giveSendHeadphoneList = null;
                    if (handle.isSucceed)
                    {
                        JObject dictionary = (JObject)handle.response.result;
                        Hashtable result = dictionary.ToObject<Hashtable>();
                        // Here the nested array is cast directly instead of being re-parsed. This
                        // works because the Hashtable conversion keeps arrays as JArray.
                        JArray GiveSendHeadphoneList = (JArray)result["GiveSendHeadphoneList"];
                        giveSendHeadphoneList = GiveSendHeadphoneList.ToObject<List<GiveSendHeadphone>>();
                    }
                    // On failure the list passed to the callback is null rather than empty.
                    if (callback != null) callback(handle, giveSendHeadphoneList);
                }, false,
                "LeagueWeekly", "TakeLeagueGiftAll", new Hashtable() {
                    {"UserObjectID", Client.userObjectID},
                    {"AccessToken", Client.accessToken},
                });
        }
        #endregion
    }
}
