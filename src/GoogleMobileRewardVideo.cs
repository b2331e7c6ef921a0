/*
 * Keeps one persistent object that loads and shows a rewarded video and an interstitial, and
 * reports each outcome to a caller callback as "done", "closed" or "fail". getInstance creates the
 * object on demand, and Awake makes it the shared instance. Start wires the rewarded video's
 * events and begins loading both ads. A show method stores the callback and reward type in shared
 * fields, which the ad handlers later read, invoke, clear and follow with a reload. Because both
 * ad kinds share these fields, a later show call replaces any callback still pending.
 */
using System;
using Firebase.Analytics;
using GoogleMobileAds.Api;
using UnityEngine;

public class GoogleMobileRewardVideo : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, which AddComponent in getInstance runs at once on the new active object,
	/// so getInstance returns it set.
	/// </summary>
	public static GoogleMobileRewardVideo instance;

	public RewardBasedVideoAd rewardChapterStartVideo;

	public InterstitialAd rewardInterstitial;
	/// <summary>
	/// One pending callback shared by both ad kinds; each handler that calls it nulls it right
	/// after.
	/// </summary>
	private Action<string> sendCallBack;

	/// <summary>
	/// Used only for analytics, which log it plus 100: a type whose enum value is 3 is logged as
	/// 103.
	/// </summary>
	private Utils.VIDEO_REWARD_TYPE rewardType;

	public static GoogleMobileRewardVideo getInstance()
	{
		if (GoogleMobileRewardVideo.instance == null)
		{
			new GameObject("GoogleMobileRewardVideo").AddComponent<GoogleMobileRewardVideo>();
		}
		return GoogleMobileRewardVideo.instance;
	}

	private void Awake()
	{
		if (GoogleMobileRewardVideo.instance == null)
		{
			GoogleMobileRewardVideo.instance = this;
			UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		}
		else if (GoogleMobileRewardVideo.instance != null)
		{
			// A later copy destroys itself, so the first instance, kept across scene loads, stays
			// the shared one.
			UnityEngine.Object.Destroy(base.gameObject);
		}
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
	}

	public void Start()
	{
		// RewardBasedVideoAd.Instance is one shared SDK object, so handlers are attached once here
		// rather than on each request.
		this.rewardChapterStartVideo = RewardBasedVideoAd.Instance;
		this.rewardChapterStartVideo.OnAdLoaded += this.HandleRewardBasedVideoLoaded;
		this.rewardChapterStartVideo.OnAdFailedToLoad += this.HandleRewardBasedVideoFailedToLoad;
		this.rewardChapterStartVideo.OnAdOpening += this.HandleRewardBasedVideoOpened;
		this.rewardChapterStartVideo.OnAdStarted += this.HandleRewardBasedVideoStarted;
		this.rewardChapterStartVideo.OnAdRewarded += this.HandleRewardBasedVideoRewarded;
		this.rewardChapterStartVideo.OnAdClosed += this.HandleRewardBasedVideoClosed;
		this.rewardChapterStartVideo.OnAdLeavingApplication += this.HandleRewardBasedVideoLeftApplication;
		this.RequestRewardChapterStartVideo();
		this.RequestInterstitial();
	}

	public void RequestRewardChapterStartVideo()
	{
		// Skips the request while a video is already loaded, so the close handler and failed shows
		// can call this freely.
		if (this.rewardChapterStartVideo.IsLoaded())
		{
			return;
		}
		string adUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/REWARDED_VIDEO_AD_UNIT_ID";
		AdRequest request = new AdRequest.Builder().Build();
		this.rewardChapterStartVideo.LoadAd(request, adUnitId);
	}

	public void showAdmobVideoByType(Utils.VIDEO_REWARD_TYPE rewardType, Action<string> callBack)
	{
		this.sendCallBack = callBack;
		this.rewardType = rewardType;
		if (this.rewardChapterStartVideo.IsLoaded())
		{
			this.rewardChapterStartVideo.Show();
		}
		else
		{
			this.RequestRewardChapterStartVideo();
			// With no video ready, the same callback goes to the other ad placement; the load
			// started above serves a later call.
			UnityAdsPlacement.Instance.ShowAd(this.sendCallBack);
		}
	}

	public void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
	{
		MonoBehaviour.print("HandleRewardBasedVideoLoaded event received");
	}

	public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
	{
		MonoBehaviour.print("HandleRewardBasedVideoFailedToLoad event received with message: " + args.Message);
	}

	public void HandleRewardBasedVideoOpened(object sender, EventArgs args)
	{
		MonoBehaviour.print("HandleRewardBasedVideoOpened event received");
	}

	public void HandleRewardBasedVideoStarted(object sender, EventArgs args)
	{
		MonoBehaviour.print("HandleRewardBasedVideoStarted event received");
	}

	public void HandleRewardBasedVideoClosed(object sender, EventArgs args)
	{
		MonoBehaviour.print("HandleRewardBasedVideoClosed event received");
		// If the rewarded handler has already run, the callback is null here; otherwise the caller
		// gets "closed" with no reward reported.
		if (this.sendCallBack != null)
		{
			this.sendCallBack("closed");
			this.sendCallBack = null;
		}
		this.RequestRewardChapterStartVideo();
	}

	public void HandleRewardBasedVideoRewarded(object sender, Reward args)
	{
		string type = args.Type;
		double amount = args.Amount;
		MonoBehaviour.print("HandleRewardBasedVideoRewarded event received for " + amount.ToString() + " " + type);
		// For videos the analytics event is logged only when a reward is granted.
		FirebaseAnalytics.LogEvent("show_ads", "ads_type", (int)(this.rewardType + 100));
		if (this.sendCallBack != null)
		{
			this.sendCallBack("done");
			this.sendCallBack = null;
		}
	}

	/// <summary>
	/// Leaving the app through the ad does not end the video; its rewarded and closed events
	/// still report to the caller.
	/// </summary>
	public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
	{
		MonoBehaviour.print("HandleRewardBasedVideoLeftApplication event received");
	}

	public void RequestInterstitial()
	{
		string adUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/INTERSTITIAL_AD_UNIT_ID";
		// The previous ad object is released before the field is overwritten.
		if (this.rewardInterstitial != null)
		{
			this.rewardInterstitial.Destroy();
		}
		this.rewardInterstitial = new InterstitialAd(adUnitId);
		this.rewardInterstitial.OnAdLoaded += this.HandleOnAdLoaded;
		this.rewardInterstitial.OnAdFailedToLoad += this.HandleOnAdFailedToLoad;
		this.rewardInterstitial.OnAdOpening += this.HandleOnAdOpened;
		this.rewardInterstitial.OnAdClosed += this.HandleOnAdClosed;
		this.rewardInterstitial.OnAdLeavingApplication += this.HandleOnAdLeavingApplication;
		AdRequest request = new AdRequest.Builder().Build();
		this.rewardInterstitial.LoadAd(request);
	}

	public void showInterstitialByType(Utils.VIDEO_REWARD_TYPE rewardType, Action<string> callBack)
	{
		this.sendCallBack = callBack;
		this.rewardType = rewardType;
		// The field is set by RequestInterstitial, which Start calls before any show can find an
		// ad loaded.
		if (this.rewardInterstitial.IsLoaded())
		{
			this.rewardInterstitial.Show();
		}
		else
		{
			// Reloads for a later call while the caller hears "fail" right away instead of
			// waiting.
			this.RequestInterstitial();
			if (this.sendCallBack != null)
			{
				this.sendCallBack("fail");
				this.sendCallBack = null;
			}
		}
	}

	public void HandleOnAdLoaded(object sender, EventArgs args)
	{
		MonoBehaviour.print("HandleAdLoaded event received");
	}

	/// <summary>
	/// An interstitial is only shown once loaded, and a show without one reports "fail" at once,
	/// so a failed load has no caller of its own to tell.
	/// </summary>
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
		// Interstitials log on close, so every shown one is counted, unlike videos, which log only
		// on reward.
		FirebaseAnalytics.LogEvent("show_ads", "ads_type", (int)(this.rewardType + 100));
		if (this.sendCallBack != null)
		{
			this.sendCallBack("done");
			this.sendCallBack = null;
		}
		// Requests the next interstitial now so that a later show may find it loaded.
		this.RequestInterstitial();
	}

	public void HandleOnAdLeavingApplication(object sender, EventArgs args)
	{
		MonoBehaviour.print("HandleAdLeavingApplication event received");
	}
}
