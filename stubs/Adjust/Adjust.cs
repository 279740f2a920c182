// Stand-in for the Adjust Unity SDK (com.adjust.sdk: Adjust, AdjustEvent, AdjustConfig, AdjustAttribution):
// the install-attribution and analytics service. The SDK counts as started, as its prefab starts it on
// load. There is no network, so a tracked event goes nowhere.
namespace com.adjust.sdk
{
	public static class Adjust
	{
		public static void trackEvent(AdjustEvent adjustEvent) { }
	}

	public class AdjustEvent
	{
		public AdjustEvent(string eventToken) { }

		public void setRevenue(double amount, string currency) { }
	}

	/// <summary>Named by IAdjust only.</summary>
	public class AdjustConfig { }

	/// <summary>Named by IAdjust only.</summary>
	public class AdjustAttribution { }
}
