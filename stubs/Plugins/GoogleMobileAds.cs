// Stand-in for the Google mobile ads plug-in: serves no real ads; it keeps whether a banner is
// shown and whether an interstitial is loaded (a frame after it is asked for), and logs each show
// so a run shows when ads are asked.
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public enum AdPosition { Bottom }

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize ();
	}

	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build () { return new AdRequest (); }
		}
	}

	public class BannerView
	{
		readonly string adUnitId;

		/// <summary>Whether the banner is on screen (Show, until Hide or Destroy).</summary>
		public bool isShown { get; private set; }

		public BannerView (string adUnitId, AdSize size, AdPosition position)
		{
			this.adUnitId = adUnitId;
		}

		public void LoadAd (AdRequest request) { }

		public void Show ()
		{
			isShown = true;
			Debug.Log ("[Ad] banner shown (" + adUnitId + ")");
		}

		public void Hide () { isShown = false; }

		public void Destroy () { isShown = false; }
	}

	public class InterstitialAd
	{
		readonly string adUnitId;
		bool loaded, destroyed;
		float requestedAt;

		/// <summary>How many times this ad was shown.</summary>
		public int shows { get; private set; }

		public InterstitialAd (string adUnitId)
		{
			this.adUnitId = adUnitId;
		}

		/// <summary>The ad is loaded on a later frame, as a load goes over the network; a destroyed ad loads no more.</summary>
		public void LoadAd (AdRequest request)
		{
			loaded = !destroyed;
			requestedAt = Time.time;
		}

		public bool IsLoaded () { return loaded && Time.time > requestedAt; }

		/// <summary>Shows the loaded ad once; it must be loaded again before the next show.</summary>
		public void Show ()
		{
			if (!IsLoaded ())
				return;
			loaded = false;
			shows++;
			Debug.Log ("[Ad] interstitial shown (" + adUnitId + ")");
		}

		public void Destroy () { loaded = false; destroyed = true; }
	}
}
