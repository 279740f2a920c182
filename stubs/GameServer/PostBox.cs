// Stand-in for the game's server: the PostBox calls (each player's messages and the items attached to them). Items
// waiting in Player.Gifts (bought for the player by another, or a card pack that did not fit the inventory) become
// gift messages (subject "Locale@9", or "Locale@1" for a pack that did not fit) when the box is read.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameServer
{
	/// <summary>A message as the client's Message model reads it.</summary>
	public sealed class Message
	{
		// MessageType and MessageStatus, as the client numbers them.
		public const int Notice = 1, Event = 2, Gift = 3;
		public const int Unconfirmed = 0, Opened = 1;

		public long objectID;
		public int? provideItem;
		public int? quantity;
		public string sender;
		public int type;
		public string subject;
		public string description;
		public int status;
		public long expiredAt;
	}

	public sealed partial class Player
	{
		[JsonIgnore]
		public readonly List<Message> Messages = new List<Message>();
	}

	public sealed partial class World
	{
		public const int MessageNotFound = -9001, NoAttachment = -9002;
		/// <summary>The sender of the game's own messages: none, as the client takes a message with no sender for the operator's.</summary>
		public const string Operator = null;
		static readonly TimeSpan MessageLife = TimeSpan.FromDays(30);

		/// <summary>Puts a message, with an item attached unless item is null, into a player's box for 30 days.</summary>
		public Message Send(Player player, Item? item, int quantity, string sender, int type, string subject, string description)
		{
			var message = new Message {
				objectID = NewID(), provideItem = (int?)item, quantity = item.HasValue ? quantity : (int?)null, sender = sender, type = type,
				subject = subject, description = description, status = Message.Unconfirmed,
				expiredAt = Now() + (long)MessageLife.TotalMilliseconds,
			};
			player.Messages.Add(message);
			return message;
		}

		/// <summary>Turns the gifts waiting for a player into messages in the box.</summary>
		public void Deliver(Player player)
		{
			foreach (var gift in player.Gifts)
				Send(player, gift.Item, gift.Quantity, gift.Sender, Message.Gift, gift.Sender == player.nickname ? "Locale@1" : "Locale@9", gift.Description);
			player.Gifts.Clear();
		}

		public Message FindMessage(Player player, long objectID)
		{
			Deliver(player);
			var message = player.Messages.Find(m => m.objectID == objectID);
			if (message == null || message.expiredAt <= Now()) throw new ApiException(MessageNotFound, "no such message");
			return message;
		}

		/// <summary>Grants the item a message holds and takes it off the message, which stays in the box, opened.</summary>
		public object TakeAttachment(Player player, Message message)
		{
			if (!message.provideItem.HasValue) throw new ApiException(NoAttachment, "nothing attached");
			var provide = Grant(player, (Item)message.provideItem.Value, message.quantity.Value, "postBox");
			message.provideItem = null;
			message.quantity = null;
			message.status = Message.Opened;
			return provide;
		}
	}

	static class PostBox
	{
		public static void Register(Server server)
		{
			var world = server.World;

			server.Add("PostBoxGetMessageList", call => {
				var player = call.Player;
				world.Deliver(player);
				player.Messages.RemoveAll(m => m.expiredAt <= World.Now());
				return new { MessageList = player.Messages };
			});

			server.Add("PostBoxTakeAttachment", call => {
				var player = call.Player;
				var message = world.FindMessage(player, call.Get<long>("MessageObjectID"));
				return new { PostBoxRewardList = new[] { world.TakeAttachment(player, message) } };
			});

			server.Add("PostBoxTakeAttachmentAll", call => {
				var player = call.Player;
				world.Deliver(player);
				var list = new List<object>();
				foreach (var message in player.Messages)
					if (message.provideItem.HasValue && message.expiredAt > World.Now()) list.Add(world.TakeAttachment(player, message));
				return new { PostBoxRewardList = list };
			});

			server.Add("PostBoxDelete", call => {
				var player = call.Player;
				player.Messages.Remove(world.FindMessage(player, call.Get<long>("MessageObjectID")));
				return null;
			});

			// Nothing here sends a notice to every player, so there is none to pull into the box.
			server.Add("PostBoxPullNoticeMessage", call => {
				_ = call.Player;
				return null;
			});
		}
	}
}
