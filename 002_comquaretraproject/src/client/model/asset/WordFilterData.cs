/*
 * Asset row holding one keyword for the word filter.
 */
using Newtonsoft.Json.Linq;

namespace com.quaretra.project.client.model.asset {
    public class WordFilterData : IAsset {
        public string keyword;
    }
}
