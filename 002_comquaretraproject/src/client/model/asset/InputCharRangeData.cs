/*
 * Asset row holding min and max strings that bound an input character range.
 */
namespace com.quaretra.project.client.model.asset {
    public class InputCharRangeData : IAsset {
        public string min;

        public string max;
    }
}
