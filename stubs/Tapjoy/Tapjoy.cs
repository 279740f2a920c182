// Stand-in for the Tapjoy Unity SDK (TapjoyUnity.Tapjoy, TapjoyRuntimeCallbacks): the ad, offer-wall and
// analytics service. The SDK counts as connected, as its plugin connects on start. There is no network:
// each call is recorded in Calls.
using System.Collections.Generic;

namespace TapjoyUnity
{
	public static class Tapjoy
	{
		/// <summary>Every call made to the SDK, in order, as "Name(arg, ...)".</summary>
		public static readonly List<string> Calls = new List<string>();

		internal static void Record(string call, params object[] args)
		{
			Calls.Add(call + "(" + string.Join(", ", args) + ")");
		}

		public static string Version { get { return "stand-in"; } }

		public static void SetAppDataVersion(string dataVersion) { Record("SetAppDataVersion", dataVersion); }

		public static void SetUserCohortVariable(int variableIndex, string value) { Record("SetUserCohortVariable", variableIndex, value); }

		public static void SetUserFriendCount(int friendCount) { Record("SetUserFriendCount", friendCount); }

		public static void SetUserID(string userId) { Record("SetUserID", userId); }

		public static void SetUserLevel(int userLevel) { Record("SetUserLevel", userLevel); }

		public static void TrackEvent(string name, long value) { Record("TrackEvent", name, value); }

		public static void TrackEvent(string category, string name, long value) { Record("TrackEvent", category, name, value); }

		public static void TrackEvent(string category, string name, string parameter1, string parameter2, long value)
		{
			Record("TrackEvent", category, name, parameter1, parameter2, value);
		}

		public static void TrackEvent(string category, string name, string parameter1, string parameter2, string value1Name, long value1, string value2Name, long value2, string value3Name, long value3)
		{
			Record("TrackEvent", category, name, parameter1, parameter2, value1Name, value1, value2Name, value2, value3Name, value3);
		}

		public static void TrackPurchase(string productId, string currencyCode, double productPrice, string campaignId)
		{
			Record("TrackPurchase", productId, currencyCode, productPrice, campaignId);
		}

		public static void TrackPurchaseInAppleAppStore(string productId, string currencyCode, double productPrice, string transactionId, string campaignId)
		{
			Record("TrackPurchaseInAppleAppStore", productId, currencyCode, productPrice, transactionId, campaignId);
		}

		public static void TrackPurchaseInGooglePlayStore(string productId, string purchaseData, string dataSignature, string campaignId)
		{
			Record("TrackPurchaseInGooglePlayStore", productId, purchaseData, dataSignature, campaignId);
		}
	}

	/// <summary>The app's answers to the SDK's questions.</summary>
	public abstract class TapjoyRuntimeCallbacks
	{
		public abstract string GetFyberUserId();
	}
}
