/*
 * Asset row for a seven-day comeback attendance. Each day has an icon type, icon, locale name key
 * and quantity, in fields numbered 1 to 7.
 */
namespace com.quaretra.project.client.model.asset {
    public class ComebackAttendanceData : IAsset {
        /// <summary>
        /// Unlike in AttendanceData, these slots are not nullable, so all seven days hold a value,
        /// 0 when the JSON omits it.
        /// </summary>
        public short iconType1;
        public short iconType2;
        public short iconType3;
        public short iconType4;
        public short iconType5;
        public short iconType6;
        public short iconType7;

        public short icon1;
        public short icon2;
        public short icon3;
        public short icon4;
        public short icon5;
        public short icon6;
        public short icon7;

        public int localeName1;
        public int localeName2;
        public int localeName3;
        public int localeName4;
        public int localeName5;
        public int localeName6;
        public int localeName7;

        public int quantity1;
        public int quantity2;
        public int quantity3;
        public int quantity4;
        public int quantity5;
        public int quantity6;
        public int quantity7;
    }
}
