/*
 * Base classes for asset rows. Separate bases read the JSON code key as short, int, long or
 * string. The store bases build on the short-coded IAsset, adding quantity, bonus, sale-window
 * times, an order index and a price.
 */
using Newtonsoft.Json;

using com.quaretra.project.client.itf;

namespace com.quaretra.project.client.model.asset {
    public abstract class IAsset {
        public short code;
    }

    public abstract class IAsset32 {
        [JsonProperty("code")]
        public int code32;
    }

    public abstract class IAsset64 {
        [JsonProperty("code")]
        public long code64;
    }

    public abstract class IAssetStr {
        [JsonProperty("code")]
        public string codeStr;
    }

    /// <summary>
    /// sellStartAt and sellEndAt are nullable, so a store row may omit either end of its sale
    /// window.
    /// </summary>
    public abstract class IStoreAsset : IAsset, ITiming {
        public int quantity;

        public int bonusQuantity;

        [JsonProperty("sellStartAt")]
        public long? timeStartAt { get; set; }

        [JsonProperty("sellEndAt")]
        public long? timeEndAt { get; set; }
    }

    public abstract class IOrderedStoreAsset : IStoreAsset, ISorted {
        [JsonProperty("orderIndex")]
        public short index { get; set; }
    }

    public abstract class IOrderedStoreGameMoneyAsset : IOrderedStoreAsset {
        public int price;
    }

    /// <summary>
    /// Real-money rows carry a sku, a target device and a double price, while game-money rows use
    /// an int price.
    /// </summary>
    public abstract class IOrderedStoreRealMoneyAsset : IOrderedStoreAsset {
        public string sku;

        public model.type.Channel targetDevice;

        public double price;
    }
}
