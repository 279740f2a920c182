/*
 * Asset row for a hidden game tied to a music code: loading image, optional forced difficulty,
 * rate, condition script and a display window.
 */
using Newtonsoft.Json;

using com.quaretra.project.client.model.type;
using com.quaretra.project.client.itf;

namespace com.quaretra.project.client.model.asset {
    public class HiddenGameData : IAsset, ITiming {
        public short musicCode;

        public string loadingImage;

        public Difficult? forceDifficult;

        public float rate;

        public string conditionScript;

        [JsonProperty("displayStartAt")]
        public long? timeStartAt { get; set; }

        [JsonProperty("displayEndAt")]
        public long? timeEndAt { get; set; }

        /// <summary>
        /// Returns the row as indented JSON of its public members.
        /// </summary>
        public override string ToString() {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
