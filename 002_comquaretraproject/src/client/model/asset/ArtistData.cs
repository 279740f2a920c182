/*
 * Asset row for an artist: group, optional position, image names, birthday and debut values, a
 * locale name key, analytics data and a sort index.
 */
using System;

using Newtonsoft.Json;

using com.quaretra.project.client.model.type;
using com.quaretra.project.client.itf;

namespace com.quaretra.project.client.model.asset {
    public class ArtistData : IAsset, ISorted {
        public int localeName;

        public short group;

        public PositionType? position;

        public string nameImage;

        public string profileImage;

        public string emptyImageSmall;

        public string emptyImageLarge;

        public int birthday;

        public int debut;

        public int debutAlbum;

        public bool isProfileImage;

        public String analyticsData;

        /// <summary>
        /// The JSON key orderIndex fills index.
        /// </summary>
        [JsonProperty("orderIndex")]
        public short index { get; set; }
    }
}
