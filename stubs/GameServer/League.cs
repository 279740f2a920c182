// Stand-in for the game's server: the weekly league. Each week the players who play or look at the league sit in a
// table of their class, in groups of at most the configured member count, ranked by the sum of their five best
// scores of the week. Overtaking someone gives the overtaker a free headphone and the overtaken a headphone gift.
// The week ends on Monday 00:00 UTC: the league calls that touch it close it then, through World.EndWeek, which
// tests may also call to end the week at once. Closing ranks each group, moves its top (promote) players up a class
// and its bottom (degrade) places of the full group down one, and keeps the results until the next close, so that
// each player may take the week's reward (LeagueWeeklyRewardData by class and rank) once; until then the ranking
// tells that player the closed week's class, table and end, which the client takes for the reward's time.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>A player's place in the week's league: the best score of each music played this week.</summary>
	public sealed class LeagueEntry
	{
		public Player Player;
		public int LeagueClass;
		public int Group;
		public long UpdatedAt;
		public readonly Dictionary<short, int> Best = new Dictionary<short, int>();

		public IEnumerable<KeyValuePair<short, int>> TopFive { get { return Best.OrderByDescending(b => b.Value).ThenBy(b => b.Key).Take(5); } }

		public int Total { get { return TopFive.Sum(b => b.Value); } }

		/// <summary>The client's order: higher total first, then the later update, then the higher object id.</summary>
		public static int Compare(LeagueEntry l, LeagueEntry r)
		{
			if (l.Total != r.Total) return r.Total.CompareTo(l.Total);
			if (l.UpdatedAt != r.UpdatedAt) return r.UpdatedAt.CompareTo(l.UpdatedAt);
			return r.Player.objectID.CompareTo(l.Player.objectID);
		}
	}

	/// <summary>A player's result of the closed week.</summary>
	public sealed class LeagueResult
	{
		public int LeagueClass;
		public int UpdateClass;
		public int Rank;
		public JArray RankInfo;
		public List<LeagueEntry> Table;
		public bool Taken;
	}

	/// <summary>A headphone gift from a player who overtook this one, as the client's GiveSendHeadphone reads it.</summary>
	public sealed class LeagueGift
	{
		public long senderID;
		public int quantity;
		public int provideItem;
	}

	public sealed partial class Player
	{
		[JsonIgnore]
		public int LeagueClass;
		[JsonIgnore]
		public List<LeagueGift> LeagueGifts = new List<LeagueGift>();
	}

	public sealed partial class World
	{
		// Codes the client's LeagueControl tells apart.
		public const int NotRewardTime = -11001, RewardPeriodOver = -11002, HaveReward = -11003;

		Dictionary<long, LeagueEntry> week = new Dictionary<long, LeagueEntry>();
		public Dictionary<long, LeagueResult> ClosedWeek;
		/// <summary>When the closed week ended: the end that a player with its reward still to take is told.</summary>
		public long ClosedAt;
		public long WeekEnd = NextWeekEnd(Now());

		/// <summary>The next Monday 00:00 UTC after the given time, in ms (day 0 of the epoch was a Thursday).</summary>
		static long NextWeekEnd(long now)
		{
			long mondays = (now / DayMs + 3) / 7 + 1;
			return (mondays * 7 - 3) * DayMs;
		}

		/// <summary>Closes the week when its end has passed.</summary>
		public void CheckWeek()
		{
			if (Now() >= WeekEnd) EndWeek();
		}

		/// <summary>Ends the current week: ranks its groups, changes classes, keeps the results for the rewards and starts a new week.</summary>
		public void EndWeek()
		{
			int members = (int)Config(LeagueWeeklyMaxMemberCount);
			ClosedWeek = new Dictionary<long, LeagueResult>();
			ClosedAt = System.Math.Min(WeekEnd, Now());
			foreach (var group in week.Values.Where(e => e.Best.Count > 0).GroupBy(e => new { e.LeagueClass, e.Group }))
			{
				var info = Row("LeagueWeeklyInfoData", group.Key.LeagueClass);
				var table = group.ToList();
				table.Sort(LeagueEntry.Compare);
				var rankInfo = new JArray();
				foreach (var e in table)
				{
					var row = JObject.FromObject(e.Player.User());
					row["totalScore"] = e.Total;
					row["updateAt"] = e.UpdatedAt;
					rankInfo.Add(row);
				}
				for (int i = 0; i < table.Count; i++)
				{
					var player = table[i].Player;
					int updateClass = i < (int)info["promote"] ? player.LeagueClass + 1 : i >= members - (int)info["degrade"] ? player.LeagueClass - 1 : player.LeagueClass;
					ClosedWeek[player.objectID] = new LeagueResult { LeagueClass = player.LeagueClass, UpdateClass = updateClass, Rank = i, RankInfo = rankInfo, Table = table };
					player.LeagueClass = updateClass;
					// The leader card stands for one week.
					player.Lead(null);
				}
			}
			week = new Dictionary<long, LeagueEntry>();
			WeekEnd = NextWeekEnd(Now());
		}

		/// <summary>The player's entry of this week, placed on first use in the first group of their class with room.</summary>
		public LeagueEntry EntryOf(Player player)
		{
			CheckWeek();
			LeagueEntry entry;
			if (!week.TryGetValue(player.objectID, out entry))
			{
				int members = (int)Config(LeagueWeeklyMaxMemberCount), group = 0;
				while (week.Values.Count(e => e.LeagueClass == player.LeagueClass && e.Group == group) >= members) group++;
				week.Add(player.objectID, entry = new LeagueEntry { Player = player, LeagueClass = player.LeagueClass, Group = group });
			}
			return entry;
		}

		public List<LeagueEntry> LeagueTable(LeagueEntry entry)
		{
			var table = week.Values.Where(e => e.LeagueClass == entry.LeagueClass && e.Group == entry.Group).ToList();
			table.Sort(LeagueEntry.Compare);
			return table;
		}

		/// <summary>Counts a score in the week's league; returns how many players of the group it overtook, each of whom gets a gift.</summary>
		public int AddLeagueScore(Player player, short music, int score, long now)
		{
			var entry = EntryOf(player);
			int best;
			if (entry.Best.TryGetValue(music, out best) && best >= score) return 0;
			var ahead = LeagueTable(entry).TakeWhile(e => e != entry).ToList();
			entry.Best[music] = score;
			entry.UpdatedAt = now;
			var overtaken = ahead.Where(e => LeagueEntry.Compare(entry, e) < 0).ToList();
			foreach (var e in overtaken)
				e.Player.LeagueGifts.Add(new LeagueGift { senderID = player.objectID, quantity = 1, provideItem = (int)Item.FreeHeadphone });
			return overtaken.Count;
		}
	}

	static class League
	{
		public static void Register(Server server)
		{
			var world = server.World;

			server.Add("LeagueWeeklyGetRank", call => {
				var entry = world.EntryOf(call.Player);
				// until the player takes the closed week's reward, that week's class, table and end
				LeagueResult result = null;
				world.ClosedWeek?.TryGetValue(call.Player.objectID, out result);
				bool closed = result != null && !result.Taken;
				var ranking = new JArray();
				foreach (var e in closed ? result.Table : world.LeagueTable(entry))
				{
					var row = JObject.FromObject(e.Player.User());
					row["updatedAt"] = e.UpdatedAt;
					int i = 0;
					foreach (var best in e.TopFive)
					{
						row["music" + ++i + "ID"] = best.Key;
						row["score" + i] = best.Value;
					}
					while (i < 5) row["music" + ++i + "ID"] = -1;
					ranking.Add(row);
				}
				return new { leagueClass = closed ? result.LeagueClass : entry.LeagueClass, endAt = closed ? world.ClosedAt : world.WeekEnd, ranking };
			});

			server.Add("LeagueWeeklyGetReward", call => {
				var player = call.Player;
				world.CheckWeek();
				LeagueResult result;
				if (world.ClosedWeek == null) throw new ApiException(World.NotRewardTime, "no week has ended");
				if (!world.ClosedWeek.TryGetValue(player.objectID, out result)) throw new ApiException(World.RewardPeriodOver, "not in the last week");
				if (result.Taken) throw new ApiException(World.HaveReward, "reward taken");
				result.Taken = true;
				var reward = new List<object>();
				foreach (var row in world.Table("LeagueWeeklyRewardData"))
					if ((int)row["leagueClass"] == result.LeagueClass && (int)row["grade"] == result.Rank + 1)
						reward.Add(world.Grant(player, (Item)(int)row["paymentCategory"], (int)row["quantity"], "leagueWeeklyReward"));
				return new { LeagueClass = result.LeagueClass, UpdateClass = result.UpdateClass, RankInfo = result.RankInfo, Reward = reward };
			});

			server.Add("LeagueWeeklyTakeLeagueGiftAll", call => {
				var player = call.Player;
				var gifts = player.LeagueGifts;
				player.LeagueGifts = new List<LeagueGift>();
				foreach (var gift in gifts) world.Grant(player, (Item)gift.provideItem, gift.quantity, "leagueGift");
				return new { GiveSendHeadphoneList = gifts };
			});
		}
	}
}
