/*
 * Checks the admin KPI and Manage commands by calling them through the client's command classes
 * and waiting for each NetworkHandler answer. Today asks for a KPI sum on the current UTC date.
 * The sales test reads the day's rows before and after a new guest logs in and buys diamonds. The
 * counts are therefore compared as deltas, and traffic left by earlier tests does not matter.
 */
using System;
using System.Linq;
using com.quaretra.project.app;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.client;
using com.quaretra.project.client.command;
using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
	/// <summary>The admin calls (KPI, Manage) through the client's commands, as an admin tool runs them.</summary>
	public class AdminTests : ControlTests
	{
		/// <summary>
		/// Steps frames until the command's callback hands back its handler.
		/// </summary>
		static Client.NetworkHandler Call(Action<Action<Client.NetworkHandler>> call) { return Wait(call); }

		/// <summary>The day's row of a KPI sum, for today (UTC).</summary>
		static JToken Today(Func<Action<Client.NetworkHandler>, int, int, int, Client.NetworkHandler> sum)
		{
			var today = DateTime.UtcNow;
			var handle = Call(done => sum(done, today.Year, today.Month, today.Day));
			Assert.True(handle.isSucceed);
			// Takes the first row of KPIList, or null when the day has no row yet.
			return ((JArray)((JObject)handle.response.result)["KPIList"]).FirstOrDefault();
		}

		[Fact]
		public void DaysDauAndSalesCountALoginAndAPaidPurchase()
		{
			SSP.Open();
			try
			{
				Assert.Equal(StoreControl.READ_PRODUCT_INFOS_RESULT.Ok, Wait<StoreControl.READ_PRODUCT_INFOS_RESULT>(done => StoreControl.StartReadProductInfos(StoreControl.ReadProductTimeout, done)));
				int dau = (int)Today(KPI.sumDAU)["DAU"];
				var sales = Today(KPI.sumDailySales);
				// With no sales row yet, purchases and sales read as zero, so the later check
				// still expects exactly one more purchase.
				int purchases = sales == null ? 0 : (int)sales["purchases"];
				decimal paid = sales == null ? 0 : (decimal)sales["sales"];

				SignUpAndLogin();
				var data = DiamondStoreControl.Find(1);
				// Marks the next purchase as paid, so BuyDiamond answers Ok.
				StandInStore.PayNextPurchase();
				Assert.Equal(StoreControl.IAP_RESULT.Ok, Wait<StoreControl.IAP_RESULT>(done => StoreControl.BuyDiamond(data, (result, code, list, events, transactionId, sku, purchaseData, signature) => done(result))));

				Assert.Equal(dau + 1, (int)Today(KPI.sumDAU)["DAU"]);
				sales = Today(KPI.sumDailySales);
				Assert.Equal(purchases + 1, (int)sales["purchases"]);
				// Sales grow by the price in DiamondStoreData row 1, the product that was bought.
				Assert.Equal(paid + (decimal)Harness.Server.World.Row("DiamondStoreData", 1)["price"], (decimal)sales["sales"]);

				// The month's rows hold the day as last summed.
				var today = DateTime.UtcNow;
				var month = Call(done => KPI.getDAU(done, today.Year, today.Month));
				// The month's row for today is found by its date formatted as yyyy-MM-dd.
				var day = ((JArray)((JObject)month.response.result)["KPIList"]).Single(row => (string)row["date"] == today.ToString("yyyy-MM-dd"));
				Assert.Equal(dau + 1, (int)day["DAU"]);
			}
			finally
			{
				SSP.Close();
			}
		}

		[Fact]
		public void ItemMessageReachesThePlayersPostBoxAndAnUnknownNicknameIsRefused()
		{
			var player = SignUpAndLogin();
			Assert.True(Call(done => Manage.addItemMessage(done, player.nickname, "Sorry", "For the outage.", (int)ItemCategory.FREE_DIAMOND, 30)).isSucceed);

			Assert.True(Call(done => PostBox.getMessageList(done)).isSucceed);
			// The message is found by its subject in the client's message storage, which
			// getMessageList has just filled.
			var message = Storage<long, Message>.Values.Single(m => m.subject == "Sorry");
			Assert.Equal((ItemCategory.FREE_DIAMOND, 30), (message.provideItem.Value, message.quantity.Value));

			var refused = Call(done => Manage.addItemMessage(done, "nobody by that name", "Sorry", "For the outage.", (int)ItemCategory.FREE_DIAMOND, 30));
			// A nickname that no player has is refused with the server's UserNotFound code.
			Assert.Equal(GameServer.World.UserNotFound, refused.code);
		}
	}
}
