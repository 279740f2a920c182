/*
 * Platform-neutral contract for the Adjust attribution SDK, covering enabled state, identifiers,
 * pause and resume, offline mode, starting from a config, event tracking and referrer.
 */
using System;
using UnityEngine;

namespace com.adjust.sdk
{
    public interface IAdjust
    {
        bool isEnabled();

        string getAdid();

        AdjustAttribution getAttribution();

        // SDK lifecycle methods
        void onPause();
        void onResume();

        // Activities handlers
        void sendFirstPackages();

        // Changes enabled state
        void setEnabled(bool enabled);

        // Offline mode
        void setOfflineMode(bool enabled);

        void setDeviceToken(string deviceToken);

        // Tracking methods
        void start(AdjustConfig adjustConfig);
        void trackEvent(AdjustEvent adjustEvent);



        string getIdfa();

        void setReferrer(string referrer);

        /// <summary>
        /// Delivers the ad ID through the callback instead of returning it.
        /// </summary>
        void getGoogleAdId(Action<string> onDeviceIdsRead);
    }
}
