/*
 * Asset row for a group: member count, locale names, emblem data, analytics data, a display window
 * and a sort index.
 */
using Newtonsoft.Json;

using com.quaretra.project.client.itf;

namespace com.quaretra.project.client.model.asset {
    public class GroupData : IAsset, ISorted, ITiming {
        /// <summary>
        /// The JSON key equipableSlot fills memberCount.
        /// </summary>
        [JsonProperty("equipableSlot")]
        public short memberCount;

        public int localeName;

        public int cardLocaleName;

        public string emblemImage;

        public short? emblemIndex;

        public string emblemBuiltInResId;

        public string analyticsData;

        [JsonProperty("displayStartAt")]
        public long? timeStartAt { get; set; }

        [JsonProperty("displayEndAt")]
        public long? timeEndAt { get; set; }

        [JsonProperty("orderIndex")]
        public short index { get; set; }
    }
}
