// Stand-in for the game's server: the Store calls. Card packs, headphones, rhythm points, featured items and card
// inventory expansion are bought with diamonds or rhythm points at the data tables' prices; diamonds and popup-store
// packs are bought with real money through the billing stand-in.
//
// Gifts: an item bought for another player (TargetUserObjectID) is not given at once but added to that player's
// Player.Gifts (sender's nickname, item, quantity, the sender's words); a card pack that no longer fits the buyer's
// inventory waits there too. The PostBox lists Gifts as gift messages and gives the item when it is taken.
//
// Receipts: BuyDiamondCheck and BuyPopupStoreCheck grant only for a receipt that the billing stand-in
// (UnityEngine.Purchasing.StandInStore) signed, paid, for the begun purchase's product, and never granted before.
// The store is asked in-process, as a real server asks the store's server, so a server started on its own, apart
// from the game, grants no receipt.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing;

namespace GameServer
{
	/// <summary>An item waiting in a player's post box.</summary>
	public sealed class Gift
	{
		public string Sender;
		public Item Item;
		public int Quantity;
		public string Description;
	}

	public sealed partial class Player
	{
		/// <summary>The items waiting in the post box, oldest first; the PostBox lists them as gift messages.</summary>
		[JsonIgnore]
		public readonly List<Gift> Gifts = new List<Gift>();
		[JsonIgnore]
		public readonly Dictionary<short, long> RecommendBuyCounts = new Dictionary<short, long>();
		[JsonIgnore]
		public readonly Dictionary<short, short> PurchaseEventCounts = new Dictionary<short, short>();
		[JsonIgnore]
		public readonly HashSet<short> PopupStoresBought = new HashSet<short>();
		/// <summary>Real-money purchases begun and not yet granted: purchase object id to the store table and code.</summary>
		[JsonIgnore]
		public readonly Dictionary<long, (string table, short code)> Purchases = new Dictionary<long, (string, short)>();
	}

	public sealed partial class World
	{
		// Codes the client's StoreControl tells apart.
		public const int ItemUpdated = -6007, DuplicateReceipt = -6009, PurchaseLimit = -6011, BuyCountExhausted = -6018,
			InvalidReceipt = -6019;

		/// <summary>The order ids of the receipts already granted.</summary>
		public readonly HashSet<string> Orders = new HashSet<string>();

		/// <summary>Whether now lies in a row's term (Unix milliseconds; null or 0 leaves that end open).</summary>
		public static bool InTerm(JObject row, string start, string end)
		{
			long now = Now(), from = (long?)row[start] ?? 0, to = (long?)row[end] ?? 0;
			return (from == 0 || from <= now) && (to == 0 || now < to);
		}

		/// <summary>The row of a store table on sale now; refuses when there is none, so the client updates its data.</summary>
		public JObject OnSale(string table, short code)
		{
			var row = Row(table, code);
			if (row == null || !InTerm(row, "sellStartAt", "sellEndAt")) throw new ApiException(ItemUpdated, "not on sale");
			return row;
		}
	}

