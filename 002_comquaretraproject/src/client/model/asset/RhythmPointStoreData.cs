/*
 * Game-money store row for rhythm points, adding a product image, event code and analytics data.
 */
using Newtonsoft.Json.Linq;

namespace com.quaretra.project.client.model.asset {
    public class RhythmPointStoreData : IOrderedStoreGameMoneyAsset {
        public string productImage;

        public string eventCode;

        public string analyticsData;
    }
}
