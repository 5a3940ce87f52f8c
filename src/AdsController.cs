/*
 * Wraps Google Mobile Ads banners and interstitials behind a single instance reachable through
 * ins. initBanner and initInterstitial create and load each ad once, using the Android unit IDs.
 * The show methods then gate display: banners by a shown flag plus an optional duration and
 * cooldown, interstitials by a flag and a counter persisted in PlayerPrefs. Update hides a timed
 * banner once its time passes, and OnDestroy releases both ads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using GoogleMobileAds.Api;

public class AdsController : MonoBehaviour
{
	public static AdsController ins;

	/// <summary>
	/// Static, and cleared when this component destroys the ad; initInterstitial creates no second
	/// ad while it is set.
	/// </summary>
	public static InterstitialAd interstitial = null;

	BannerView bannerView;

	string androidBannerID;
	string androidInterstitialID;
	string iosBannerID;
	string iosInterstitialID;

	/// <summary>
	/// Once set, no further interstitial is shown for this component's lifetime.
	/// </summary>
	bool fullScreenAdsShown;
	bool bannerShown;
	bool bannerInitialized;
	bool interstitialInitialized;

	/// <summary>
	/// Absolute hide time for a timed banner; 0 means the banner stays until hidden.
	/// </summary>
	float bannerDuration;
	float nextBannerTime;

	void Awake(){
		ins = this;

		androidBannerID = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";		
		androidInterstitialID = "ca-app-pub-XXXXXXXXXXXXXXXX/YYYYYYYYYY";
		iosBannerID = "";
		iosInterstitialID = "";
	}

	void Start ()
	{
		fullScreenAdsShown = false;
		bannerShown = false;
		bannerInitialized = false;
		interstitialInitialized = false;
		bannerDuration = 0;
		nextBannerTime = 0;
	}

	void Update(){
		if (bannerDuration > 0f && bannerDuration < Time.time) {
			hideBanner ();
		}
	}

	void OnDestroy ()
	{
		if (interstitial != null) {
			interstitial.Destroy ();
			interstitial = null;
		}

		if (bannerView != null) {
			bannerView.Destroy ();
		}
	}

	public void initBanner(){
		if (bannerInitialized)
			return;

		bannerView = new BannerView (androidBannerID, AdSize.Banner, AdPosition.Bottom);

		if (bannerView == null)
			return;
		
		AdRequest ad = new AdRequest.Builder ().Build ();
		bannerView.LoadAd (ad);

		// The banner is loaded but kept hidden until a show call.
		hideBanner ();
		bannerInitialized = true;
	}


	/// <summary>
	/// Needs bannerView, which initBanner creates.
	/// </summary>
	public void hideBanner(){
		bannerView.Hide ();
		bannerShown = false;
	}

	public void showBanner(){
		if (bannerShown)
			return;
		
		bannerView.Show ();
		bannerShown = true;
		bannerDuration = 0;
	}

	/// <summary>
	/// Example: dur 5 and nextTime 60 hide the banner after 5 s and block timed banners for 60 s.
	/// </summary>
	public void showBanner(float dur, float nextTime){
		if (bannerShown)
			return;

		if (nextBannerTime > Time.time)
			return;

		bannerView.Show ();
		bannerShown = true;
		bannerDuration = Time.time + dur;
		nextBannerTime = Time.time + nextTime;
	}

	public void initInterstitial(){
		if (interstitialInitialized)
			return;

		if (interstitial != null)
			return;
		
		interstitial = new InterstitialAd (androidInterstitialID);

		if (interstitial == null)
			return;
		
		createRequestAndLoad ();
		interstitialInitialized = true;
	}

	void createRequestAndLoad ()
	{
		if (interstitial == null)
			return;
		
		AdRequest request = new AdRequest.Builder ().Build ();
		interstitial.LoadAd (request);
	}

	public void showInterstitial ()
	{
		if (fullScreenAdsShown)
			return;

		if (interstitial == null)
			return;
		
		int fullScreenAds = PlayerPrefs.GetInt ("fullScreenAds", 0); 
		fullScreenAds += 1;

		// Every third call shows the ad. Example: a stored 0 becomes 1, then 2, then 3, which
		// shows it and resets the counter to 0. If the ad is not loaded at 3, the counter keeps
		// climbing, so the next call tries again.
		if (fullScreenAds >= 3) {
			if (interstitial.IsLoaded ()) {
				interstitial.Show ();
				fullScreenAds = 0;
				fullScreenAdsShown = true;
			}
			// Requests a fresh ad after each attempt.
			createRequestAndLoad ();
		} 
		
		PlayerPrefs.SetInt ("fullScreenAds", fullScreenAds);
		PlayerPrefs.Save ();
	}

	public void showInterstitialImmediate ()
	{
		if (interstitial == null)
			return;
		
		if (fullScreenAdsShown)
			return;

		if (interstitial.IsLoaded ()) {
			interstitial.Show ();
			fullScreenAdsShown = true;
		}
		createRequestAndLoad ();
	}
}
