/*
 * Holds a song's ranking and merges rankings together. Create builds one from JSON text or an item
 * array and stamps every item with the same updatedAt. Migrate folds another ranking into this
 * one, keeping the newer data for each objectID, then sorts by score and cuts the list to a given
 * length.
 */
using System;

using Newtonsoft.Json;

using com.quaretra.project.client.model.account.based;

using System.Collections.Generic;

namespace com.quaretra.project.client.model.asset.custom {
    public class MusicRank {
        public enum Type {
            Empty,
            Summary,
            Full,
        }

        /// <summary>
        /// The leader card is stored as flat LeaderCardId, LeaderCardGrade and LeaderCardLevel JSON
        /// keys, not as a nested object.
        /// </summary>
        public class Item : IUpdatedAt, IUser {
            [JsonProperty("LeaderCardId")]
            private short LeaderCardId;

            [JsonProperty("LeaderCardGrade")]
            private com.quaretra.project.client.model.type.CardGrade LeaderCardGrade;

            [JsonProperty("LeaderCardLevel")]
            private short LeaderCardLevel;

            public long objectID { get; set; }

            public string nickname { get; set; }

            public short? profileImage { get; set; }

            public com.quaretra.project.client.model.account.LeaderCard leaderCard {
                // Builds a new LeaderCard on each get, so editing the returned object leaves the
                // item unchanged; assign it back instead.
                get {
                    return new com.quaretra.project.client.model.account.LeaderCard() {
                        cardID = LeaderCardId,
                        grade = LeaderCardGrade,
                        level = LeaderCardLevel,
                    };
                }
                set {
                    // A null value resets the fields to card ID 0, grade cast from -1 and level 0.
                    LeaderCardId = value == null ? (short)0 : value.cardID;
                    LeaderCardGrade = value == null ? (com.quaretra.project.client.model.type.CardGrade)(-1)
                        : value.grade;
                    LeaderCardLevel = value == null ? (short)0 : value.level;
                }
            }

            public int highscore { get; set; }

            public long updatedAt { get; set; }
        }

        public Type type { get; set; }

        public long nextUpdate { get; set; }

        public Item[] ranking { get; set; }
        public static MusicRank Create(string jsonText, MusicRank.Type type, long updatedAt, long nextUpdate) {
            var result = new MusicRank();

            result.type = type;
            result.nextUpdate = nextUpdate;

            // Any updatedAt values in the JSON are overwritten by the loop below.
            result.ranking = JsonConvert.DeserializeObject<MusicRank.Item[]>(jsonText);

            for (int i = 0, size = result.ranking.Length; i < size; ++i) {
                result.ranking[i].updatedAt = updatedAt;
            }

            return result;
        }

        public static MusicRank Create(MusicRank.Item[] items, MusicRank.Type type, long updatedAt, long nextUpdate) {
            var result = new MusicRank();

            result.type = type;
            result.nextUpdate = nextUpdate;
            // The array is used as given, not copied, so the caller's items also get their
            // updatedAt overwritten.
            result.ranking = items;

            for (int i = 0, size = result.ranking.Length; i < size; ++i) {
                result.ranking[i].updatedAt = updatedAt;
            }

            return result;
        }

        public void Migrate(MusicRank another, int cutline) {
            // The list is a copy, but it holds the same item objects, so updates in the loop
            // change this ranking's items in place.
            var result = new List<Item>(ranking);

            for (int i = 0, size = another.ranking.Length; i < size; ++i) {
                bool isDiscard = false;
                var addon = another.ranking[i];

                // Matching is done only against this ranking, so two incoming items with the same
                // objectID are both added.
                for (int j = 0, rsize = ranking.Length; j < rsize; ++j) {
                    var record = ranking[j];

                    if (record == addon) {
                        isDiscard = true;
                        break;
                    }

                    // For the same user, the newer record's fields win. Either way the incoming
                    // item is not added.
                    if (record.objectID == addon.objectID) {
                        if (record.updatedAt < addon.updatedAt) {
                            record.nickname = addon.nickname;
                            record.profileImage = addon.profileImage;
                            record.leaderCard = addon.leaderCard;
                            record.highscore = addon.highscore;
                            record.updatedAt = addon.updatedAt;
                        }

                        isDiscard = true;
                        break;
                    }
                }

                if (isDiscard) {
                    continue;
                }

                result.Add(addon);
            }

            // Sorts by higher highscore, then newer updatedAt, then larger objectID. Scores 900
            // and 900 with updatedAt 5 and 7 put the updatedAt 7 item first.
            result.Sort((l, r) => {
                return l.highscore < r.highscore ? 1 : l.highscore > r.highscore ? -1
                    : l.updatedAt < r.updatedAt ? 1 : l.updatedAt > r.updatedAt ? -1
                    : l.objectID < r.objectID ? 1 : l.objectID > r.objectID ? -1
                    : 0;
            });

            // Removes every index from cutline up. With cutline 3 and five items, indices 4 and 3
            // go and three items remain; a cutline of Count or more removes nothing.
            for (int i = result.Count - 1; i >= cutline; --i) {
                result.RemoveAt(i);
            }

            ranking = result.ToArray();
        }
    }
}
