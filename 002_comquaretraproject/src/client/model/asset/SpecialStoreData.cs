/*
 * Real-money store row for special offers. It has popup text keys, a print sight, an action type
 * and count, a day count, analytics data and a currency code.
 */
using com.quaretra.project.client.model.type;
using Newtonsoft.Json;

namespace com.quaretra.project.client.model.asset {
    public class SpecialStoreData : IOrderedStoreRealMoneyAsset {
        public string productImage;

        /// <summary>
        /// The key names are shifted: popupSubject fills subject, popupMessage fills description,
        /// and description fills detailDescription.
        /// </summary>
        [JsonProperty("popupSubject")]
        public int subject;

        [JsonProperty("popupMessage")]
        public int description;

        [JsonProperty("description")]
        public int detailDescription;

        public PrintSight printSight;

        public ActionType actionType;

        public short actionCount;

        public short dayCount;

        public string analyticsData;

        public string currencyCode;
    }
}
