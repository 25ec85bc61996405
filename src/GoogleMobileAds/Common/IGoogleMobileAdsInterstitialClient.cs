using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    // This interface provides methods for performing basic operations on
    // Interstitial ads.
    internal interface IGoogleMobileAdsInterstitialClient
    {
        void CreateInterstitialAd(string adUnitId);

        void LoadAd(AdRequest request);

        /// <summary>
        /// Lets callers check that the ad is ready before calling ShowInterstitial.
        /// </summary>
        bool IsLoaded();

        void ShowInterstitial();

        // This method removes this interstitial from the view and destroys it.
        void DestroyInterstitial();
    }
}
