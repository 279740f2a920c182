/*
 * Game-money store row for recommended items. It adds a description key, product images, analytics
 * data, a payment type and a buy count.
 */
using Newtonsoft.Json.Linq;

namespace com.quaretra.project.client.model.asset {
    public class RecommendStoreData : IOrderedStoreGameMoneyAsset {
        public int description;

        public string productImage;

        public string productSmallImage;

        public string analyticsData;

        public int paymentType;

        public short buyCount;
    }
}
