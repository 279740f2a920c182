/*
 * Record of a provided item: tag, item category, quantity and a raw Context value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using com.quaretra.project.client.model.type;

namespace com.quaretra.project.client.model.account {
    public class RecentProvide {
        public string tag;

        public ItemCategory item;

        public int quantity;

        [JsonProperty("Context")]
        public JValue contextStr;

        /// <summary>
        /// Parses the text of contextStr as a JSON array on every read, so each get returns a new
        /// JArray.
        /// </summary>
        public JArray context {
            get {
                return JsonConvert.DeserializeObject<JArray>(contextStr.ToString());
            }
        }
    }
}
