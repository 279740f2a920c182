using Xunit;

namespace Game.Tests
{
	public class OfferWallTests
	{
		/// <summary>The store opens the offer wall only while its placement holds content, and requests more after each show.</summary>
		[Fact]
		public void OfferWallOpensOncePerRequest()
		{
			const string placement = "OfferWallPlacement";
			// A login requests it too: showing it uses that request up.
			TapjoyControl.ShowPlacementContent(placement);
			Assert.False(TapjoyControl.IsPlacementRequestSuccessed(placement));

			TapjoyControl.RequestPlacementContent(placement);
			Assert.True(TapjoyControl.IsPlacementRequestSuccessed(placement));

			TapjoyControl.ShowPlacementContent(placement);
			Assert.False(TapjoyControl.IsPlacementRequestSuccessed(placement));

			TapjoyControl.RequestPlacementContent(placement);
			Assert.True(TapjoyControl.IsPlacementRequestSuccessed(placement));
		}
	}
}
