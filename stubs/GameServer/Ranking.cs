// Stand-in for the game's server: the Ranking call, each music's world records from the high scores of the players who
// played it (a record that only marks its unlock mission done is no score).
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	static class Ranking
	{
		// MusicRank.Type: a summary is the world record alone, a full list the first hundred (the client's MusicRankingControl.DisplayCount).
		const int Summary = 1, Full = 2, FullCount = 100;

		public static void Register(Server server)
		{
			var world = server.World;

			server.Add("RankingGetWorldRecord", call => {
				_ = call.Player;
				short music = (short)call.Get<int>("MusicID");
				int type = call.Get<int>("GetRankType");
				var list = new JArray();
				foreach (var player in world.Players.Values.Where(p => p.Records.ContainsKey(music) && p.Records[music].updatedAt != 0)
					.OrderByDescending(p => p.Records[music].highscore).ThenByDescending(p => p.Records[music].updatedAt).ThenByDescending(p => p.objectID)
					.Take(type == Full ? FullCount : type == Summary ? 1 : 0))
				{
					var item = JObject.FromObject(player.User());
					item["highscore"] = player.Records[music].highscore;
					item["updatedAt"] = player.Records[music].updatedAt;
					list.Add(item);
				}
				return new { WorldRecordInfoList = list };
			});
		}
	}
}
