/*
 * Asset row giving an intensify rate that applies between the nullable startAt and endAt times.
 */
using Newtonsoft.Json;

using com.quaretra.project.client.itf;

namespace com.quaretra.project.client.model.asset {
    public class IntensifyTimeData : IAsset, ITiming {
        public short rate;

        [JsonProperty("startAt")]
        public long? timeStartAt { get; set; }

        [JsonProperty("endAt")]
        public long? timeEndAt { get; set; }
    }
}
