/*
 * Drives the daily reward gift button from DailyReward.Instance. Start sets the first look, and
 * Update each frame either hides the button once the user's keys reach HeartCheck or switches
 * between an available state and a greyed countdown. buttonStatus keeps the previous frame's
 * obtainable flag, so the available animation plays only on a change. Clicks go to one of two
 * UnityEvents, and the ad path either opens a confirmation popup or claims the reward directly.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardButton : MonoBehaviour
{
    [SerializeField]
    private Button getRewardButton;

    [SerializeField]
    private TMP_Text timerText;

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private Material buttonMaterial;

    public UnityEngine.Events.UnityEvent ObtainableClick;
    public UnityEngine.Events.UnityEvent UnobtainableClick;

    private DailyReward dailyReward;
    /// <summary>
    /// Holds the previous frame's RewardObtainable value, which Update compares against to detect
    /// the switch to obtainable.
    /// </summary>
    private bool buttonStatus; // 0 for unobtainable, 1 for ontainable

    /// <summary>
    /// Key count at which Update hides the reward button; 0 or less turns the check off.
    /// </summary>
    public int HeartCheck = 0;

    private void Start()
    {
        //Locate gift box script
        if (dailyReward == null)
        {
            dailyReward = DailyReward.Instance;
        }
        // Display current situation
        if (dailyReward.RewardObtainable)
        {
            timerText.text = string.Empty;
            if (buttonMaterial != null)
            {
                // The material's _EffectAmount is 0 while the reward is obtainable and 1 while it
                // is not.
                buttonMaterial.SetFloat("_EffectAmount", 0f);
            }
            if (animator != null)
            {
                animator.Play("present_intro");
            }
        }
        else
        {
            if (buttonMaterial != null)
            {
                buttonMaterial.SetFloat("_EffectAmount", 1f);
            }
            if (animator != null)
            {
                animator.Play("present_unavailable");
            }
        }
        buttonStatus = dailyReward.RewardObtainable;
    }

    void Update()
    {
        if (GameData.instance != null)
        {
            // This returns before the obtainable logic runs, so buttonStatus is not updated while
            // the button is hidden.
            if (GameData.instance.getUserKey() >= HeartCheck && HeartCheck > 0)
            {
                timerText.text = string.Empty;
                getRewardButton.gameObject.SetActive(false);
                return;
            }
            else
            {
                getRewardButton.gameObject.SetActive(true);
            }
        }
        if (dailyReward.RewardObtainable)
        {
            timerText.text = string.Empty;
            if (buttonMaterial != null)
            {
                buttonMaterial.SetFloat("_EffectAmount", 0f);
            }
            // Plays only on the first frame after RewardObtainable turns true, because
            // buttonStatus becomes true at the end of that frame.
            if (!buttonStatus && animator != null)
            {
                animator.Play("present_available");
            }
        }
        else
        {
            if (animator != null)
            {
                animator.Play("present_unavailable");
            }
            if (buttonMaterial != null)
            {
                buttonMaterial.SetFloat("_EffectAmount", 1f);
            }
            int countdown = dailyReward.Countdown;

            // text component to display the time
            if (timerText != null)
            {
                // Splits the countdown seconds into parts, e.g. 3725 gives 1h, 2m and 5s, shown as
                // 1h2m5s.
                int hours = countdown / 3600;
                int minutes = (countdown % 3600) / 60;
                int seconds = (countdown % 3600) % 60;
                string timeDisplay = string.Empty;

                // For a non-negative countdown all three parts are appended, so 65 shows as
                // 0h1m5s.
                if (hours >= 0)
                    timeDisplay += string.Format("{0:D}h", hours);
                if (minutes >= 0)
                    timeDisplay += string.Format("{0:D}m", minutes);
                if (seconds >= 0)
                    timeDisplay += string.Format("{0:D}s", seconds);

                timerText.text = timeDisplay;
            }
        }
        buttonStatus = dailyReward.RewardObtainable;
    }

    public void GiftBoxClick()
    {
        if (dailyReward.RewardObtainable)
        {
            ObtainableClick.Invoke();
        }
        else
        {
            UnobtainableClick.Invoke();
        }

    }

    public void OpenAdsComfirmPopup()
    {
        // A stored "true" for this key skips the confirmation popup; with no stored value the
        // default "false" leads to the popup.
        if (GamePlayerPrefs.loadCustomPlayerData("FREEGIFT_ADS_NOREMINDER", "false").Equals("true"))
        {
            GetReward();
        }
        else
        {
            EventCenterExtension.RaiseEvent(this, EventNames.RequestPopup, typeof(ConfirmAdsDialog));
        }
    }

    public void GetReward()
    {
        DailyReward.Instance.GetDailyReward();
    }

}
