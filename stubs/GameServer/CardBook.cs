// Stand-in for the game's server: the CardBook calls (each player's book of the cards they have had, by kind, at the
// highest grade they had it).
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameServer
{
	/// <summary>A card book entry as the client's CardBookInfo reads it.</summary>
	public sealed class CardBookEntry
	{
		public short cardID;
		public int grade;
		public long createdAt;
	}

	public sealed partial class Player
	{
		[JsonIgnore]
		public readonly Dictionary<short, CardBookEntry> CardBook = new Dictionary<short, CardBookEntry>();
	}

	static class CardBook
	{
		public static void Register(Server server)
		{
			var world = server.World;

			server.Add("CardBookGetList", call => {
				_ = call.Player;
				var target = world.FindPlayer(call.Get<long>("TargetUserObject"));
				if (target == null) throw new ApiException(World.UserNotFound, "no such user");
				return new { CardBookList = target.CardBook.Values };
			});

			// Registers cards the player owns; a kind already in the book at that grade or higher stays as it is.
			server.Add("CardBookRegist", call => {
				var player = call.Player;
				var ids = JsonConvert.DeserializeObject<List<long>>(call.Get<string>("CardObjectIDList"));
				var cards = ids.ConvertAll(id => CardInventory.Find(player, id));
				foreach (var card in cards)
				{
					CardBookEntry entry;
					if (!player.CardBook.TryGetValue(card.cardID, out entry))
						player.CardBook.Add(card.cardID, new CardBookEntry { cardID = card.cardID, grade = card.grade, createdAt = World.Now() });
					else if (entry.grade < card.grade)
						entry.grade = card.grade;
				}
				return null;
			});
		}
	}
}
