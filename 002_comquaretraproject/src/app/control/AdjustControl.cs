using com.adjust.sdk;

namespace com.quaretra.project.app.control
{
	/// <summary>
	/// Adjust SDK 로 이벤트를 보낸다. 다이아 구매는 가격을 그 통화의 매출로 붙인다.
	/// </summary>
	public static class AdjustControl
	{
		// 다이아 구매 이벤트의 토큰 (호출하는 쪽의 ADJUST_EVENT_TOKEN_* 과 같은 자리 표시).
		private const string EVENT_TOKEN_DIAMOND = "ADJUST_EVENT_TOKEN_DIAMOND";

		public static void TrackEvent( string eventToken )
		{
			Adjust.trackEvent( new AdjustEvent( eventToken ) );
		}

		public static void TrackDiamondEvent( string currencyCode, double price )
		{
			AdjustEvent adjustEvent = new AdjustEvent( EVENT_TOKEN_DIAMOND );
			adjustEvent.setRevenue( price, currencyCode );
			Adjust.trackEvent( adjustEvent );
		}
	}
}
