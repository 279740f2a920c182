/*
 * Asset row of grade bonus values: a grade value with optional bounds, plus ability and card-book
 * values.
 */
namespace com.quaretra.project.client.model.asset {
    public class CardGradeBonusData : IAsset {
        public float gradeValue;

        public float? minGradeValue;

        public float? maxGradeValue;

        public int abilityValue;

        public int cardBookValue;
    }
}
