/*
 * Builds the banner and interstitial ad clients, passing the listener through to each one.
 */
using GoogleMobileAds.Android;
using GoogleMobileAds.iOS;
using GoogleMobileAds.Common;
using UnityEngine;

namespace GoogleMobileAds
{
    internal class GoogleMobileAdsClientFactory
    {
        internal static IGoogleMobileAdsBannerClient GetGoogleMobileAdsBannerClient(IAdListener listener)
        {
            // Both methods return Android clients whatever the platform.
            return new AndroidBannerClient(listener);
        }

        internal static IGoogleMobileAdsInterstitialClient GetGoogleMobileAdsInterstitialClient(IAdListener listener)
        {
            return new AndroidInterstitialClient(listener);
        }
    }
}
