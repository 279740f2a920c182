using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class MessageTests
	{
		/// <summary>
		/// The lobby's messages: the list shows a new player's two welcome messages; the card pack's message, opened,
		/// is taken (its card shown in the card get popup and in the server's inventory), take all takes the diamonds; a
		/// pack too big for the inventory is refused with the inventory-full popup, nothing taken; a gift message opens with
		/// its sender's words.
		/// </summary>
		[Fact]
		public void MessagesAreOpenedTakenAndRefusedWhenTheInventoryIsFull()
		{
			var world = Harness.Server.World;
			var host = NewPlayer.ToLobby(out var player);
			try
			{
				NewPlayer.PassLobbyPopups(host);

				host.Tap("btnMessage");
				Assert.True(host.Shows("Opening event") && host.Shows("Welcome!") && host.Shows("The team sent this"), host.Screen());
				var welcome = player.Messages.Single(m => m.subject == "Welcome!");
				int cards = player.Cards.Count;
				host.Tap("btnDetail#2");
				Assert.True(host.Shows("A card pack to start with."), host.Screen());
				host.Tap("btnReceipt");
				NewPlayer.OpenCardPack(host, 1);
				Assert.False(host.Shows("btnReceipt"), host.Screen());
				Assert.Null(welcome.provideItem);
				Assert.Equal(cards + 1, player.Cards.Count);
				host.Back();

				int diamonds = player.freeDiamond;
				host.Tap("btnAllReceipt");
				Assert.True(host.Shows("+100"), host.Screen());
				Assert.Equal(diamonds + 100, player.freeDiamond);
				host.Tap("btnOk");
				Assert.DoesNotContain(player.Messages, m => m.provideItem.HasValue);
				host.Back();

				var pack = world.Send(player, GameServer.Item.CardPackNormal, player.maxCardInvenCount - player.Cards.Count + 1,
					GameServer.World.Operator, GameServer.Message.Event, "A big pack", "More cards than fit.");
				host.Tap("btnMessage");
				Assert.True(host.Shows("A big pack"), host.Screen());
				host.Tap("objReceipt");
				Assert.True(host.Shows("Card inventory full"), host.Screen());
				host.Tap("btnOk");
				Assert.False(host.Shows("Card inventory full"), host.Screen());
				Assert.NotNull(pack.provideItem);
				Assert.Equal(cards + 1, player.Cards.Count);
				host.Back();

				world.Send(player, GameServer.Item.Headphone, 2, "Jun", GameServer.Message.Gift, "Locale@9", "for you");
				host.Tap("btnMessage");
				host.Tap("btnDetail");
				Assert.True(host.Shows("Jun sent you 2 headphones\nfor you"), host.Screen());
			}
			finally
			{
				host.Quit();
			}
		}
	}
}
