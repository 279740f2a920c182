using com.quaretra.project.app.view.popup;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
	public class StoreScreenTests
	{
		/// <summary>A new player in the Lobby, the day's attendance and the special offer closed.</summary>
		static UnityPlayer.Host ToStore(out GameServer.Player player)
		{
			var host = NewPlayer.ToLobby(out player);
			NewPlayer.PassLobbyPopups(host);
			return host;
		}

		/// <summary>Taps the item's buy button and each result popup's OK up to the store again.</summary>
		static void Buy(UnityPlayer.Host host, string item)
		{
			host.Tap(item);
			host.Tap("btnOk");
			Assert.True(host.Shows("You received your items"), host.Screen());
			host.Tap("btnOk");
			Assert.True(host.Shows("Purchase complete"), host.Screen());
			host.Tap("btnOk");
		}

		/// <summary>Buys the shown tab's first item, a card pack: the card get popup opens it (a tap, then its card), then the result popup.</summary>
		static void BuyPack(UnityPlayer.Host host)
		{
			host.Tap("0#2");
			host.Tap("btnOk");
			Assert.NotNull(host.Find<CardGetPopup>());
			host.Wait(1);
			host.Tap("button");
			host.Tap("btnOpen");
			Assert.True(host.RunUntil(() => host.Shows("btnOk")), host.Screen());
			host.Tap("btnOk");
			Assert.True(host.Shows("Purchase complete"), host.Screen());
			host.Tap("btnOk");
		}

		/// <summary>
		/// The top bar's headphone button opens the store on its headphones: headphones, rhythm points (paid in diamonds),
		/// a card pack (in rhythm points, opened in the card get popup) and an inventory expansion are bought, each kept by
		/// the server; headphones the player can't pay get the shortage popup, and the store turns to its diamonds.
		/// </summary>
		[Fact]
		public void StoreSellsForDiamondsAndRhythmPointsAndRefusesWhatThePlayerCannotPay()
		{
			var host = ToStore(out var player);
			try
			{
				host.Tap("btnHeadphone");
				Assert.NotNull(host.Find<StorePopup>());
				int headphones = player.headphone + player.freeHeadphone;
				Buy(host, "0#2");
				Assert.Equal(headphones + 1, player.headphone + player.freeHeadphone);
				Assert.Equal(40, player.diamond + player.freeDiamond);

				host.Tap("2");
				Buy(host, "0#2");
				Assert.Equal(1500, player.rhythmPoint + player.freeRhythmPoint);

				host.Tap("4");
				int cards = player.Cards.Count;
				BuyPack(host);
				Assert.Equal(cards + 1, player.Cards.Count);
				Assert.Equal(1200, player.rhythmPoint + player.freeRhythmPoint);

				host.Tap("5");
				int size = player.maxCardInvenCount;
				host.Tap("0#2");
				host.Tap("btnOk");
				Assert.True(host.Shows("Purchase complete"), host.Screen());
				host.Tap("btnOk");
				Assert.Equal(size + 10, player.maxCardInvenCount);
				Assert.True(host.Shows("MAX"), host.Screen());

				// 5 headphones for 45 diamonds, with 10 left
				host.Tap("3");
				host.Tap("1#2");
				host.Tap("btnOk");
				Assert.True(host.Shows("Not enough diamonds"), host.Screen());
				host.Tap("btnOk");
				Assert.Equal(headphones + 1, player.headphone + player.freeHeadphone);
				Assert.Equal(10, player.diamond + player.freeDiamond);
				// diamond_60 at the billing stand-in's price, 120 yen
				Assert.Contains("(DiamondStoreItem): \"120\" \"¥\"", host.Screen());
			}
			finally
			{
				host.Quit();
			}
		}

		/// <summary>
		/// The lobby's store button: headphones sent as a gift to another player by nickname (an unknown one refused)
		/// are paid in diamonds and wait in that player's post box.
		/// </summary>
		[Fact]
		public void GiftReachesAnotherPlayerByNickname()
		{
			var friend = Harness.Server.World.AddDummy(3000);
			var host = ToStore(out var player);
			try
			{
				host.Tap("btnStore");
				host.Tap("3");
				host.Tap("0#2");
				host.Tap("btnGift");
				// the nickname step, without the confirmation's price
				Assert.True(host.Shows("Send a gift") && !host.Shows("Send this gift?"), host.Screen());
				host.Type("nobody_here");
				host.Tap("btnOk");
				Assert.True(host.Shows("No player has this nickname"), host.Screen());
				host.Tap("btnOk");

				host.Type(friend.nickname);
				host.Type("for you", "input#2");
				host.Tap("btnOk");
				Assert.True(host.Shows("Send this gift?") && host.Shows(friend.nickname), host.Screen());
				// back to the nickname: another one is looked up, not the friend found before
				host.Tap("btnCancel");
				host.Type("nobody_here");
				host.Tap("btnOk");
				Assert.True(host.Shows("No player has this nickname"), host.Screen());
				host.Tap("btnOk");
				host.Type(friend.nickname);
				host.Tap("btnOk");
				host.Tap("btnOk");
				Assert.True(host.Shows("From " + player.nickname + " to " + friend.nickname), host.Screen());
				host.Tap("btnOk");
				var gift = Assert.Single(friend.Gifts);
				Assert.Equal((player.nickname, 1, "for you"), (gift.Sender, gift.Quantity, gift.Description));
				Assert.Equal(40, player.diamond + player.freeDiamond);
			}
			finally
			{
				host.Quit();
			}
		}

		/// <summary>
		/// Diamonds bought with money: the lobby's special offer and the store's diamonds end unpaid in the cancel popup;
		/// paid (the billing stand-in told to pay), the purchase-done popup and the new balance, kept by the server. The
		/// diamonds' offer wall opens after its pre-open popup; the recommended pack opens in the card get popup.
		/// </summary>
		[Fact]
		public void DiamondsAreBoughtByInAppPurchaseOnlyWhenPaid()
		{
			var host = NewPlayer.ToLobby(out var player);
			try
			{
				Assert.True(host.RunUntil(() => host.Shows("Daily attendance")), host.Screen());
				host.Back();
				Assert.True(host.RunUntil(() => host.Shows("Recommended pack")), host.Screen());
				host.Settle();
				host.Tap("btnOk");
				host.Tap("btnOk#2");
				Assert.True(host.Shows("The purchase was canceled"), host.Screen());
				host.Tap("btnOk#2");
				host.Back();
				host.Tap("btnOk#2");

				host.Tap("btnDiamond");
				host.Tap("0#2");
				host.Tap("btnOk");
				Assert.True(host.Shows("The purchase was canceled"), host.Screen());
				host.Tap("btnOk");
				Assert.Equal(50, player.diamond + player.freeDiamond);

				StandInStore.PayNextPurchase();
				host.Tap("0#2");
				host.Tap("btnOk");
				Assert.True(host.Shows("You received your items") && host.Shows("+60"), host.Screen());
				host.Tap("btnOk");
				Assert.True(host.Shows("Purchase complete"), host.Screen());
				host.Tap("btnOk");
				// a guest is offered to sign up: not now
				Assert.NotNull(host.Find<SignUpPopup>());
				host.Back();
				Assert.Equal((60, 50), (player.diamond, player.freeDiamond));
				Assert.Contains("\"110\"", host.Screen());

				host.Tap("2#2");
				Assert.True(host.Shows("The offer wall opens"), host.Screen());
				host.Tap("btnOk");
				Assert.False(host.Shows("The offer wall opens"), host.Screen());

				// the recommended premium pack (40 rhythm points) opens as the card packs do
				host.Tap("0");
				int cards = player.Cards.Count;
				BuyPack(host);
				Assert.Equal((cards + 1, 460), (player.Cards.Count, player.rhythmPoint + player.freeRhythmPoint));
			}
			finally
			{
				host.Quit();
			}
		}
	}
}
