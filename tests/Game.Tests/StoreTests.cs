using System;
using System.Collections.Generic;
using System.Linq;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.client.model.type;
using Xunit;

namespace Game.Tests
{
	/// <summary>The stores and the card operations through the controls, as the screens call them, on a freshly signed-up guest.</summary>
	public class StoreTests : ControlTests
	{
		[Fact]
		public void CardPackBoughtWithDiamondsCostsItsPriceAndAddsItsCards()
		{
			var player = SignUpAndLogin();
			var pack = CardStoreControl.Map.Values.Single(data => data.PaymentType == ItemCategory.CARD_PACK_PREMIUM);
			int diamonds = UserControl.Diamond, cards = InventoryControl.CardMap.Count;
			List<ProvideControl.Data> provided = null;

			Assert.Equal(API_RESULT.Ok, Run(done => StoreControl.BuyCardPack(pack, (result, code, list) => { provided = list; done(result); })));
			Assert.Equal(diamonds - pack.Price, UserControl.Diamond);
			Assert.Equal(player.diamond + player.freeDiamond, UserControl.Diamond);
			Assert.Equal(cards + pack.Quantity, InventoryControl.CardMap.Count);
			Assert.All(provided.Single().Cards, card => Assert.True(InventoryControl.CardMap.ContainsKey(card.objectID)));

			// Too few diamonds: the client sees it first; where its balance is stale, the server refuses.
			Assert.Equal(API_RESULT.CashShortageExcept, Run(done => StoreControl.BuyCardPack(pack, (result, code, list) => done(result))));
			UserControl.FreeDiamond += pack.Price;
			Assert.Equal(API_RESULT.CashShortageExcept, Run(done => StoreControl.BuyCardPack(pack, (result, code, list) => done(result))));
			Assert.Equal(cards + pack.Quantity, player.Cards.Count);
		}

		/// <summary>The player's starting cards: two of artist 1 (card kinds 1 and 3) and one of artist 2.</summary>
		static InventoryControl.CardItem Card(short kind)
		{
			return InventoryControl.CardMap.Values.First(item => item.Card.Code == kind);
		}

		[Fact]
		public void EquippedCardLeadsInPlaceOfItsArtistsOtherCard()
		{
			var player = SignUpAndLogin();
			var first = Card(1);
			var second = Card(3);

			Assert.Equal(API_RESULT.Ok, Run(done => InventoryControl.Equip(false, first, done)));
			Assert.Equal(API_RESULT.Ok, Run(done => InventoryControl.Equip(false, second, done)));

			Assert.False(first.IsEquip);
			Assert.True(second.IsEquip);
			Assert.Equal(second.ObjectID, player.LeaderCardObjectID);
			Assert.Equal(player.Cards.Where(card => card.isEquip).Select(card => card.objectID), new[] { second.ObjectID });
		}

		[Fact]
		public void EquippedCardIsNotSold()
		{
			SignUpAndLogin();
			var equipped = Card(1);
			int points = UserControl.RhythmPoint;
			Assert.Equal(API_RESULT.Ok, Run(done => InventoryControl.Equip(false, equipped, done)));

			// -7002: the server refuses to sell an equipped card.
			Assert.Equal((API_RESULT.Except, -7002), Refused(done => InventoryControl.Sell(equipped, done)));
			Assert.Equal(points, UserControl.RhythmPoint);
			Assert.True(InventoryControl.CardMap.ContainsKey(equipped.ObjectID));
		}

		[Fact]
		public void CardIntensifiedAtAStaleRateIsRefused()
		{
			SignUpAndLogin();
			var card = Card(1);
			var materials = new List<InventoryControl.CardItem> { Card(2) };
			var prices = new List<int> { CardIntensifyControl.Find(card.IntensifyCode, materials[0].IntensifyCode).Price };
			int points = UserControl.RhythmPoint;

			// The rate in force is 2: at rate 1 the server's prices differ and nothing is spent.
			Assert.Equal(API_RESULT.MissMatchPrice, Run(done => InventoryControl.Intensify(card, materials, prices, 1, (result, results) => done(result))));
			Assert.Equal(points, UserControl.RhythmPoint);
			Assert.True(InventoryControl.CardMap.ContainsKey(materials[0].ObjectID));
		}
	}
}
