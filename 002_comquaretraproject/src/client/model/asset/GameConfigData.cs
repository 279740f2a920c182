/*
 * Config row whose value is a string, integer, float or boolean; the kinds not set stay null.
 */
namespace com.quaretra.project.client.model.asset {
    public class GameConfigData : IAsset {
        public string stringValue;

        public int? integerValue;

        public float? floatValue;

        public bool? booleanValue;
    }
}
