/*
 * Game-money store row for headphones, adding a product image, event code and analytics data.
 */
using Newtonsoft.Json.Linq;

namespace com.quaretra.project.client.model.asset {
    public class HeadphoneStoreData : IOrderedStoreGameMoneyAsset {
        public string productImage;

        public string eventCode;

        public string analyticsData;
    }
}
