/*
 * Asset row for a cash purchase event. It links a diamond store code with a buy count, product
 * image and payment category, and is active between the startAt and endAt times.
 */
using Newtonsoft.Json;

using com.quaretra.project.client.model.type;
using com.quaretra.project.client.itf;


namespace com.quaretra.project.client.model.asset {
    public class CashPurchaseEventData : IAsset, ITiming {
        public string productImage;

        public ItemCategory paymentCategory;

        public short diamondStoreCode;

        public short buyCount;

        [JsonProperty("startAt")]
        public long? timeStartAt { get; set; }

        [JsonProperty("endAt")]
        public long? timeEndAt { get; set; }
    }
}
