/*
 * NPC row with a nickname key and an artist code read from artistID.
 */
using Newtonsoft.Json;

namespace com.quaretra.project.client.model.asset {
    public class NpcData : IAsset {
        public int nickname;

        [JsonProperty("artistID")]
        public short artist;
    }
}
