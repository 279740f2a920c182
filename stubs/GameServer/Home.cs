// Stand-in for the game's server: the Home calls, the lobby's advert reward (one free headphone a day, taken once the
// advert has been watched).
using Newtonsoft.Json;

namespace GameServer
{
	public sealed partial class Player
	{
		[JsonIgnore]
		public long AdRewardDay = -1;
	}

	static class Home
	{
		public static void Register(Server server)
		{
			var world = server.World;

			server.Add("HomeCheckAd", call => new { Enable = call.Player.AdRewardDay != World.Now() / World.DayMs });

			server.Add("HomeTakeAdReward", call => {
				var player = call.Player;
				long day = World.Now() / World.DayMs;
				if (call.Get<bool>("Take") && player.AdRewardDay != day)
				{
					player.AdRewardDay = day;
					world.Grant(player, Item.FreeHeadphone, 1, "adReward");
				}
				return null;
			});
		}
	}
}
