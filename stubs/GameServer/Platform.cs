// Stand-in for the game's server: the Platform calls (server clock, asset check).
using Newtonsoft.Json;

namespace GameServer
{
	static class Platform
	{
		/// <summary>The asset bundle version the client keeps; each table has a version of its own in the manifest.</summary>
		const int AssetVersion = 1;

		public static void Register(Server server)
		{
			server.Add("PlatformGetTimestamp", call => new { TimeStamp = World.Now() });

			// The asset manifest: every data file the CDN serves, with its version.
			server.Add("PlatformCheckAssetBundle", call => {
				call.Get<int>("ClientAssetBundleVersion");
				return new { version = AssetVersion, Context = JsonConvert.SerializeObject(server.AssetManifest()) };
			});
		}
	}
}
