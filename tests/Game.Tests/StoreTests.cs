using System;
using System.Collections.Generic;
using System.Linq;
using com.quaretra.project.app;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.client.model.type;
using UnityEngine.Purchasing;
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

		[Fact]
		public void HeadphonesAndRhythmPointsAreBoughtAndACardPackReachesAnotherPlayer()
		{
			var friend = SignUpAndLogin();
			var (auth, code, token) = (LoginControl.Auth, LoginControl.AccountCode, LoginControl.LoginAccessToken);
			var player = SignUpAndLogin();
			Assert.Equal(API_RESULT.Ok, Run(done => MessageControl.GetMessageList(true, done)));
			Assert.Equal(API_RESULT.Ok, Run(done => MessageControl.TakeAttachmentAll((result, list) => done(result))));
			var headphone = HeadphoneStoreControl.Find(1);
			var rhythmPoint = RhythmPointStoreControl.Find(2);
			var pack = CardStoreControl.Map.Values.Single(data => data.PaymentType == ItemCategory.CARD_PACK_PREMIUM);
			int diamonds = UserControl.Diamond, headphones = UserControl.Headphone, points = UserControl.RhythmPoint;

			Assert.Equal(API_RESULT.Ok, Run(done => StoreControl.BuyHeadphone(headphone, (result, c, list) => done(result))));
			Assert.Equal(API_RESULT.Ok, Run(done => StoreControl.BuyRhythmPoint(rhythmPoint, (result, c, list) => done(result))));
			Assert.Equal(API_RESULT.Ok, Run(done => StoreControl.SendGiftCardPack(pack.Code, pack.Price, friend.objectID, "for you", done)));

			Assert.Equal(headphones + headphone.Quantity, UserControl.Headphone);
			Assert.Equal(points + rhythmPoint.Quantity + rhythmPoint.BonusQuantity, UserControl.RhythmPoint);
			Assert.Equal(diamonds - headphone.Price - rhythmPoint.Price - pack.Price, UserControl.Diamond);
			Assert.Equal((UserControl.Diamond, UserControl.Headphone, UserControl.RhythmPoint),
				(player.diamond + player.freeDiamond, player.headphone + player.freeHeadphone, player.rhythmPoint + player.freeRhythmPoint));

			Assert.Equal(API_RESULT.Ok, Run(done => LoginControl.Login(auth, code, token, false, (result, list) => done(result))));
			Assert.Equal(API_RESULT.Ok, Run(done => MessageControl.GetMessageList(true, done)));
			var gift = MessageControl.Map.Values.Single(message => message.ProvideItem == ItemCategory.CARD_PACK_PREMIUM);
			Assert.Equal((player.nickname, pack.Quantity), (gift.Sender, gift.Quantity));
		}

		[Fact]
		public void DiamondsBoughtWithMoneyAreGrantedOnlyWhenPaid()
		{
			SSP.Open();
			try
			{
				Assert.Equal(StoreControl.READ_PRODUCT_INFOS_RESULT.Ok, Wait<StoreControl.READ_PRODUCT_INFOS_RESULT>(done => StoreControl.StartReadProductInfos(StoreControl.ReadProductTimeout, done)));
				var player = SignUpAndLogin();
				var data = DiamondStoreControl.Find(1);
				int diamonds = UserControl.Diamond;
				List<ProvideControl.Data> provided = null;
				StoreControl.IAP_RESULT Buy() => Wait<StoreControl.IAP_RESULT>(done => StoreControl.BuyDiamond(data, (result, code, list, events, transactionId, sku, purchaseData, signature) => { provided = list; done(result); }));

				Assert.Equal(StoreControl.IAP_RESULT.Cancel, Buy());
				Assert.Equal(diamonds, UserControl.Diamond);
				Assert.Equal(0, player.diamond);

				StandInStore.PayNextPurchase();
				Assert.Equal(StoreControl.IAP_RESULT.Ok, Buy());
				Assert.Equal(data.Quantity + data.BonusQuantity, provided.Single().Quantity);
				Assert.Equal(diamonds + data.Quantity + data.BonusQuantity, UserControl.Diamond);
				Assert.Equal(player.diamond + player.freeDiamond, UserControl.Diamond);
			}
			finally
			{
				SSP.Close();
			}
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

			Assert.Equal(API_RESULT.Ok, Run(done => InventoryControl.Unequip(second, done)));
			Assert.False(second.IsEquip);
			Assert.Equal(0, player.LeaderCardObjectID);
		}

		[Fact]
		public void CardSellsForItsGradesPriceUnlessEquipped()
		{
			var player = SignUpAndLogin();
			var equipped = Card(1);
			var sold = Card(2);
			int points = UserControl.RhythmPoint;
			Assert.Equal(API_RESULT.Ok, Run(done => InventoryControl.Equip(false, equipped, done)));

			// -7002: the server refuses to sell an equipped card.
			Assert.Equal((API_RESULT.Except, -7002), Refused(done => InventoryControl.Sell(equipped, done)));
			Assert.Equal(API_RESULT.Ok, Run(done => InventoryControl.Sell(sold, done)));

			Assert.Equal(100, sold.SellPrice);
			Assert.Equal(points + sold.SellPrice, UserControl.RhythmPoint);
			Assert.Equal(player.rhythmPoint + player.freeRhythmPoint, UserControl.RhythmPoint);
			Assert.False(InventoryControl.CardMap.ContainsKey(sold.ObjectID));
			Assert.True(InventoryControl.CardMap.ContainsKey(equipped.ObjectID));
			Assert.Equal(player.Cards.Select(card => card.objectID).OrderBy(id => id), InventoryControl.CardMap.Keys.OrderBy(id => id));
		}

		[Fact]
		public void CardIntensifiesWithMaterialsAtTheRateInForce()
		{
			var player = SignUpAndLogin();
			var card = Card(1);
			var materials = new List<InventoryControl.CardItem> { Card(2) };
			var prices = new List<int> { CardIntensifyControl.Find(card.IntensifyCode, materials[0].IntensifyCode).Price };
			short rate = InventoryControl.GetIntensifyPriceRate();
			int points = UserControl.RhythmPoint, score = card.Raw.score;
			Assert.Equal(2, rate);

			// A stale rate: the server's prices differ and nothing is spent.
			Assert.Equal(API_RESULT.MissMatchPrice, Run(done => InventoryControl.Intensify(card, materials, prices, 1, (result, results) => done(result))));
			Assert.Equal(points, UserControl.RhythmPoint);

			CardIntensifyResult[] tries = null;
			Assert.Equal(API_RESULT.Ok, Run(done => InventoryControl.Intensify(card, materials, prices, rate, (result, results) => { tries = results; done(result); })));

			// A first level always takes (the table's chance for a C1 material on a C1 card is 100).
			var raw = player.Cards.Single(c => c.objectID == card.ObjectID);
			Assert.Equal(CardIntensifyResult.SUCCESS, tries.Single());
			Assert.Equal((2, raw.score), (card.Level, card.Raw.score));
			Assert.True(score < card.Raw.score);
			Assert.Equal(points - prices[0] / rate, UserControl.RhythmPoint);
			Assert.Equal(player.rhythmPoint + player.freeRhythmPoint, UserControl.RhythmPoint);
			Assert.False(InventoryControl.CardMap.ContainsKey(materials[0].ObjectID));
		}
	}
}
