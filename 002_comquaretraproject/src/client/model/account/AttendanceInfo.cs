/*
 * Holds one month's attendance flags, one bool per day from 1 to 31, plus consecutive and
 * replenishment counters.
 */
namespace com.quaretra.project.client.model.account {
    public class AttendanceInfo {
        public bool day1;
        public bool day2;
        public bool day3;
        public bool day4;
        public bool day5;
        public bool day6;
        public bool day7;
        public bool day8;
        public bool day9;
        public bool day10;
        public bool day11;
        public bool day12;
        public bool day13;
        public bool day14;
        public bool day15;
        public bool day16;
        public bool day17;
        public bool day18;
        public bool day19;
        public bool day20;
        public bool day21;
        public bool day22;
        public bool day23;
        public bool day24;
        public bool day25;
        public bool day26;
        public bool day27;
        public bool day28;
        public bool day29;
        public bool day30;
        public bool day31;
        public short consecutiveCount;

        public short replenishmentCount;

        /// <summary>
        /// Builds a new 31-element array on each call, with index i holding day(i+1): index 0 is
        /// day1 and index 30 is day31. Writing to the array does not change the fields.
        /// </summary>
        public bool[] GetTakeRewardArray() {
            return new bool[] {
                day1, day2, day3, day4, day5, day6, day7, day8, day9, day10,
                day11, day12, day13, day14, day15, day16, day17, day18, day19, day20,
                day21, day22, day23, day24, day25, day26, day27, day28, day29, day30,
                day31
            };
        }
    }
}
