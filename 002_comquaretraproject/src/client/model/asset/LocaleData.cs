/*
 * Locale row with an int code and an array of strings.
 */
using Newtonsoft.Json.Linq;

namespace com.quaretra.project.client.model.asset {
    public class LocaleData : IAsset32 {
        public string[] value;
    }
}
