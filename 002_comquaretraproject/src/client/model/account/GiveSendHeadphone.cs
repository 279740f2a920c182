/*
 * Record of a headphone gift: sender ID, quantity and an optional provided item category.
 */
using com.quaretra.project.client.model.type;

using Newtonsoft.Json;

namespace com.quaretra.project.client.model.account {
    public class GiveSendHeadphone {

        public long senderID;

        public int quantity;

        public ItemCategory? provideItem;
    }
}
