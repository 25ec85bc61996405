using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    // This interface provides methods for performing basic operations on
    // BannerAds.
    internal interface IGoogleMobileAdsBannerClient
    {
        /// <summary>
        /// Creation fixes the ad unit, size and placement. The other calls act on that view.
        /// </summary>
        void CreateBannerView(string adUnitId, AdSize adSize,
                              AdPosition position);
        void LoadAd(AdRequest request);
        void ShowBannerView();
        void HideBannerView();
        void DestroyBannerView();
    }
}
