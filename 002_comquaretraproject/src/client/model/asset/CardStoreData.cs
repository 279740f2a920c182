/*
 * Game-money store row for cards. It adds a payment item category, product image, event code and
 * analytics data.
 */
using com.quaretra.project.client.model.type;
using Newtonsoft.Json.Linq;

namespace com.quaretra.project.client.model.asset {
    public class CardStoreData : IOrderedStoreGameMoneyAsset {
        public ItemCategory paymentCategory;

        public string productImage;

        public string eventCode;

        public string analyticsData;
    }
}
