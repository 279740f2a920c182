// Stand-in for the game's server: the CardInventory calls (the player's cards: list, equip, sell, intensify, upgrade).
// One card an artist is equipped; the card equipped last leads (the player's LeaderCard fields). Intensifying tries
// materials one by one at the rate and price of CardIntensifyData: the card's row (coded by grade and level as the
// client's CardIntensifyControl.GetCode) and the material's column ("B1" for a grade B card at level 1). Prices are
// divided by the price rate of IntensifyTimeData in force (1 when none) and paid in rhythm points; a success raises the
// level by one and the score by the CardBalanceData point of the card's grade and new level (its rows coded the same
// way). Upgrading a card at its grade's top level with one like it raises the grade, back to level 1 with new stats.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class Player
	{
		[JsonIgnore]
		public long LeaderCardObjectID;

		/// <summary>Makes a card the leader that stands for the player (null for none).</summary>
		public void Lead(Card card)
		{
			LeaderCardObjectID = card == null ? 0 : card.objectID;
			LeaderCardId = card == null ? (short)0 : card.cardID;
			LeaderCardGrade = card == null ? -1 : card.grade;
			LeaderCardLevel = card == null ? (short)0 : card.level;
		}
	}

	static class CardInventory
	{
		// Codes for the card calls.
		public const int CardNotFound = -7001, CardEquipped = -7002, EquipSlotExcess = -7003, PriceMismatch = -7004,
			IntensifyRefused = -7005;
		const int Success = 0, Failed = 1, Abort = 2, GradeR = 4;
		static readonly string[] Grades = { "C", "B", "A", "S", "R" };

		public static void Register(Server server)
		{
			var world = server.World;

			server.Add("CardInventoryGetCardList", call => new { CardList = call.Player.Cards });

			server.Add("CardInventoryEquip", call => {
				var player = call.Player;
				Equip(world, player, Find(player, call.Get<long>("CardObjectID")));
				return null;
			});

			server.Add("CardInventoryMultiEquip", call => {
				var player = call.Player;
				var cards = call.Array<long>("CardObjectID").Select(id => Find(player, id)).ToList();
				if (cards.Select(card => Artist(world, card)).Distinct().Count() < cards.Count)
					throw new ApiException(EquipSlotExcess, "two cards of one artist");
				foreach (var card in cards) Equip(world, player, card);
				return null;
			});

			server.Add("CardInventoryUnequip", call => {
				var player = call.Player;
				var card = Find(player, call.Get<long>("CardObjectID"));
				card.isEquip = false;
				if (player.LeaderCardObjectID == card.objectID) player.Lead(null);
				return null;
			});

			server.Add("CardInventorySell", call => {
				var player = call.Player;
				var card = Find(player, call.Get<long>("CardObjectID"));
				if (card.isEquip) throw new ApiException(CardEquipped, "equipped");
				player.Cards.Remove(card);
				world.Grant(player, Item.RhythmPoint, (int)world.Row("CardSellData", card.grade)["price"], "sell");
				return null;
			});

			server.Add("CardInventoryIntensify", call => {
				var player = call.Player;
				var card = Find(player, call.Get<long>("RequestCardObjectID"));
				int step = call.Get<int>("Step");
				var materials = Materials(player, card, call.Array<long>("TargetCardObjectIDList"));
				int rate = PriceRate(world, call), max = MaxLevel(world, card);
				if (card.level >= max) throw new ApiException(IntensifyRefused, "top level");
				var tries = materials.Select(material => Try(world, card, material, rate)).ToList();
				if (player.rhythmPoint + player.freeRhythmPoint < tries.Sum(t => t.price)) throw new ApiException(World.RhythmPointShortage, "too few rhythm points");
				var results = new List<int>();
				int paid = 0;
				for (int i = 0; i < materials.Count; i++)
				{
					if (card.level >= max) { results.Add(Abort); continue; }
					paid += tries[i].price;
					player.Cards.Remove(materials[i]);
					bool success = world.Succeeds(tries[i].chance);
					if (success)
					{
						card.level++;
						card.score += (short)world.Row("CardBalanceData", card.grade * 5 + card.level - 1)["point"];
					}
					results.Add(success ? Success : Failed);
				}
				world.Charge(player, Item.RhythmPoint, paid);
				Tutorial.Pass(player, step);
				return Intensified(player, card, results);
			});

			server.Add("CardInventoryUpgrade", call => {
				var player = call.Player;
				var card = Find(player, call.Get<long>("RequestCardObjectID"));
				var material = Materials(player, card, new[] { call.Get<long>("TargetCardObjectID") })[0];
				int rate = PriceRate(world, call);
				if (card.grade >= GradeR || card.level < MaxLevel(world, card) || material.grade != card.grade || material.level != card.level
					|| Artist(world, material) != Artist(world, card))
					throw new ApiException(IntensifyRefused, "not an upgrade");
				var t = Try(world, card, material, rate);
				world.Charge(player, Item.RhythmPoint, t.price);
				player.Cards.Remove(material);
				bool success = world.Succeeds(t.chance);
				if (success)
				{
					card.grade++;
					world.Draw(card);
				}
				return Intensified(player, card, new List<int> { success ? Success : Failed });
			});
		}

		internal static Card Find(Player player, long objectID)
		{
			var card = player.Cards.Find(c => c.objectID == objectID);
			if (card == null) throw new ApiException(CardNotFound, "no such card");
			return card;
		}

		static int Artist(World world, Card card) { return (int)world.Row("CardData", card.cardID)["artistID"]; }

		/// <summary>Equips a card in place of the one its artist had, and makes it the leader.</summary>
		static void Equip(World world, Player player, Card card)
		{
			int artist = Artist(world, card);
			foreach (var other in player.Cards)
				if (other.isEquip && Artist(world, other) == artist) other.isEquip = false;
			card.isEquip = true;
			player.Lead(card);
		}

		/// <summary>The materials: at least one, each the player's own, unequipped and other than the card.</summary>
		static List<Card> Materials(Player player, Card card, long[] ids)
		{
			if (ids.Length == 0 || ids.Distinct().Count() < ids.Length || ids.Contains(card.objectID))
				throw new ApiException(ApiException.BadParameter, "bad materials");
			var materials = ids.Select(id => Find(player, id)).ToList();
			if (materials.Any(material => material.isEquip)) throw new ApiException(CardEquipped, "equipped material");
			return materials;
		}

		/// <summary>The price rate in force; the client's rate (DiscountRate) must be the same, or its prices are stale.</summary>
		static int PriceRate(World world, Call call)
		{
			var row = world.Table("IntensifyTimeData").Cast<JObject>().FirstOrDefault(r => World.InTerm(r, "startAt", "endAt"));
			int rate = row == null ? 1 : (int)row["rate"];
			if (call.Get<short>("DiscountRate") != rate) throw new ApiException(PriceMismatch, "price rate changed");
			return rate;
		}

		static int MaxLevel(World world, Card card)
		{
			return (int)world.Config(card.grade == GradeR ? World.MaxRCardLevel : World.MaxCardLevel);
		}

		/// <summary>The chance in percent and the price of trying a material on a card.</summary>
		static (double chance, int price) Try(World world, Card card, Card material, int rate)
		{
			var row = world.Row("CardIntensifyData", card.grade * 5 + card.level - 1);
			string column = Grades[material.grade] + material.level;
			if (row == null || row[column] == null) throw new ApiException(IntensifyRefused, "no intensify data for " + column);
			return ((double)row[column], (int)row[column + "Price"] / rate);
		}

		static object Intensified(Player player, Card card, List<int> results)
		{
			if (player.LeaderCardObjectID == card.objectID) player.Lead(card);
			return new { intensifyResult = results, card, provide = (object)null };
		}
	}
}
