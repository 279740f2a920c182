/*
 * Asset row for a card design: small and large images, theme, group and artist codes, and an
 * optional sale window.
 */
using Newtonsoft.Json;

using com.quaretra.project.client.itf;

namespace com.quaretra.project.client.model.asset {
    public class CardData : IAsset, ITiming {
        public string cardImageSmall;

        public string cardImageLarge;

        public short theme;

        /// <summary>
        /// The JSON keys groupID and artistID fill group and artist; sellStartAt and sellEndAt fill
        /// the timing properties.
        /// </summary>
        [JsonProperty("groupID")]
        public short group;

        [JsonProperty("artistID")]
        public short artist;

        [JsonProperty("sellStartAt")]
        public long? timeStartAt { get; set; }

        [JsonProperty("sellEndAt")]
        public long? timeEndAt { get; set; }

    }
}
