/*
 * Asset row for a theme type. It holds one string per card grade C, B, A, S and R, a background
 * image and animation, an optional animation count and time, and a position string.
 */
using Newtonsoft.Json.Linq;

namespace com.quaretra.project.client.model.asset {
    public class ThemeTypeData : IAsset {
        public string gradeC;

        public string gradeB;

        public string gradeA;

        public string gradeS;

        public string gradeR;

        public string backgroundImage;

        public string backgroundAnimation;

        public short? animationCount;

        public double? animationTime;

        public string position;
    }
}
