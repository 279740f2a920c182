/*
 * Asset row for a song. It holds lock, hidden and challenge flags, an optional linked song, locale
 * keys, album and sound files, and sequence files with pattern counts for easy, normal and hard.
 * It also has a group, miss limits for each star and a sort index.
 */
using Newtonsoft.Json;

using com.quaretra.project.client.itf;

namespace com.quaretra.project.client.model.asset {
    public class MusicData : IAsset, ISorted {
        public bool isLocked;

        public short? linkedMusic;

        public int localeName;

        public int localeDisplayGroupName;

        public string composer;

        public string album;

        public string albumBgColor;

        public string albumFontColor;

        public string previewSound;

        public string sound;

        public string image;

        public string seqEasy;

        public string seqNormal;

        public string seqHard;

        public string analyticsData;


        public bool isHidden;

        public bool challengable;


        public short easyPatternCount;

        public short normalPatternCount;

        public short hardPatternCount;


        /// <summary>
        /// The JSON key groupData fills group, which is a short code.
        /// </summary>
        [JsonProperty("groupData")]
        public short group;


        public float oneStarMaxMiss;

        public float twoStarMaxMiss;

        public float threeStarMaxMiss;


        [JsonProperty("orderIndex")]
        public short index { get; set; }
    }
}
