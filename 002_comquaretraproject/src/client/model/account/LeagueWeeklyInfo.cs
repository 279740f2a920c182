/*
 * Holds one week of league standings: the league class, an end time and an array of ranking
 * entries. Each Ranking entry carries user fields, an update time and five numbered music and
 * score pairs. Its leader card is stored as three private fields, and the leaderCard property
 * builds a card from them or splits one into them.
 */
using com.quaretra.project.client.model.account.based;
using com.quaretra.project.client.model.type;
using Newtonsoft.Json;

namespace com.quaretra.project.client.model.account
{
    public class LeagueWeeklyInfo
    {
        public LeagueWeeklyClass leagueClass;
        public long endAt;
        public Ranking[] ranking;

        public class Ranking : IRecord, IUpdatedAt, IUser
        {
            public long objectID { get; set; }
            public string nickname { get; set; }
            public short? profileImage { get; set; }
            public int level { get; set; }
            /// <summary>
            /// JsonProperty makes Newtonsoft read and write these private fields, so the leader
            /// card's parts are kept in the JSON.
            /// </summary>
            [JsonProperty] private short LeaderCardId = 0x00;
            [JsonProperty] private CardGrade LeaderCardGrade;
            [JsonProperty] private short LeaderCardLevel = 0x00;

            public LeaderCard leaderCard
            {
                get
                {
                    // Each get returns a new LeaderCard, so changing that object leaves this entry
                    // as it was; assign the card back through the setter to store a change.
                    return new LeaderCard
                    {
                        cardID = LeaderCardId,
                        grade = LeaderCardGrade,
                        level = LeaderCardLevel
                    };
                }
                set
                {
                    // Null is stored as id 0, grade EMPTY and level 0, so the getter then
                    // returns that empty card, never null.
                    LeaderCardId = value == null ? (short)0 : value.cardID;
                    LeaderCardGrade = value == null ? CardGrade.EMPTY : value.grade;
                    LeaderCardLevel = value == null ? (short)0 : value.level;
                }
            }

            public long updatedAt { get; set; }

            public short music1ID { get; set; }
            public int score1 { get; set; }

            public short music2ID { get; set; }
            public int score2 { get; set; }

            public short music3ID { get; set; }
            public int score3 { get; set; }

            public short music4ID { get; set; }
            public int score4 { get; set; }

            public short music5ID { get; set; }
            public int score5 { get; set; }
        }
    }
}
