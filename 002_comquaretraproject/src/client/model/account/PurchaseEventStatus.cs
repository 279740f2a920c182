/*
 * Pairs a purchase event code with a count, both stored as short.
 */
using com.quaretra.project.client.model.type;

using Newtonsoft.Json;

namespace com.quaretra.project.client.model.account {
    public class PurchaseEventStatus {
        public short code;

        public short count;
    }
}
