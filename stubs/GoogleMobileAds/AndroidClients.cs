// Stand-in for the mobile ads SDK's Android clients: no ad network here; a banner is shown or
// hidden and a load answers at once, loaded or with a failure message queued by the host or a test.
using System.Collections.Generic;
using GoogleMobileAds.Api;
using GoogleMobileAds.Common;
using UnityEngine;

namespace GoogleMobileAds.Android {
	internal class AndroidBannerClient : IGoogleMobileAdsBannerClient {
		// Failure messages for the next loads (of any banner), oldest first.
		internal static readonly Queue<string> failures = new Queue<string>();
		// The last banner client created, for the host's report.
		internal static AndroidBannerClient current;

		readonly IAdListener listener;
		internal bool shown;

		public AndroidBannerClient(IAdListener listener) {
			this.listener = listener;
			current = this;
		}

		// A new banner view is visible, as on the device, until it is hidden.
		public void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position) { shown = true; }

		public void LoadAd(AdRequest request) {
			if (failures.Count > 0) {
				string message = failures.Dequeue();
				Debug.Log("Ad: banner failed to load: " + message);
				listener.FireAdFailedToLoad(message);
			} else {
				Debug.Log("Ad: banner loaded");
				listener.FireAdLoaded();
			}
		}

		public void ShowBannerView() { shown = true; }
		public void HideBannerView() { shown = false; }
		public void DestroyBannerView() { shown = false; }
	}

	internal class AndroidInterstitialClient : IGoogleMobileAdsInterstitialClient {
		readonly IAdListener listener;
		bool loaded;

		public AndroidInterstitialClient(IAdListener listener) { this.listener = listener; }

		public void CreateInterstitialAd(string adUnitId) { }

		public void LoadAd(AdRequest request) {
			loaded = true;
			listener.FireAdLoaded();
		}

		public bool IsLoaded() { return loaded; }

		public void ShowInterstitial() {
			Debug.Log("Ad: interstitial shown");
			loaded = false;
		}

		public void DestroyInterstitial() { loaded = false; }
	}
}