	static class Store
	{
		public static void Register(Server server)
		{
			var world = server.World;

			// A premium pack costs diamonds, the others rhythm points; paymentCategory names the pack.
			server.Add("StoreBuyCardPack", call => {
				var row = world.OnSale("CardStoreData", call.Get<short>("CardStoreCode"));
				var pack = (Item)(int)row["paymentCategory"];
				return Buy(call, row, pack, pack == Item.CardPackPremium ? Item.Diamond : Item.RhythmPoint, "BuyCardPackResultList");
			});

			server.Add("StoreBuyHeadphone", call =>
				Buy(call, world.OnSale("HeadphoneStoreData", call.Get<short>("HeadphoneStoreCode")), Item.Headphone, Item.Diamond, "BuyHeadphoneItemList"));

			server.Add("StoreBuyRhythmPoint", call =>
				Buy(call, world.OnSale("RhythmPointStoreData", call.Get<short>("RhythmPointStoreCode")), Item.RhythmPoint, Item.Diamond, "BuyRhythmPointItemList"));

			// paymentType names the item; rhythm points and diamonds are paid for in diamonds, the rest in rhythm points.
			server.Add("StoreBuyRecommendItem", call => {
				var player = call.Player;
				short code = call.Get<short>("RecommendStoreCode");
				int step = call.Get<int>("Step");
				var row = world.OnSale("RecommendStoreData", code);
				long bought;
				player.RecommendBuyCounts.TryGetValue(code, out bought);
				if (bought >= (int)row["buyCount"]) throw new ApiException(World.BuyCountExhausted, "bought up");
				var item = (Item)(int)row["paymentType"];
				Charge(call, player, item == Item.RhythmPoint || item == Item.Diamond ? Item.Diamond : Item.RhythmPoint, (int)row["price"]);
				player.RecommendBuyCounts[code] = bought + 1;
				Tutorial.Pass(player, step);
				return new { BuyRecommendItemList = Provide(call, player, item, Quantity(row), "recommend") };
			});

			server.Add("StoreGetBuyCount", call => new {
				RecommendBuyCountList = call.Player.RecommendBuyCounts.Select(count => new { recommendStoreCode = count.Key, buyCnt = count.Value }),
			});

			// The expansion on sale is the one for the slots the player has added so far; paid in diamonds.
			server.Add("StoreBuyInvenExpand", call => {
				var player = call.Player;
				var row = world.Table("CardInvenExpandStoreData").Cast<JObject>().FirstOrDefault(r =>
					(int)r["currentExpandCount"] == player.cardInvenExpandCount && World.InTerm(r, "sellStartAt", "sellEndAt"));
				if (row == null) throw new ApiException(World.BuyCountExhausted, "no expansion left");
				Charge(call, player, Item.Diamond, (int)row["price"]);
				world.Grant(player, (Item)(int)row["paymentCategory"], Quantity(row), "expand");
				return null;
			});

			server.Add("StoreGetPurchaseEvent", call => new {
				PurchaseEventList = call.Player.PurchaseEventCounts.Select(count => new { code = count.Key, count = count.Value }),
			});

			server.Add("StoreBuyDiamondBegin", call => Begin(call, "DiamondStoreData", call.Get<short>("DiamondStoreCode")));

			// Diamonds bought count toward the purchase events of that product while they run and have purchases left.
			server.Add("StoreBuyDiamondCheck", call => {
				var player = call.Player;
				var row = Check(call, player, "DiamondStoreData");
				var provide = world.Grant(player, Item.Diamond, Quantity(row), "diamond");
				DiamondStatus(call, player);
				var events = new List<short>();
				foreach (JObject e in world.Table("CashPurchaseEventData"))
				{
					short code = (short)e["code"], count;
					player.PurchaseEventCounts.TryGetValue(code, out count);
					if ((int)e["diamondStoreCode"] == (int)row["code"] && World.InTerm(e, "startAt", "endAt") && count < (int)e["buyCount"])
					{
						player.PurchaseEventCounts[code] = (short)(count + 1);
						events.Add(code);
					}
				}
				return new { RecentProvideList = JsonConvert.SerializeObject(new[] { provide }), EffectedEvent = JsonConvert.SerializeObject(events) };
			});

			// A popup store pack is sold once per player and gives diamonds.
			server.Add("StoreIsAvailablePopupStore", call => {
				var player = call.Player;
				var answer = new JObject();
				foreach (short code in call.Array<short>("PopupStoreCodeList"))
				{
					var row = world.Row("SpecialStoreData", code);
					answer[code.ToString()] = row != null && World.InTerm(row, "sellStartAt", "sellEndAt") && !player.PopupStoresBought.Contains(code);
				}
				return new { PopupStoreCodeResultList = answer };
			});

			server.Add("StoreBuyPopupStoreBegin", call => {
				short code = call.Get<short>("BeginnerStoreCode");
				if (call.Player.PopupStoresBought.Contains(code)) throw new ApiException(World.PurchaseLimit, "bought already");
				return Begin(call, "SpecialStoreData", code);
			});

			server.Add("StoreBuyPopupStoreCheck", call => {
				var player = call.Player;
				var row = Check(call, player, "SpecialStoreData");
				player.PopupStoresBought.Add((short)row["code"]);
				var provide = world.Grant(player, Item.Diamond, Quantity(row), "popupStore");
				DiamondStatus(call, player);
				return new { BuyPopupStoreItemList = new[] { provide } };
			});
		}

		static int Quantity(JObject row) { return (int)row["quantity"] + (int)row["bonusQuantity"]; }

