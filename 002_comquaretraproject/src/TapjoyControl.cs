using System.Collections.Generic;
using TapjoyUnity;

/// <summary>
/// Static wrapper over the Tapjoy plugin. It caches one placement per name and pauses BGM while
/// placement videos play.
/// </summary>
public static class TapjoyControl
    {
        private static bool isBgmStop = false;
        private static Dictionary<string, TJPlacement> TJPlacements_ = null;

        #region events

        /// <summary>
        /// Triggered when the content is dismissed.
        /// </summary>
        public static event TJPlacement.OnContentDismissHandler OnContentDismiss
        {
            // These events forward straight to the static TJPlacement events, so a handler added
            // here fires for every placement, including ones not made through this class.
            add { TJPlacement.OnContentDismiss += value; }
            remove { TJPlacement.OnContentDismiss -= value; }
        }
        
        /// <summary>
        /// Triggered when the content is ready to be displayed.
        /// </summary>
        public static event TJPlacement.OnContentReadyHandler OnContentReady
        {
            add { TJPlacement.OnContentReady += value; }
            remove { TJPlacement.OnContentReady -= value; }
        }

        /// <summary>
        /// Triggered when the content is displayed.
        /// </summary>
        public static event TJPlacement.OnContentShowHandler OnContentShow
        {
            add { TJPlacement.OnContentShow += value; }
            remove { TJPlacement.OnContentShow -= value; }
        }
        
        /// <summary>
        /// Triggered when a purchase is requested.
        /// </summary>
        public static event TJPlacement.OnPurchaseRequestHandler OnPurchaseRequest
        {
            add { TJPlacement.OnPurchaseRequest += value; }
            remove { TJPlacement.OnPurchaseRequest -= value; }
        }
        
        /// <summary>
        /// Triggered when content fails to get received.
        /// </summary>
        public static event TJPlacement.OnRequestFailureHandler OnRequestFailure
        {
            add { TJPlacement.OnRequestFailure += value; }
            remove { TJPlacement.OnRequestFailure -= value; }
        }

        /// <summary>
        /// Triggered when the content is successfully received.
        /// </summary>
        public static event TJPlacement.OnRequestSuccessHandler OnRequestSuccess
        {
            add { TJPlacement.OnRequestSuccess += value; }
            remove { TJPlacement.OnRequestSuccess -= value; }
        }
        
        /// <summary>
        /// Triggered when a reward is requested for a certain tap point currency.
        /// </summary>
        public static event TJPlacement.OnRewardRequestHandler OnRewardRequest
        {
            add { TJPlacement.OnRewardRequest += value; }
            remove { TJPlacement.OnRewardRequest -= value; }
        }
        
        /// <summary>
        /// Triggered when the video starts playing.
        /// </summary>
        public static event TJPlacement.OnVideoStartHandler OnVideoStart
        {
            add { TJPlacement.OnVideoStart += value; }
            remove { TJPlacement.OnVideoStart -= value; }
        }
        
        /// <summary>
        /// Triggered when the video is completed.
        /// </summary>
        public static event TJPlacement.OnVideoCompleteHandler OnVideoComplete
        {
            add { TJPlacement.OnVideoComplete += value; }
            remove { TJPlacement.OnVideoComplete -= value; }
        }
        
        /// <summary>
        /// Triggered when the video encounters an error.
        /// </summary>
        public static event TJPlacement.OnVideoErrorHandler OnVideoError
        {
            add { TJPlacement.OnVideoError += value; }
            remove { TJPlacement.OnVideoError -= value; }
        }
        #endregion

        /// <summary>
        /// A string constant for the default event value name.
        /// </summary>
        public static string DEFAULT_EVENT_VALUE_NAME
        {
            get { return "value"; }
        }

        /// <summary>
        /// Gets the Tapjoy Unity Plugin version.
        /// <example>
        /// For example:
        /// <code>
        /// string sdkVersion = TapjoyUnity::Tapjoy.Version;
        /// </code>
        /// </example>
        /// </summary>
        public static string Version
        {
            get { return Tapjoy.Version; }
        }

        /// <summary>
        /// A static dictionary of TJPlacements where the keys are placement names and
        /// the values are references to the corresponding TJPlacement objects. The TJPlacements are
        /// initially empty but has its objects added whenever a new TJPlacement object
        /// gets created.
        /// </summary>
        private static Dictionary<string, TJPlacement> TJPlacements
        {
            get
            {
                // The dictionary is created lazily on first access, so callers never see null.
                if (null == TJPlacements_)
                {
                    TJPlacements_ = new Dictionary<string, TJPlacement>();
                }

                return TJPlacements_;
            }
        }
        
        /// <summary>
        /// Checks whether a placement with the given name has been created.
        /// </summary>
        /// <param name="placement">
        /// The name of the placement to check.
        /// </param>
        public static bool HasPlacementContent(string placement)
        {
            return (TJPlacements.ContainsKey(placement));
        }

        /// <summary>
        /// Sends a request to Tapjoy for placement content.
        /// </summary>
        /// <param name="placement">
        /// The name of the placement to request content for.
        /// </param>
        public static void RequestPlacementContent(string placement)
        {
            // Only the first request for a name creates a placement. Later requests reuse it and
            // ask for content again.
            if (!TJPlacements.ContainsKey(placement))
            {
                // Creating and adding happen in that order, so an exception in CreatePlacement
                // leaves no entry behind.
                TJPlacement newPlacement = TJPlacement.CreatePlacement(placement);
                TJPlacements.Add(placement, newPlacement);
            }

            TJPlacements[placement].RequestContent();
        }
        
        // 게임플로우에서 이 플레이스먼트가 사용되는 상황에서만 리퀘스트된 상태인지 판단한다. 
        public static bool IsPlacementRequestSuccessed (string placement)
        {
        	// True only when the placement exists and Tapjoy reports its content as both available
        	// and ready. Unknown names return false without a lookup.
        	if ( HasPlacementContent( placement ) && 
        		TJPlacements[ placement ].IsContentAvailable () &&
        		TJPlacements[ placement ].IsContentReady () )
        	{
            	return true;
            }            
            return false;
        }

        /// <summary>
        /// Sets the data version or the application version, which can be used to
        /// collect events per version of application data.
        /// <example>
        /// For example:
        /// <code>
        /// TapjoyUnity::Tapjoy.SetAppDataVersion("1.1.0");
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="dataVersion">
        /// The application data version to report with analytics.
        /// </param>
        public static void SetAppDataVersion(string dataVersion)
        {
            Tapjoy.SetAppDataVersion(dataVersion);
        }

        /// <summary>
        /// User cohort variable indexes: 1 is the platform (SystemControl), 2 the membership, set to
        /// "Member" on joining (TutorialAssist) and "Regular" once the account is registered.
        /// </summary>
        public enum CohortVariableName
        {
            RegularMember = 2
        }

        /// <summary>
        /// Sets the value for a user-defined variable assigned to a user for A/B testing.
        /// The <paramref name="variableIndex"/> must be a number between 1 and 10.
        /// <example>
        /// For example:
        /// <code>
        /// TapjoyUnity::Tapjoy.SetUserCohortVariable(1, "Control_A_Test_1");
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="variableIndex">
        /// The index of the custom user cohort variable (1 - 10).
        /// </param>
        /// <param name="value">
        /// The custom user cohort variable value of the variableIndex to be sent.
        /// </param>
        public static void SetUserCohortVariable(int variableIndex, string value)
        {
            Tapjoy.SetUserCohortVariable(variableIndex, value);
        }

        /// <summary>
        /// Sets the user's friend count. This field can be profiled by
        /// publishers and used for targeting segments.
        /// <example>
        /// For example:
        /// <code>
        /// TapjoyUnity::Tapjoy.SetUserFriendCount(20);
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="friendCount">
        /// The user's friend count integer.
        /// </param>
        public static void SetUserFriendCount(int friendCount)
        {
            Tapjoy.SetUserFriendCount(friendCount);
        }

        /// <summary>
        /// Sets the user-defined ID of the user. This field can be profiled by
        /// publishers and used for targeting segments.
        /// <example>
        /// For example:
        /// <code>
        /// TapjoyUnity::Tapjoy.SetUserId("game_user_id_12345");
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="userId">
        /// The user-defined user ID for the user.
        /// </param>
        public static void SetUserId(string userId)
        {
            Tapjoy.SetUserID(userId);
        }

        /// <summary>
        /// Sets the user level of the user. This field can be profiled by
        /// publishers and used for targeting segments.
        /// <example>
        /// For example:
        /// <code>
        /// TapjoyUnity::Tapjoy.SetUserLevel(1);
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="userLevel">
        /// A numeric level for the user.
        /// </param>
        public static void SetUserLevel(int userLevel)
        {
            Tapjoy.SetUserLevel(userLevel);
        }
        
        public static void ShowPlacementContent(string placement)
    	{
    		// Clears the flag before showing content, so a value left over from an earlier video
    		// does not carry into this one.
    		isBgmStop = false;
    		
            // A name never passed to RequestPlacementContent is silently ignored and nothing is
            // shown.
            if (TJPlacements.ContainsKey(placement))
            {
                TJPlacements[placement].ShowContent();
            }
		}

		#region Events
		/// <summary>
        /// Logs an event to Tapjoy analytics.
        /// <example>
        /// For example:
        /// <code>
        /// TapjoyUnity::Tapjoy.TrackEvent("Swimming", 1000);
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="name">
        /// The name of the event. 
        /// </param>
        /// <param name="value">
        /// Optional. The value associated with the event.
        /// The default is 0.
        /// </param>
        public static void TrackEvent(string name, long value = 0)
        {
            Tapjoy.TrackEvent(name, value);
        }

        /// <summary>
        /// Logs an event to Tapjoy analytics using a category string to tag the event.
        /// <example>
        /// For example:
        /// <code>
        /// TapjoyUnity::Tapjoy.TrackEvent("Sports", "Swimming", 1000);
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="category">
        /// The category for the event.
        /// </param>
        /// <param name="name">
        /// The name of the event.
        /// </param>
        /// <param name="value">
        /// The value associated with the event.
        /// </param>
        public static void TrackEvent(string category, string name, long value)
        {
            Tapjoy.TrackEvent(category, name, value);
        }

        /// <summary>
        /// Logs an event to Tapjoy analytics using a category string to tag the event,
        /// along with one or both parameters to describe the event.
        /// <example>
        /// For example:
        /// <code>
        /// TapjoyUnity::Tapjoy.TrackEvent("Sports", "Swimming", "Freestyle", "Record");
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="category">
        /// The category for the event.
        /// </param>
        /// <param name="name">
        /// The name of the event.
        /// </param>
        /// <param name="parameter1">
        /// Optional. The first parameter of the event.
        /// </param>
        /// <param name="parameter2">
        /// Optional. The second parameter of the event.
        /// </param>
        /// <param name="value">
        /// Optional. The value associated with the event.
        /// The default is 0.
        /// </param>
        public static void TrackEvent(string category, string name, string parameter1, string parameter2 = null, long value = 0)
        {
            Tapjoy.TrackEvent(category, name, parameter1, parameter2, value);
        }
        
        /// <summary>
        /// Logs an event for reporting with Tapjoy analytics with up to three values.
        /// </summary>
        /// <param name="category">
        /// The category for the event.
        /// </param>
        /// <param name="name">
        /// The name of the event.
        /// </param>
        /// <param name="parameter1">
        /// The first parameter of the event.
        /// </param>
        /// <param name="parameter2">
        /// The second parameter of the event.
        /// </param>
        /// <param name="value1Name">
        /// The name of the first value associated with the event.
        /// </param>
        /// <param name="value1">
        /// The first value associated with the event.
        /// </param>
        /// <param name="value2Name">
        /// Optional. The name of the second value associated with the event.
        /// </param>
        /// <param name="value2">
        /// Optional. The second value associated with the event.
        /// The default is 0.
        /// </param>
        /// <param name="value3Name">
        /// Optional. The name of the third value associated with the event.
        /// </param>
        /// <param name="value3">
        /// Optional. The third value associated with the event.
        /// The default is 0.
        /// </param>
        public static void TrackEvent(string category, string name, string parameter1, string parameter2, string value1Name, long value1, string value2Name = null, long value2 = 0, string value3Name = null, long value3 = 0)
        {
            Tapjoy.TrackEvent(category, name, parameter1, parameter2, value1Name, value1, value2Name, value2, value3Name, value3);
        }
		#endregion

		#region Tapjoy analytics: 4.2.0
		/// <summary>
		/// Tracks an in-app purchase by its product ID, ISO currency code and price.
		/// </summary>
		/// <param name="productId">
		/// The ID of the purchased product.
		/// </param>
		/// <param name="currencyCode">
		/// The ISO currency code of the product price.
		/// </param>
		/// <param name="productPrice">
		/// The price of the product.
		/// </param>
		/// <param name="campaignId">
		/// Optional. The campaign ID associated with the purchase.
		/// </param>
		public static void TrackPurchase (string productId, string currencyCode, double productPrice, string campaignId = null)
		{
			Tapjoy.TrackPurchase( productId, currencyCode, productPrice, campaignId );
		}
		
		/// <summary>
		/// Tracks an in-app purchase made in the Apple App Store.  This method
		/// requires passing the transaction ID associated with the purchase.
        /// <example>
        /// For example:
        /// <code>
        /// if (e.purchasedProduct.receipt != null) {
        ///     /* Validate receipt. */
        /// 	/* On success, deliver purchase to user, then complete transaction. */
        /// 	TapjoyUnity.Tapjoy.TrackPurchaseInAppleAppStore (e.purchasedProduct.definition.id,
        ///                                                      e.purchasedProduct.metadata.isoCurrencyCode,
        ///                                                      e.purchasedProduct.metadata.localizedPrice,
        ///                                                      e.purchasedProduct.transactionID);
        /// }
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="productId">
        /// The localized product ID in the App Store.
        /// </param>
        /// <param name="currencyCode">
        /// The ISO currency code in which the product price is in App Store.
        /// </param>
        /// <param name="productPrice">
        /// The price of the product in the App Store.
        /// </param>
        /// <param name="transactionId">
        /// The transaction identifier from App Store.
        /// </param>
        public static void TrackPurchaseInAppleAppStore (string productId, string currencyCode, double productPrice, string transactionId, string campaignId=null)
        {
        	Tapjoy.TrackPurchaseInAppleAppStore( productId, currencyCode, productPrice, transactionId, campaignId );
        }

		/// <summary>
		/// Tracks an in-app purchase made in the Google Play Store.  This method
		/// requires passing JSON from the purchase data associated with the
		/// purchase and the data's signature.
        /// <example>
        /// For example:
        /// <code>
        /// if (e.purchasedProduct.receipt != null) {
        ///		var purchaseDataJson = JSON.JsonDecode(e.purchasedProduct.receipt);
        ///		_purchaseData = purchaseDataJson["PayloadData"];
        /// 	_dataSignature = purchaseDataJson["Store"];
        ///		/* Validate receipt. */
        /// 	/* On success, deliver purchase to user. */
        /// 	TapjoyUnity.Tapjoy.TrackPurchaseInGooglePlayStore (e.purchasedProduct.definition.id,
        ///													   _purchaseData,
        ///														   _dataSignature);
        /// }
        /// </code>
        /// </example>
		/// </summary>
		/// <param name="productId">
		/// The localized product ID in the Google Play Store.
		/// </param>
		/// <param name="purchaseData">
		/// The purchase data from Google Play Store.
		/// For more information,
		/// see "Purchase-Related Security Considerations" under
		/// <a href="http://developer.android.com/google/play/billing/billing_integrate.html#billing-classes">Google Play Developer Guide</a>.
		/// </param>
		/// <param name="dataSignature">
		/// The data signature from Google Play Store.  For more information,
		/// see "Purchase-Related Security Considerations" under
		/// <a href="http://developer.android.com/google/play/billing/billing_integrate.html#billing-classes">Google Play Developer Guide</a>.
		/// </param>
		public static void TrackPurchaseInGooglePlayStore (string productId, string purchaseData, string dataSignature, string campaignId=null)
		{
			Tapjoy.TrackPurchaseInGooglePlayStore( productId, purchaseData, dataSignature, campaignId );
		}
		#endregion
		
		/// <summary>
		/// Handlers are added each time this runs, so calling it twice pauses and resumes BGM twice
		/// per video.
		/// </summary>
		public static void setBgmControl() {
			OnVideoStart += onVideoStart;
			OnVideoComplete += onVideoComplete;
			OnVideoError += onVideoError;
		}

		public static bool IsBgmStop () {
			return isBgmStop;
		}
		
		public static void onVideoStart (TJPlacement placement) {
			// Pauses BGM during ad video playback. IsBgmStop reports that state until the video
			// completes or fails.
			BgmPlayer.PauseAll( );
			isBgmStop = true;
		}					
		
		public static void onVideoComplete (TJPlacement placement) {
			BgmPlayer.ResumeAll( );
			isBgmStop = false;
		}	
		
		public static void onVideoError (TJPlacement placement, string errorMessage) {
			// An error resumes BGM just as completion does, so music does not stay paused after a
			// failed video.
			BgmPlayer.ResumeAll( );
			isBgmStop = false;
		}				
    }
