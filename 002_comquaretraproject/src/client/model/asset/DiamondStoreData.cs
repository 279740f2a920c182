/*
 * Real-money store row for diamonds, adding a product image, currency code and analytics data.
 */
namespace com.quaretra.project.client.model.asset {
    public class DiamondStoreData : IOrderedStoreRealMoneyAsset {
        public string productImage;

        public string currencyCode;

        public string analyticsData;
    }
}
