/*
 * Holds two server fields that arrive as JSON text and exposes them as typed values. Each get
 * deserializes the text again, and each set serializes the value again.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace com.quaretra.project.client.model.account
{
    public class RecentProvideWithEvents
    {
        [JsonProperty("RecentProvideList")]
        private string RecentProvideListStr;

        [JsonProperty("EffectedEvent")]
        private string EffectedEventStr;

        public List<RecentProvide> recentProvidedList
        {
            // A null or empty string reads as null. Each read yields a new list, so changing that
            // list does not change the stored text.
            get { return (string.IsNullOrEmpty(RecentProvideListStr)) ? null : JsonConvert.DeserializeObject<List<RecentProvide>>(RecentProvideListStr); }
            set { RecentProvideListStr = (value == null) ? null : JsonConvert.SerializeObject(value); }
        }

        public System.Int16[] effectedEvent
        {
            get { return (string.IsNullOrEmpty(EffectedEventStr)) ? null : JsonConvert.DeserializeObject<System.Int16[]>(EffectedEventStr); }
            set { EffectedEventStr = (value == null) ? null : JsonConvert.SerializeObject(value); }
        }
    }
}
