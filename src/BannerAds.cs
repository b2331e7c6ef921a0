/*
 * Shows a bottom banner ad and hides it while the game is paused. Start sets up the ads SDK and,
 * when loadOnStart is set, creates and loads the first banner. OnEnable and OnDisable register and
 * remove the pause observers, and they rebuild or destroy the banner to match. The ad event
 * handlers only log.
 */
using GoogleMobileAds.Api;
using System;
using UnityEngine;

public class BannerAds : MonoBehaviour
{
	/// <summary>
	/// Null until RequestBanner first runs; OnEnable and both pause handlers treat null as no
	/// banner to act on.
	/// </summary>
	private BannerView bannerView;

	/// <summary>
	/// When false, bannerView stays null, so the rebuild check in OnEnable never creates a banner
	/// either.
	/// </summary>
	public bool loadOnStart = true;

	public void Start()
	{
		string appId = "ca-app-pub-XXXXXXXXXXXXXXXX~APP_ID";
		// The SDK is initialized before the first load request that RequestBanner makes.
		MobileAds.Initialize(appId);
		if (this.loadOnStart)
		{
			this.RequestBanner();
		}
	}

	private void OnEnable()
	{
		EventCenterExtension.AddObserver(this, EventNames.GamePaused, new Action<object, object>(this.onGamePaused), null);
		EventCenterExtension.AddObserver(this, EventNames.GameUnpaused, new Action<object, object>(this.onGameUnpaused), null);
		// A banner here was destroyed in OnDisable; a new one replaces it.
		if (this.bannerView != null)
		{
			this.RequestBanner();
		}
	}

	private void OnDisable()
	{
		// These new delegates still remove the ones added in OnEnable, because delegates to the
		// same method on the same target compare equal.
		EventCenterExtension.RemoveObserver(this, EventNames.GamePaused, new Action<object, object>(this.onGamePaused), null);
		EventCenterExtension.RemoveObserver(this, EventNames.GameUnpaused, new Action<object, object>(this.onGameUnpaused), null);
		if (this.bannerView != null)
		{
			// Destroy releases the native banner but leaves the field set, which is how OnEnable
			// knows to build a replacement.
			this.bannerView.Destroy();
		}
	}

	private void onGameUnpaused(object arg1, object arg2)
	{
		if (this.bannerView != null)
		{
			this.bannerView.Show();
		}
	}

	private void onGamePaused(object arg1, object arg2)
	{
		if (this.bannerView != null)
		{
			this.bannerView.Hide();
		}
	}

	private void RequestBanner()
	{
		string adUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/BANNER_AD_UNIT_ID";
		// Each call makes a fresh view and overwrites the field; only OnDisable destroys a banner.
		this.bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Bottom);
		this.bannerView.OnAdLoaded += this.HandleOnAdLoaded;
		this.bannerView.OnAdFailedToLoad += this.HandleOnAdFailedToLoad;
		this.bannerView.OnAdOpening += this.HandleOnAdOpened;
		this.bannerView.OnAdClosed += this.HandleOnAdClosed;
		this.bannerView.OnAdLeavingApplication += this.HandleOnAdLeavingApplication;
		AdRequest request = new AdRequest.Builder().Build();
		this.bannerView.LoadAd(request);
	}

	public void HandleOnAdLoaded(object sender, EventArgs args)
	{
		MonoBehaviour.print("HandleAdLoaded event received");
	}

	public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
	{
		MonoBehaviour.print("HandleFailedToReceiveAd event received with message: " + args.Message);
	}

	public void HandleOnAdOpened(object sender, EventArgs args)
	{
		MonoBehaviour.print("HandleAdOpened event received");
	}

	public void HandleOnAdClosed(object sender, EventArgs args)
	{
		MonoBehaviour.print("HandleAdClosed event received");
	}

	public void HandleOnAdLeavingApplication(object sender, EventArgs args)
	{
		MonoBehaviour.print("HandleAdLeavingApplication event received");
	}
}
