/*
 * User model that stores the leader card as three flat JSON fields and exposes them as one
 * LeaderCard object, built on each read and split apart on each write.
 */
using System;

using Newtonsoft.Json;

using com.quaretra.project.client.itf;
using com.quaretra.project.client.model.account.based;
using com.quaretra.project.client.model.type;

namespace com.quaretra.project.client.model.account
{
    public class User : IUser
    {
		public long objectID
		{
			get;
			set;
		}

        public string nickname
        {
            get;
            set;
        }

        public System.Nullable<System.Int16> profileImage
        {
            get;
            set;
        }

        [JsonProperty("LeaderCardId")]
		private System.Int16	LeaderCardId;

        [JsonProperty("LeaderCardGrade")]
		private CardGrade	LeaderCardGrade;

        [JsonProperty("LeaderCardLevel")]
		private System.Int16	LeaderCardLevel;

		public LeaderCard leaderCard
		{
			// Each read builds a new object, so changing it does not update the stored fields.
			get { return new LeaderCard() { cardID = LeaderCardId, grade = LeaderCardGrade, level = LeaderCardLevel }; }
			// Assigning null resets the id and level to 0 and the grade to -1, which is
			// CardGrade.EMPTY.
			set { LeaderCardId = (value == null) ? (System.Int16)0 : value.cardID;
				LeaderCardGrade = (CardGrade)((value == null) ? -1 : (Int32)value.grade);
				LeaderCardLevel = (value == null) ? (System.Int16)0 : value.level; }
		}
	}
}
