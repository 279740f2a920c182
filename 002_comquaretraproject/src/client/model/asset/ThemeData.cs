/*
 * Asset row for a theme: locale name, small and large name images, analytics data, a theme type
 * code and a sort index.
 */
using Newtonsoft.Json;

using com.quaretra.project.client.itf;

namespace com.quaretra.project.client.model.asset {
    public class ThemeData : IAsset, ISorted {
        public int localeName;

        public string nameImageSmall;

        public string nameImageLarge;

        public string analyticsData;

        public short themeTypeCode;

        [JsonProperty("orderIndex")]
        public short index { get; set; }
    }
}
