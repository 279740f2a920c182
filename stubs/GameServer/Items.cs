// Stand-in for the game's server: the player's belongings (cards and currencies), the data tables the rules read,
// and granting or charging items, which every reward and purchase goes through.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>Item categories, as the client's ItemCategory numbers them.</summary>
	public enum Item
	{
		CardPackNormal = 0, CardPackPremium = 1, CardPackSpecial = 2, CardInventoryExpand = 3, Diamond = 4, RhythmPoint = 5,
		Headphone = 6, NicknameChanger = 7, CardPackEvent = 8, FreeDiamond = 9, FreeRhythmPoint = 10, FreeHeadphone = 11,
	}

	/// <summary>A card a player owns, as the client's Card model reads it.</summary>
	public sealed class Card
	{
		public long objectID;
		public short energy;
		public short score;
		public short level;
		public short cardID;
		public int grade;
		public bool isEquip;
	}

	public sealed partial class Player
	{
		[JsonIgnore]
		public readonly List<Card> Cards = new List<Card>();
	}

	public sealed partial class World
	{
		// Codes the client's store tells apart.
		public const int DiamondShortage = -6001, RhythmPointShortage = -6004, HeadphoneShortage = -6003;

		// GameConfigData codes, as the client's GameConfig names them.
		public const int HeadphoneRechargePeriod = 3, InitMaxCardInventory = 4, MaxRechargeableHeadphone = 6, NicknameChangeDiamondCost = 7,
			LeagueWeeklyMaxMemberCount = 17, MaxCardLevel = 10101, MaxRCardLevel = 10102, NicknameMinimumLength = 10201,
			NicknameMaximumLength = 10202, JudgementScoreGood = 15002, JudgementScorePerfect = 15003, JudgementScoreSPerfect = 15004,
			RPBonus = 15401, RPBonusRevision = 15402, RPBonusEasy = 15403, AdRewardRate = 30004;

		/// <summary>The folder of the data tables the CDN serves; the rules read the same rows.</summary>
		public static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "cdn");

		readonly Random random = new Random();
		readonly Dictionary<string, JArray> tables = new Dictionary<string, JArray>();

		/// <summary>The rows of a data table (e.g. "CardStoreData").</summary>
		public JArray Table(string name)
		{
			JArray rows;
			if (!tables.TryGetValue(name, out rows))
				tables[name] = rows = JArray.Parse(File.ReadAllText(Path.Combine(DataFolder, name + ".json")));
			return rows;
		}

		/// <summary>The row of a table whose "code" is the given one, or null.</summary>
		public JObject Row(string table, int code)
		{
			foreach (JObject row in Table(table))
				if ((int)row["code"] == code) return row;
			return null;
		}

		/// <summary>A number from the GameConfigData table (its integer value, else its float value).</summary>
		public double Config(int code)
		{
			var row = Row("GameConfigData", code);
			return (double)(row["integerValue"] ?? row["floatValue"]);
		}

		/// <summary>A new card of the given kind and grade at level 1.</summary>
		public Card NewCard(Player player, short cardID, int grade)
		{
			var card = new Card { objectID = NewID(), cardID = cardID, grade = grade };
			Draw(card);
			player.Cards.Add(card);
			return card;
		}

		/// <summary>Puts a card back to level 1, its energy and score drawn within its grade's balance at that level.</summary>
		public void Draw(Card card)
		{
			var balance = Row("CardBalanceData", card.grade * 5);
			card.level = 1;
			card.energy = (short)random.Next((int)balance["minEnergy"], (int)balance["maxEnergy"] + 1);
			card.score = (short)random.Next((int)balance["minScore"], (int)balance["maxScore"] + 1);
		}

		/// <summary>Whether a try with the given chance in percent succeeds.</summary>
		public bool Succeeds(double chance) { return random.NextDouble() * 100 < chance; }

		/// <summary>
		/// Gives a player an item and returns what the client's RecentProvide reads: tag, item, quantity and Context,
		/// a JSON array that holds the cards a card pack gave (empty for other items).
		/// </summary>
		public object Grant(Player player, Item item, int quantity, string tag)
		{
			var context = new JArray();
			switch (item)
			{
			case Item.CardPackNormal:
			case Item.CardPackPremium:
			case Item.CardPackSpecial:
			case Item.CardPackEvent:
				// A normal pack draws grades C to A, a premium pack B to R, the others A to R.
				int low = item == Item.CardPackNormal ? 0 : item == Item.CardPackPremium ? 1 : 2;
				int high = item == Item.CardPackNormal ? 2 : 4;
				var kinds = Table("CardData");
				for (int i = 0; i < quantity; i++)
					context.Add(JObject.FromObject(NewCard(player, (short)kinds[random.Next(kinds.Count)]["code"], random.Next(low, high + 1))));
				break;
			case Item.CardInventoryExpand: player.cardInvenExpandCount += quantity; player.maxCardInvenCount += quantity; break;
			case Item.Diamond: player.diamond += quantity; break;
			case Item.FreeDiamond: player.freeDiamond += quantity; break;
			case Item.RhythmPoint: player.rhythmPoint += quantity; break;
			case Item.FreeRhythmPoint: player.freeRhythmPoint += quantity; break;
			case Item.Headphone: player.headphone += quantity; break;
			case Item.FreeHeadphone: player.freeHeadphone += quantity; break;
			case Item.NicknameChanger: player.nicknameChanger += quantity; break;
			default: throw new ApiException(ApiException.BadParameter, "unknown item " + item);
			}
			return new { tag, item = (int)item, quantity, Context = context.ToString(Formatting.None) };
		}

		/// <summary>
		/// Takes a price in diamonds, rhythm points or headphones, the free part first, then the paid part (the
		/// player's diamond, rhythmPoint and headphone are the paid parts, as the client's UserControl reads them);
		/// refuses, taking nothing, when the player has too few.
		/// </summary>
		public void Charge(Player player, Item currency, int price)
		{
			switch (currency)
			{
			case Item.Diamond: Take(ref player.freeDiamond, ref player.diamond, price, DiamondShortage); break;
			case Item.RhythmPoint: Take(ref player.freeRhythmPoint, ref player.rhythmPoint, price, RhythmPointShortage); break;
			case Item.Headphone: Take(ref player.freeHeadphone, ref player.headphone, price, HeadphoneShortage); break;
			default: throw new ApiException(ApiException.BadParameter, "not a currency: " + currency);
			}
		}

		static void Take(ref int free, ref int paid, int price, int shortage)
		{
			if (free + paid < price) throw new ApiException(shortage, "too few to pay " + price);
			int fromFree = Math.Min(free, price);
			free -= fromFree;
			paid -= price - fromFree;
		}
	}
}
