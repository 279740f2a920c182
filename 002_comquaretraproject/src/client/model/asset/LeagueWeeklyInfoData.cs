/*
 * Asset row for a weekly league class: name key, color, tip image, and degrade and promote values.
 */
namespace com.quaretra.project.client.model.asset {
    public class LeagueWeeklyInfoData : IAsset {
        public int className;

        public string classColor;

        public string tipImage;

        public short degrade;

        public short promote;
    }
}
