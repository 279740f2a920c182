// Stand-in for the Adjust Unity SDK (com.adjust.sdk: Adjust, AdjustEvent, AdjustConfig, AdjustAttribution):
// the install-attribution and analytics service. The SDK counts as started, as its prefab starts it on
// load. There is no network: each tracked event is recorded in TrackedEvents.
using System.Collections.Generic;

namespace com.adjust.sdk
{
	public static class Adjust
	{
		public static readonly List<AdjustEvent> TrackedEvents = new List<AdjustEvent>();

		public static void trackEvent(AdjustEvent adjustEvent) { TrackedEvents.Add(adjustEvent); }
	}

	public class AdjustEvent
	{
		public readonly string eventToken;
		public double? revenue;
		public string currency;

		public AdjustEvent(string eventToken) { this.eventToken = eventToken; }

		public void setRevenue(double amount, string currency)
		{
			this.revenue = amount;
			this.currency = currency;
		}
	}

	/// <summary>Named by IAdjust only.</summary>
	public class AdjustConfig { }

	/// <summary>Named by IAdjust only.</summary>
	public class AdjustAttribution { }
}
