// Stand-in for the Tapjoy Unity SDK's placement (TapjoyUnity.TJPlacement): ad and offer-wall content by
// placement name. There is no network: a request always finds content, and showing it opens it and the
// user closes it at once with nothing earned, so it must be requested again before the next show.
// No video plays, nothing is bought or rewarded and no request fails, so those events are never raised.
#pragma warning disable 67

namespace TapjoyUnity
{
	public class TJPlacement
	{
		public delegate void OnRequestSuccessHandler(TJPlacement placement);
		public delegate void OnRequestFailureHandler(TJPlacement placement, string error);
		public delegate void OnContentReadyHandler(TJPlacement placement);
		public delegate void OnContentShowHandler(TJPlacement placement);
		public delegate void OnContentDismissHandler(TJPlacement placement);
		public delegate void OnPurchaseRequestHandler(TJPlacement placement, string productId);
		public delegate void OnRewardRequestHandler(TJPlacement placement, string itemId, int quantity);
		public delegate void OnVideoStartHandler(TJPlacement placement);
		public delegate void OnVideoCompleteHandler(TJPlacement placement);
		public delegate void OnVideoErrorHandler(TJPlacement placement, string errorMessage);

		public static event OnRequestSuccessHandler OnRequestSuccess;
		public static event OnRequestFailureHandler OnRequestFailure;
		public static event OnContentReadyHandler OnContentReady;
		public static event OnContentShowHandler OnContentShow;
		public static event OnContentDismissHandler OnContentDismiss;
		public static event OnPurchaseRequestHandler OnPurchaseRequest;
		public static event OnRewardRequestHandler OnRewardRequest;
		public static event OnVideoStartHandler OnVideoStart;
		public static event OnVideoCompleteHandler OnVideoComplete;
		public static event OnVideoErrorHandler OnVideoError;

		bool contentReady;

		TJPlacement() { }

		public static TJPlacement CreatePlacement(string placementName) { return new TJPlacement(); }

		public void RequestContent()
		{
			contentReady = true;
			if (OnRequestSuccess != null) OnRequestSuccess(this);
			if (OnContentReady != null) OnContentReady(this);
		}

		public bool IsContentAvailable() { return contentReady; }

		public bool IsContentReady() { return contentReady; }

		public void ShowContent()
		{
			if (!contentReady) return;
			contentReady = false;
			if (OnContentShow != null) OnContentShow(this);
			if (OnContentDismiss != null) OnContentDismiss(this);
		}
	}
}