		/// <summary>
		/// Buys a row for oneself, the answer listing under listKey what it gave, or as a gift for TargetUserObjectID,
		/// always paid in diamonds, which goes to that player's post box.
		/// </summary>
		static object Buy(Call call, JObject row, Item item, Item currency, string listKey)
		{
			var player = call.Player;
			var target = call.World.FindPlayer(call.Get<long>("TargetUserObjectID"));
			if (target == null) throw new ApiException(World.UserNotFound, "no such user");
			string description = call.Get<string>("Description");
			if (target != player)
			{
				Charge(call, player, Item.Diamond, (int)row["price"]);
				target.Gifts.Add(new Gift { Sender = player.nickname, Item = item, Quantity = Quantity(row), Description = description });
				return null;
			}
			Charge(call, player, currency, (int)row["price"]);
			return new JObject { [listKey] = Provide(call, player, item, Quantity(row), "store") };
		}

		/// <summary>Gives a bought item; card packs that would overfill the inventory go to the post box instead.</summary>
		static JArray Provide(Call call, Player player, Item item, int quantity, string tag)
		{
			bool pack = item <= Item.CardPackSpecial || item == Item.CardPackEvent;
			if (pack && player.Cards.Count + quantity > player.maxCardInvenCount)
			{
				player.Gifts.Add(new Gift { Sender = player.nickname, Item = item, Quantity = quantity, Description = string.Empty });
				call.Invoke("sendCardPackInPostBox");
				return new JArray();
			}
			return new JArray(JObject.FromObject(call.World.Grant(player, item, quantity, tag)));
		}

		/// <summary>Charges a price; a diamond charge, made or refused, tells the client the paid and free diamonds.</summary>
		static void Charge(Call call, Player player, Item currency, int price)
		{
			try { call.World.Charge(player, currency, price); }
			finally { if (currency == Item.Diamond) DiamondStatus(call, player); }
		}

		static void DiamondStatus(Call call, Player player)
		{
			call.Invoke("diamondStatus", player.diamond, player.freeDiamond);
		}

		/// <summary>Begins a real-money purchase of a row on sale: the purchase object id goes into the receipt as its payload.</summary>
		static object Begin(Call call, string table, short code)
		{
			var player = call.Player;
			call.World.OnSale(table, code);
			long id = call.World.NewID();
			player.Purchases[id] = (table, code);
			return new { PurchaseObjectId = id };
		}

		/// <summary>
		/// Checks the receipt (StoreResult, the base64 Unity IAP receipt) for a begun purchase and returns the row bought.
		/// The receipt's payload names the purchase it was begun for: the same one, or an earlier one of this player for
		/// the same product when an unfinished purchase is handed over again.
		/// </summary>
		static JObject Check(Call call, Player player, string table)
		{
			long id = call.Get<long>("PurchaseObjectID");
			(string table, short code) begun;
			if (!player.Purchases.TryGetValue(id, out begun) || begun.table != table) throw new ApiException(World.InvalidReceipt, "no such purchase");
			var row = call.World.Row(table, begun.code);
			JObject purchase;
			try
			{
				var receipt = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(call.Get<string>("StoreResult"))));
				var payload = JObject.Parse((string)receipt["Payload"]);
				string json = (string)payload["json"];
				if (!StandInStore.Signed(json, (string)payload["signature"])) throw new ApiException(World.InvalidReceipt, "not signed by the store");
				purchase = JObject.Parse(json);
			}
			catch (Exception e) when (e is FormatException || e is JsonException || e is ArgumentException || e is InvalidCastException)
			{
				throw new ApiException(World.InvalidReceipt, "unreadable receipt");
			}
			string order = (string)purchase["orderId"];
			if (order == null || call.World.Orders.Contains(order)) throw new ApiException(World.DuplicateReceipt, "receipt used");
			long paidFor;
			(string table, short code) paid;
			if ((string)purchase["purchaseState"] != "0" || (string)purchase["productId"] != (string)row["sku"]
				|| !long.TryParse((string)purchase["developerPayload"], out paidFor) || !player.Purchases.TryGetValue(paidFor, out paid) || paid != begun)
				throw new ApiException(World.InvalidReceipt, "receipt of another purchase");
			call.World.Orders.Add(order);
			call.World.Sales.Add((DateTime.UtcNow, player.objectID, row));
			player.Purchases.Remove(id);
			player.Purchases.Remove(paidFor);
			return row;
		}
	}
}
