/*
 * Update notice row for one target language. It has an optional show limit, subject, description,
 * image, sort index and a display window read from startAt and endAt.
 */
using Newtonsoft.Json;

using com.quaretra.project.client.model.type;
using com.quaretra.project.client.itf;

namespace com.quaretra.project.client.model.asset {
    public class UpdateNoticeData : IAsset, ISorted, ITiming {
        public Language targetLanguage;

        public short? showLimit;

        public string subject;

        public string description;

        public string image;

        [JsonProperty("orderIndex")]
        public short index { get; set; }

        [JsonProperty("startAt")]
        public long? timeStartAt { get; set; }

        [JsonProperty("endAt")]
        public long? timeEndAt { get; set; }
    }
}
