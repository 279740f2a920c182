/*
 * Asset row that maps a short code to one string value.
 */
using Newtonsoft.Json.Linq;

namespace com.quaretra.project.client.model.asset {
    public class LanguageData : IAsset {
        public string value;
    }
}
