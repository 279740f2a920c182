/*
 * Asset row giving a sale price for the row's code.
 */
using com.quaretra.project.client.model.type;
using Newtonsoft.Json.Linq;

namespace com.quaretra.project.client.model.asset {
    public class CardSellData : IAsset {
        public int price;
    }
}
