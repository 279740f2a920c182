/*
 * Postbox message record. Item and quantity are nullable, so a message can carry no item at all;
 * it also has sender, type, subject, description, status and expiry time.
 */
using Newtonsoft.Json;

using com.quaretra.project.client.model.type;

namespace com.quaretra.project.client.model.account {
    public class Message {
        public long objectID;

        public ItemCategory? provideItem;

        public int? quantity;

        public string sender;

        public MessageType type;

        public string subject;

        public string description;

        public MessageStatus status;

        public long expiredAt;
    }
}
