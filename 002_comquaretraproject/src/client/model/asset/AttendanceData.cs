/*
 * Asset row for one attendance day, keyed by months and days, with up to five rewards.
 */
namespace com.quaretra.project.client.model.asset {
    public class AttendanceData : IAsset {
        /// <summary>
        /// Reward slot n uses iconTypeN, iconN and quantityN together. All of these are nullable,
        /// so a slot can be left empty.
        /// </summary>
        public short? headerIconType;

        public short? iconType1;
        public short? iconType2;
        public short? iconType3;
        public short? iconType4;
        public short? iconType5;

        public short? icon1;
        public short? icon2;
        public short? icon3;
        public short? icon4;
        public short? icon5;

        public short? birthday;

        public short months;
        public short days;

        public int? quantity1;
        public int? quantity2;
        public int? quantity3;
        public int? quantity4;
        public int? quantity5;
    }
}
