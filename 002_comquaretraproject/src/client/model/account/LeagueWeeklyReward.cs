/*
 * Weekly league result. The reward and ranking lists arrive as JSON strings and are exposed
 * through properties that parse or serialize those strings with Json.NET.
 */
using Newtonsoft.Json;

using com.quaretra.project.client.model.type;
using com.quaretra.project.client.model.account.based;

namespace com.quaretra.project.client.model.account {
    public class LeagueWeeklyReward {
        public class Ranking : User, IUpdatedAt {
            public int totalScore;

            /// <summary>
            /// The JSON key is updateAt, not updatedAt.
            /// </summary>
            [JsonProperty("updateAt")]
            public long updatedAt { get; set; }
        }

        public LeagueWeeklyClass leagueClass;

        public LeagueWeeklyClass updateClass;

        [JsonProperty("Reward")]
        public string rewardStr;

        [JsonProperty("RankInfo")]
        public string rankingStr;

        /// <summary>
        /// Deserializes on every get, so each read returns new objects. Edits to them are lost
        /// unless the array is assigned back. Setting null stores null.
        /// </summary>
        public RecentProvide[] reward {
            get {
                return JsonConvert.DeserializeObject<RecentProvide[]>(rewardStr);
            }
            set {
                rewardStr = value == null ? null
                    : JsonConvert.SerializeObject(value);
            }
        }

        public Ranking[] ranking {
            get {
                return JsonConvert.DeserializeObject<Ranking[]>(rankingStr);
            }
            set {
                rankingStr = value == null ? null
                    : JsonConvert.SerializeObject(value);
            }
        }
    }
}
