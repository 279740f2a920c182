/*
 * Game-money store row for expanding card inventory. It adds the current expand count, payment
 * category, product images, event code and analytics data.
 */
using Newtonsoft.Json.Linq;

using com.quaretra.project.client.model.type;
using com.quaretra.project.client.itf;

namespace com.quaretra.project.client.model.asset {
    public class CardInvenExpandStoreData : IOrderedStoreGameMoneyAsset {
        public int currentExpandCount;

        public ItemCategory paymentCategory;

        public string productImage;

        public string productSmallImage;

        public string eventCode;

        public string analyticsData;
    }
}
