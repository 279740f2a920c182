// Stand-in for the game's server: the Platform calls (server clock, asset check).
using Newtonsoft.Json;

namespace GameServer
{
	static class Platform
	{
		public static void Register(Server server)
		{
			server.Add("PlatformGetTimestamp", call => new { TimeStamp = World.Now() });

			// The asset manifest: every data file the CDN serves, with its version; the version of the whole is the master version.
			server.Add("PlatformCheckAssetBundle", call => {
				call.Get<int>("ClientAssetBundleVersion");
				return new { version = server.World.MasterVersion, Context = JsonConvert.SerializeObject(server.AssetManifest()) };
			});
		}
	}
}
