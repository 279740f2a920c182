/*
 * Compact leader-card record whose JSON keys are shortened to c, g and l for card ID, grade and
 * level.
 */
using Newtonsoft.Json;

using com.quaretra.project.client.model.type;

namespace com.quaretra.project.client.model.account {
    public class LeaderCard {
        [JsonProperty("c")]
        public short cardID;

        [JsonProperty("g")]
        public CardGrade grade;

        [JsonProperty("l")]
        public short level;
    }
}
