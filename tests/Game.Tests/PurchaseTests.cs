using System.Text;
using com.quaretra.project.app;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
	/// <summary>Buying through SSP as StoreControl does, on the stand-in store (its catalogue sells diamond_60 for 120 yen).</summary>
	public class PurchaseTests
	{
		const string Sku = "diamond_60";

		static void OpenAndReadPrices()
		{
			SSP.Open();
			SSP.PushSku(Sku);
			bool? except = null;
			SSP.StartReadProductInfos(20f, e => except = e);
			Harness.RunUntil(() => except != null);
			Assert.False(except.Value);
			Assert.Equal(120d, SSP.GetPrice(Sku).Amount);
		}

		static SSP.Result Buy(SSP.OnRequestToGameServerCallback request)
		{
			SSP.Result? result = null;
			SSP.StartPurchase(Sku, "purchase-7", null, request, r => result = r);
			Harness.RunUntil(() => result != null);
			return result.Value;
		}

		[Fact]
		public void PaidPurchaseSendsReceiptAndSucceeds()
		{
			try
			{
				OpenAndReadPrices();
				StandInStore.PayNextPurchase();
				string sentSku = null, sentReceipt = null, sentTransactionId = null;
				var result = Buy((sku, receipt, extraArgs, respond, transactionId, payload) => {
					sentSku = sku;
					sentReceipt = Encoding.ASCII.GetString(receipt);
					sentTransactionId = Encoding.ASCII.GetString(transactionId);
					respond(SSP.Response.Success, 0);
				});

				Assert.Equal(SSP.ResultState.Success, result.state);
				Assert.Equal(Sku, sentSku);
				Assert.Equal(result.purchaseData, sentReceipt);
				Assert.Equal(result.transactionId, sentTransactionId);
			}
			finally
			{
				SSP.Close();
			}
		}

		[Fact]
		public void PurchaseBeforeOpenIsUnavailable()
		{
			SSP.Close();
			SSP.Result? result = null;
			SSP.StartPurchase(Sku, "purchase-8", null, null, r => result = r);

			Assert.Equal(SSP.ResultState.IapSystemExcept, result.Value.state);
			Assert.Equal(SSP.IapSystemExceptReason.Unavailable, result.Value.iapSystemExceptReason);
		}

		/// <summary>UISwitch, an NGUI switch: a drag past its CheckDistance toggles it, a shorter one snaps back.</summary>
		[Fact]
		public void SwitchTogglesByDrag()
		{
			var go = new UnityEngine.GameObject("switch");
			var sw = go.AddComponent<UISwitch>();
			sw.Chk = go.AddComponent<UICheckbox>();
			sw.Button = go.AddComponent<UIDragAndDrop>();
			sw.Button.UseX = true;
			UnityEngine.FrameLoop.Step();
			foreach (var (drag, on) in new[] { (40f, false), (60f, true) })
			{
				sw.Button.OnPress(true);
				sw.Button.OnDrag(new UnityEngine.Vector2(drag, 0f));
				sw.Button.OnPress(false);
				Harness.RunUntil(() => sw.Button.NormalizedPos.x == (on ? 1f : 0f));
				Assert.Equal(on, sw.Chk.isChecked);
			}
			UnityEngine.Object.Destroy(go);
		}
	}
}
