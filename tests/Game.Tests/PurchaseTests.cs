using com.quaretra.project.app;
using Xunit;

namespace Game.Tests
{
	/// <summary>Buying through SSP as StoreControl does, on the stand-in store.</summary>
	public class PurchaseTests
	{
		const string Sku = "diamond_60";

		[Fact]
		public void PurchaseBeforeOpenIsUnavailable()
		{
			SSP.Close();
			SSP.Result? result = null;
			SSP.StartPurchase(Sku, "purchase-8", null, null, r => result = r);

			Assert.Equal(SSP.ResultState.IapSystemExcept, result.Value.state);
			Assert.Equal(SSP.IapSystemExceptReason.Unavailable, result.Value.iapSystemExceptReason);
		}
	}
}
