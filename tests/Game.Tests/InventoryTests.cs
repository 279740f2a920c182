using System.Linq;
using System.Text.RegularExpressions;
using com.quaretra.project.app.control;
using Xunit;

namespace Game.Tests
{
	public class InventoryTests
	{
		/// <summary>A new player in the Lobby, its popups closed (the attendance, the special offer after its warning), opens a scene by its button.</summary>
		static UnityPlayer.Host Open(string button, SceneControl.SCENE_TYPE scene, string shows, out GameServer.Player player)
		{
			var host = NewPlayer.ToLobby(out player);
			NewPlayer.PassLobbyPopups(host);
			host.Tap(button);
			Assert.True(host.RunUntil(() => SceneControl.SceneId == scene && host.Shows(shows), 30), host.Screen());
			host.Settle();
			return host;
		}

		/// <summary>The score that the chosen card's stats show.</summary>
		static int ShownScore(UnityPlayer.Host host)
		{
			var m = Regex.Match(host.Screen(), "stat \\(CardStatInfoView\\): \"([0-9,]+)\"");
			Assert.True(m.Success, host.Screen());
			return int.Parse(m.Groups[1].Value.Replace(",", ""));
		}

		static int RhythmPoints(GameServer.Player player) { return player.rhythmPoint + player.freeRhythmPoint; }

		/// <summary>A card chosen in the inventory is equipped (it leads on the server) and unequipped again.</summary>
		[Fact]
		public void InventoryEquipsAndUnequipsACard()
		{
			var host = Open("btnInventory", SceneControl.SCENE_TYPE.Inventory, "Cards 37 / 100", out var player);
			try
			{
				host.Tap("button");
				host.Tap("btnChange");
				host.Tap("btnEquip");
				var card = Assert.Single(player.Cards, c => c.isEquip);
				Assert.Equal(card.objectID, player.LeaderCardObjectID);
				Assert.Equal(card.score, ShownScore(host));
				Assert.True(host.Shows("Unequip"), host.Screen());

				host.Tap("btnChange");
				Assert.DoesNotContain(player.Cards, c => c.isEquip);
				Assert.True(host.Shows("Choose a card"), host.Screen());
			}
			finally
			{
				host.Quit();
			}
		}

		/// <summary>The sort menu puts the highest grade first, then the lowest.</summary>
		[Fact]
		public void InventorySortsByGrade()
		{
			var host = Open("btnInventory", SceneControl.SCENE_TYPE.Inventory, "Cards 37 / 100", out var player);
			try
			{
				host.Tap("sort");
				host.Tap("highGradeBox");
				Assert.Contains("(InvenSortView): \"Highest grade\"", host.Screen());
				host.Tap("button");
				int top = player.Cards.Max(c => c.grade), score = ShownScore(host);
				Assert.Contains(player.Cards, c => c.grade == top && c.score == score);

				host.Back();
				host.Tap("sort");
				host.Tap("lowGradeBox");
				Assert.Contains("(InvenSortView): \"Lowest grade\"", host.Screen());
				host.Tap("button");
				score = ShownScore(host);
				Assert.Contains(player.Cards, c => c.grade == 0 && c.score == score);
			}
			finally
			{
				host.Quit();
			}
		}

		/// <summary>A card sold through the sell popup leaves the inventory and pays its grade's price in rhythm points.</summary>
		[Fact]
		public void InventorySellsACard()
		{
			var host = Open("btnInventory", SceneControl.SCENE_TYPE.Inventory, "Cards 37 / 100", out var player);
			try
			{
				var world = Harness.Server.World;
				host.Tap("button");
				host.Tap("btnSell");
				Assert.True(host.Shows("Sell this card?"), host.Screen());
				var popup = host.Screen();
				var before = player.Cards.ToList();
				int points = RhythmPoints(player);
				host.Tap("btnOk");

				var sold = Assert.Single(before.Except(player.Cards));
				int price = (int)world.Row("CardSellData", sold.grade)["price"];
				Assert.Contains("\"+" + price + "\"", popup);
				Assert.Equal(points + price, RhythmPoints(player));
				Assert.True(host.Shows("Cards 36 / 100") && host.Shows((points + price).ToString()), host.Screen());
			}
			finally
			{
				host.Quit();
			}
		}

