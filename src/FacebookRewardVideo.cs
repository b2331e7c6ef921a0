using System;
using UnityEngine;

/// <summary>
/// The ad facade the game calls: rewarded videos and interstitials, shown through the ad client
/// on the same object. Callbacks get "done" (watched), "closed" (closed without reward) or any
/// other text when no ad could be shown.
/// </summary>
[RequireComponent(typeof(GoogleMobileRewardVideo), typeof(UnityAdsPlacement))]
public class FacebookRewardVideo : MonoBehaviour
{
    public static FacebookRewardVideo instance;
    public bool isLoaded = false;
    private GoogleMobileRewardVideo adClient;

    public static FacebookRewardVideo getInstance()
    {
        if (instance == null)
        {
            GameObject go = new GameObject();
            go.name = "FacebookRewardVideo";
            go.AddComponent<FacebookRewardVideo>();
        }
        return instance;
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        adClient = GetComponent<GoogleMobileRewardVideo>();
    }

    public bool isLoadedInterstitial
    {
        get { return adClient.rewardInterstitial != null && adClient.rewardInterstitial.IsLoaded(); }
    }

    public void LoadRewardedVideo()
    {
        adClient.RequestRewardChapterStartVideo();
    }

    public void loadFacebookInterstitialAds()
    {
        if (!isLoadedInterstitial)
        {
            adClient.RequestInterstitial();
        }
    }

    public void ShowRewardedVideo(Utils.VIDEO_REWARD_TYPE rewardType, Action<string> callBack)
    {
        adClient.showAdmobVideoByType(rewardType, callBack);
    }

    public void ShowInterstitial(Utils.VIDEO_REWARD_TYPE rewardType, Action<string> callBack = null)
    {
        adClient.showInterstitialByType(rewardType, callBack);
    }
}
