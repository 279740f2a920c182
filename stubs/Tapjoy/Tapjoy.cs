// Stand-in for the Tapjoy Unity SDK (TapjoyUnity.Tapjoy, TapjoyRuntimeCallbacks): the ad, offer-wall and
// analytics service. The SDK counts as connected, as its plugin connects on start. There is no network,
// so user data, events and purchases it is told of go nowhere.
namespace TapjoyUnity
{
	public static class Tapjoy
	{
		public static string Version { get { return "stand-in"; } }

		public static void SetAppDataVersion(string dataVersion) { }

		public static void SetUserCohortVariable(int variableIndex, string value) { }

		public static void SetUserFriendCount(int friendCount) { }

		public static void SetUserID(string userId) { }

		public static void SetUserLevel(int userLevel) { }

		public static void TrackEvent(string name, long value) { }

		public static void TrackEvent(string category, string name, long value) { }

		public static void TrackEvent(string category, string name, string parameter1, string parameter2, long value) { }

		public static void TrackEvent(string category, string name, string parameter1, string parameter2, string value1Name, long value1, string value2Name, long value2, string value3Name, long value3) { }

		public static void TrackPurchase(string productId, string currencyCode, double productPrice, string campaignId) { }

		public static void TrackPurchaseInAppleAppStore(string productId, string currencyCode, double productPrice, string transactionId, string campaignId) { }

		public static void TrackPurchaseInGooglePlayStore(string productId, string purchaseData, string dataSignature, string campaignId) { }
	}

	/// <summary>The app's answers to the SDK's questions.</summary>
	public abstract class TapjoyRuntimeCallbacks
	{
		public abstract string GetFyberUserId();
	}
}
