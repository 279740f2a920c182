/*
 * News row for one target language, with an image, a URI, a sort index and a display window read
 * from startAt and endAt.
 */
using Newtonsoft.Json;

using com.quaretra.project.client.model.type;
using com.quaretra.project.client.itf;


namespace com.quaretra.project.client.model.asset {
    public class NewsData : IAsset, ISorted, ITiming {
        public Language targetLanguage;

        public string image;

        public string uri;

        [JsonProperty("orderIndex")]
        public short index { get; set; }

        [JsonProperty("startAt")]
        public long? timeStartAt { get; set; }

        [JsonProperty("endAt")]
        public long? timeEndAt { get; set; }
    }
}
