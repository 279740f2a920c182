/*
 * Asset row for a comeback bonus: a term value plus a window on last login time, read from
 * lastLoginStartAt and lastLoginEndAt.
 */
using Newtonsoft.Json;

using com.quaretra.project.client.model.type;
using com.quaretra.project.client.itf;

namespace com.quaretra.project.client.model.asset {
    public class CombackBonusData : IAsset, ITiming {
        public int term;

        [JsonProperty("lastLoginStartAt")]
        public long? timeStartAt { get; set; }

        [JsonProperty("lastLoginEndAt")]
        public long? timeEndAt { get; set; }
    }
}
