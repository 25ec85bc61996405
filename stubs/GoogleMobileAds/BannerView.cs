// Stand-in for the mobile ads SDK's API side: the banner view, ad request and size, and the
// listener through which a client reports load results.
using System;
using GoogleMobileAds.Common;

namespace GoogleMobileAds.Common {
	internal interface IAdListener {
		void FireAdLoaded();
		void FireAdFailedToLoad(string message);
	}
}

namespace GoogleMobileAds.Api {
	public class AdSize {
		public static readonly AdSize Banner = new AdSize(320, 50);

		public AdSize(int width, int height) {
			Width = width;
			Height = height;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
	}

	public class AdRequest {
		public class Builder {
			/// <summary>
			/// Returns an empty request. The real builder also collects keywords, test devices and
			/// other targeting.
			/// </summary>
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class BannerView : IAdListener {
		readonly IGoogleMobileAdsBannerClient client;

		public event EventHandler<EventArgs> AdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position) {
			client = GoogleMobileAdsClientFactory.GetGoogleMobileAdsBannerClient(this);
			client.CreateBannerView(adUnitId, adSize, position);
		}

		public void LoadAd(AdRequest request) { client.LoadAd(request); }
		public void Show() { client.ShowBannerView(); }
		public void Hide() { client.HideBannerView(); }
		public void Destroy() { client.DestroyBannerView(); }

		void IAdListener.FireAdLoaded() {
			if (AdLoaded != null) AdLoaded(this, EventArgs.Empty);
		}

		void IAdListener.FireAdFailedToLoad(string message) {
			if (AdFailedToLoad != null) AdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = message });
		}
	}
}
