/*
 * Intensify response: the results come from the intensifyResult JSON key, alongside the card and
 * the provided item.
 */
using Newtonsoft.Json;

using com.quaretra.project.client.model.type;

namespace com.quaretra.project.client.model.account {
    public class CardIntensify {
        [JsonProperty("intensifyResult")]

        public CardIntensifyResult[] result;

        public Card card;

        public RecentProvide provide;
    }
}
