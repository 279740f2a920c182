/*
 * Asset row for a consecutive-attendance reward: icon type, icon, months, consecutive count and
 * quantity.
 */
namespace com.quaretra.project.client.model.asset {
    public class AttendanceConsecutiveData : IAsset {
        public short iconType;

        public short icon;

        public short months;

        public short consecutive;

        public int quantity;
    }
}
