/*
 * Requests the world-record ranking for one music ID through client.request with the
 * "Ranking"/"GetWorldRecord" action, sending the rank type as its integer value. The parsed
 * "WorldRecordInfoList" entries are handed to the optional callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.quaretra.project.client.model.asset.custom;
using Newtonsoft.Json.Linq;

namespace com.quaretra.project.client.command
{
    /// <summary>
    /// 서버 랭킹 API
    /// </summary>
    public class RankingCommand : ICommand
    {
        public static Client.NetworkHandler getWorldRecord(Action<Client.NetworkHandler, List<MusicRank.Item>> callback, int musicId, MusicRank.Type getRankType)
        {
            return client.request(handle =>
            {
                // Starts as an empty list rather than null, so on failure the callback gets zero
                // items instead of null, unlike the PostBox and Store calls.
                List<MusicRank.Item> list = new List<MusicRank.Item>();

                // A successful reply must include a result whose "WorldRecordInfoList" is an
                // array.
                if (handle.isSucceed)
                {
                    JToken token = (JObject)handle.response.result;
                    Hashtable result = token.ToObject<Hashtable>();
                    JArray array = (JArray)result["WorldRecordInfoList"];

                    list = array.ToObject<List<MusicRank.Item>>();
                }

                if (callback != null) callback(handle, list);
            }, false, "Ranking", "GetWorldRecord",
                new Hashtable {
                    { "UserObjectID", userObjectID },
                    { "AccessToken", accessToken },
                    { "MusicID", musicId },
                    { "GetRankType", (int)getRankType }
                });
        }
    }
}
