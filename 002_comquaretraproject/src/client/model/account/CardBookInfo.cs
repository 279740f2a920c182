/*
 * Record of one card-book entry: card ID, grade and a creation timestamp, all as properties.
 */
using com.quaretra.project.client.model.type;

namespace com.quaretra.project.client.model.account {
    public class CardBookInfo {
        public short cardID { get; set; }

        public CardGrade grade { get; set; }

        public long createdAt { get; set; }
    }
}
