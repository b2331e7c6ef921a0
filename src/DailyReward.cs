/*
 * A persistent singleton that tracks whether a daily reward video can be watched and plays it.
 * Each frame it mirrors GameData's remaining reward count into RewardObtainable. While that count
 * is below the configured maximum, it counts the seconds to the configured refresh time and
 * refills the count when they run out. GetDailyReward shows the video and, on "done", requests the
 * DailyRewardDialog popup.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using Firebase.Analytics;

public class DailyReward : MonoBehaviour
{
    private FacebookRewardVideo facebookRewardVideo;

    [SerializeField]
    private bool rewardObtainable;

    public static DailyReward Instance;
    /// <summary>
    /// 9999999 seconds serves as the value meaning no refresh is pending.
    /// </summary>
    [SerializeField]
    private int countdown = 9999999;

    private void Awake()
    {
        // The first instance survives scene loads; a later copy removes its own DailyReward
        // component.
        if (Instance == null)
        {
            //If I am the first instance, make me the Singleton
            DontDestroyOnLoad(this);
            Instance = this;
        }
        else
        {
            //If a Singleton already exists and you find another reference in scene, destroy it
            Destroy(this);
        }
    }

    public bool RewardObtainable
    {
        get { return rewardObtainable; }
        private set { rewardObtainable = value; }
    }

    public int Countdown { get => countdown; private set => countdown = value; }

    void OnEnable()
    {
        if (facebookRewardVideo == null)
        {
            facebookRewardVideo = FacebookRewardVideo.instance;
        }

        // A video is preloaded only when rewards remain.
        if (GameData.accountData.daily_reward_times > 0)
        {
            facebookRewardVideo.LoadRewardedVideo();
            RewardObtainable = true;
        }
        else
        {
            RewardObtainable = false;
        }
    }
    private void Update()
    {
        // Does nothing until account data has loaded.
        if (GameData.accountData == null) return;
        if (GameData.accountData.daily_reward_times <= 0)
        {
            RewardObtainable = false;
        }
        else { RewardObtainable = true; }

        if (GameData.accountData.daily_reward_times < GameData.gameConfig.daily_reward_hearts_max_count)
        {
            // Example: with the refresh time 30 seconds ahead, Countdown is 30. Once it passes,
            // Countdown is 0 or less, so the count is refilled to the maximum and Countdown
            // returns to 9999999.
            TimeSpan ts_timeLeft = DateTime.Parse(GameData.gameConfig.daily_refresh_time) - System.DateTime.UtcNow;
            Countdown = (int)ts_timeLeft.TotalSeconds;
            if (Countdown <= 0)
            {
                Countdown = 9999999;
                GameData.accountData.daily_reward_times = GameData.gameConfig.daily_reward_hearts_max_count;
            }
        }
    }

    public void GetDailyReward()
    {
        if (!rewardObtainable) return;
        FirebaseAnalytics.LogEvent("get_daily_reward_pressed");
        if (facebookRewardVideo == null)
        {
            facebookRewardVideo = FacebookRewardVideo.instance;
        }

        FacebookRewardVideo.getInstance().ShowRewardedVideo(Utils.VIDEO_REWARD_TYPE.daily_reward, (_result) =>
        {
            // "done" grants the reward, "closed" counts as a cancel, and any other result is taken
            // as no ad and shows the warning dialog at DialogCanvas/WarningDialog.
            if (_result.CompareTo("done") == 0)
            {
                // Show a dialog with the reward
                ShowHeartRewardPopup();
            }
            else if (_result.CompareTo("closed") == 0)
            {
                Debug.Log("User Canceled.");
            }
            else
            {
                Debug.Log("No Ads at the moment");
                //warning dialog
                GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(
                    "No Ads", "There are no ads available now, Please try again later!"
                    );
            }
        });
    }

    public void ShowHeartRewardPopup()
    {
        this.RaiseEvent(EventNames.RequestPopup, typeof(DailyRewardDialog));
    }
}
