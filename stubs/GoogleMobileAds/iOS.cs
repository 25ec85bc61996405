// Stand-in for the mobile ads SDK's iOS clients: src's client factory has `using GoogleMobileAds.iOS;`
// but always makes the Android clients, so this namespace only has to exist.
namespace GoogleMobileAds.iOS {
	static class NoIOSClient {
	}
}
