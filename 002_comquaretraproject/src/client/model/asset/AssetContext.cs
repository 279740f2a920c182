/*
 * Asset version manifest whose Context JSON string is parsed on first use into a map from key to a
 * file and version.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace com.quaretra.project.client.model.asset {
    public class AssetContext {
        public int version;

        [JsonProperty("Context")]
        private string ContextStr;

        public class Context {
            public string file;

            public int version;
        }

        private Dictionary<string, Context> ContextDic;
        public IDictionary<string, Context> context {
            get {
                // Parsed once and then cached, so later changes to ContextStr are not seen.
                if (ContextDic != null) {
                    return ContextDic;
                }

                ContextDic = JsonConvert.DeserializeObject<Dictionary<string, Context>>(ContextStr);

                return ContextDic;
            }
        }

        /// <summary>
        /// Serializing reads the public context property, so this also triggers the parse and
        /// outputs both the raw string and the map.
        /// </summary>
        public override string ToString() {
            return JsonConvert.SerializeObject(this, Formatting.Indented).ToString();
        }
    }
}
