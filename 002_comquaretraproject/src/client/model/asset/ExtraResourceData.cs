/*
 * Asset row that maps a code to the URL of an extra resource.
 */
namespace com.quaretra.project.client.model.asset {
    public class ExtraResourceData : IAsset {
        public string url;
    }
}
