/*
 * Asset row giving a weekly league reward by class and grade. The JSON key paymentCategory fills
 * itemCategory, next to a quantity.
 */
using Newtonsoft.Json;

using com.quaretra.project.client.model.type;

namespace com.quaretra.project.client.model.asset {
    public class LeagueWeeklyRewardData : IAsset {
        [JsonProperty("paymentCategory")]
        public ItemCategory itemCategory;

        public LeagueWeeklyClass leagueClass;

        public int grade;

        public int quantity;
    }
}
