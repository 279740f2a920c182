using com.adjust.sdk;

namespace com.quaretra.project.app.control
{
	/// <summary>
	/// Adjust SDK 로 이벤트를 보낸다.
	/// </summary>
	public static class AdjustControl
	{
		public static void TrackEvent( string eventToken )
		{
			Adjust.trackEvent( new AdjustEvent( eventToken ) );
		}
	}
}