		/// <summary>
		/// An equipped card powered up with the recommended materials: the server draws each try (the first, a C card on
		/// a level 1 card, always succeeds; here every try does, up to the top level), takes the materials tried and their
		/// price; the card shows the server's stats after the results, and after the card book's grade-up popup (the groups
		/// the starter pack raised) the screen leaves the power-up panel.
		/// </summary>
		[Fact]
		public void InventoryIntensifiesWithMaterials()
		{
			var world = Harness.Server.World;
			var host = Open("btnInventory", SceneControl.SCENE_TYPE.Inventory, "Cards 37 / 100", out var player);
			try
			{
				host.Tap("button");
				host.Tap("btnChange");
				host.Tap("btnEquip");
				var card = Assert.Single(player.Cards, c => c.isEquip);
				int score = card.score, points = RhythmPoints(player), count = player.Cards.Count;
				// every try succeeds: the card reaches its top level at the fourth
				for (int row = 1; row < 4; row++) world.Row("CardIntensifyData", row)["C1"] = 100;

				host.Tap("btnIntensify");
				host.Tap("btnRecommend");
				Assert.True(host.Shows("Very high") && host.Shows("250"), host.Screen());
				host.Tap("btnTry");
				Assert.True(host.Shows("Power up the card"), host.Screen());
				host.Tap("btnTry");
				Assert.Contains("[btnTry \"Power up\" (disabled)]", host.Screen());
				for (int i = 0; i < 10 && host.Shows("Power up the card"); i++) host.Tap("btnOk");

				Assert.Equal((count - 4, 5), (player.Cards.Count, (int)card.level));
				Assert.Equal(score + 40, card.score);
				Assert.Equal(points - 200, RhythmPoints(player));

				Assert.True(host.Shows("Your card book's grade went up"), host.Screen());
				host.Tap("btnOk");
				Assert.Equal(card.score, ShownScore(host));
				Assert.True(host.Shows($"Cards {player.Cards.Count} / 100") && !host.Shows("btnTry"), host.Screen());
			}
			finally
			{
				world.ReloadTables();
				host.Quit();
			}
		}

		/// <summary>
		/// The card book shows the groups and the cards registered on the server (every card got, as it is got), all cards
		/// by group in its popup; a group's detail shows each of its cards, and its receipt button the coming-soon notice.
		/// </summary>
		[Fact]
		public void CardBookShowsGroupsAndDetail()
		{
			var host = Open("btnCardBook", SceneControl.SCENE_TYPE.CardBook, "Stella Book", out var player);
			try
			{
				// every card got, the starting ones and the starter pack's, is in the book at its grade
				Assert.All(player.Cards, c => Assert.InRange(c.grade, 0, player.CardBook[c.cardID].grade));
				Assert.True(host.Shows("7 / 7") && host.Shows("Most collected book"), host.Screen());
				foreach (var group in new[] { "Stella", "Nova", "Luna", "Sol", "Aqua" })
					Assert.True(host.Shows(group + " Book"), host.Screen());
				host.Tap("btnAllCard");
				Assert.True(host.Shows("7 of 7 cards collected") && host.Shows("3 / 3"), host.Screen());
				host.Back();

				host.Tap("button");
				Assert.Contains("(CardBookDetailPopup): \"Stella\"", host.Screen());
				Assert.Equal(3, Regex.Matches(host.Screen(), "[0-9] \\(CardCollectionView\\)").Count);
				host.Tap("btnReceipt");
				Assert.True(host.Shows("This will be available soon"), host.Screen());
				host.Tap("btnOk");
				Assert.Contains("(CardBookDetailPopup): \"Stella\"", host.Screen());
				host.Back();
				Assert.DoesNotContain("CardBookDetailPopup", host.Screen());
			}
			finally
			{
				host.Quit();
			}
		}
	}
}
