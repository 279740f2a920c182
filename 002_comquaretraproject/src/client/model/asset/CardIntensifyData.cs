/*
 * Asset row of intensify tables. For each grade letter R, S, A, B and C, numbered steps pair a
 * double value with an int price. R has ten steps, while S, A, B and C have five each.
 */
namespace com.quaretra.project.client.model.asset {
    public class CardIntensifyData : IAsset {
        /// <summary>
        /// Each step is a pair of fields named by grade letter and step number; step 7 of R, for
        /// example, is R7 with R7Price.
        /// </summary>
        public double R1;
        public int R1Price;
        public double R2;
        public int R2Price;
        public double R3;
        public int R3Price;
        public double R4;
        public int R4Price;
        public double R5;
        public int R5Price;
        public double R6;
        public int R6Price;
        public double R7;
        public int R7Price;
        public double R8;
        public int R8Price;
        public double R9;
        public int R9Price;
        public double R10;
        public int R10Price;

        /// <summary>
        /// The S, A, B and C tables stop at step 5, so fields for step 6 and above exist only for
        /// R.
        /// </summary>
        public double S1;
        public int S1Price;
        public double S2;
        public int S2Price;
        public double S3;
        public int S3Price;
        public double S4;
        public int S4Price;
        public double S5;
        public int S5Price;

        public double A1;
        public int A1Price;
        public double A2;
        public int A2Price;
        public double A3;
        public int A3Price;
        public double A4;
        public int A4Price;
        public double A5;
        public int A5Price;

        public double B1;
        public int B1Price;
        public double B2;
        public int B2Price;
        public double B3;
        public int B3Price;
        public double B4;
        public int B4Price;
        public double B5;
        public int B5Price;

        public double C1;
        public int C1Price;
        public double C2;
        public int C2Price;
        public double C3;
        public int C3Price;
        public double C4;
        public int C4Price;
        public double C5;
        public int C5Price;
    }
}
