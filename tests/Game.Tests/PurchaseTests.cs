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
