/*
 * Two reward-progress records. ComebackStatus tracks seven claim flags for one comeback attendance
 * plus an end time. EventStatus tracks an event's value and seven claim flags.
 */
using Newtonsoft.Json;

using com.quaretra.project.client.model.type;

namespace com.quaretra.project.client.model.account {
    public class ComebackStatus {
        public short comebackAttendanceID;

        public bool isTakeReward1;

        public bool isTakeReward2;

        public bool isTakeReward3;

        public bool isTakeReward4;

        public bool isTakeReward5;

        public bool isTakeReward6;

        public bool isTakeReward7;

        public long endAt;
    }

    public class EventStatus {
        public long eventID;

        public int value;

        public bool isTakeReward1;

        public bool isTakeReward2;

        public bool isTakeReward3;

        public bool isTakeReward4;

        public bool isTakeReward5;

        public bool isTakeReward6;

        public bool isTakeReward7;

        /// <summary>
        /// The JSON key endAt fills refreshAt, so the field name differs from the wire name.
        /// </summary>
        [JsonProperty("endAt")]
        public long refreshAt;
    }

}
