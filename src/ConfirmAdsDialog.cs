/*
 * A popup asking the player to confirm watching a reward video, with a no-reminder toggle. Opening
 * and closing scale the popup in and out, and the currency bar's buttons are blocked while it is
 * open. WatchAds stores the toggle choice, closes the popup, then starts the daily reward video
 * through DailyReward.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Firebase.Analytics;


public class ConfirmAdsDialog : PopupDialog
{
    [SerializeField]
    private Toggle noRemindToggle;
    public float animationLength = 0.3f;
    Vector3 vector3Zero = Vector3.zero;
    Vector3 vector3One = Vector3.one;

    protected void OnEnable()
    {
        // The toggle is reset to on each time the popup is enabled.
        noRemindToggle.isOn = true;

        base.OnEnable();
    }

    public override void OpenPopup()
    {
        CurrencyBarHandler.GetInstance().DisableInteraction();

        transform.localScale = vector3Zero;
        canvasGroup.alpha = 1f;
        // Raycasts stay off until the scale-in finishes, so taps cannot land on a half-open popup.
        canvasGroup.blocksRaycasts = false;

        transform.DOKill(false);
        transform.DOScale(vector3One, animationLength).OnComplete(() =>
        {
            canvasGroup.blocksRaycasts = true;
        });

        base.OpenPopup();
    }

    public override void ClosePopup()
    {
        CurrencyBarHandler.GetInstance().EnableInteraction();

        // Input is blocked at once; alpha drops to 0 only after the shrink ends.
        canvasGroup.blocksRaycasts = false;

        transform.DOKill(false);
        transform.DOScale(vector3Zero, animationLength).OnComplete(() =>
        {
            canvasGroup.alpha = 0;
        });

        base.ClosePopup();
    }

    public void WatchAds()
    {
        // The preference is saved only when the toggle is both visible and on, as the string
        // "true" under FREEGIFT_ADS_NOREMINDER.
        if (noRemindToggle != null && noRemindToggle.gameObject.activeSelf &&  noRemindToggle.isOn == true)
        {
            GamePlayerPrefs.saveCustomPlayerData("FREEGIFT_ADS_NOREMINDER", "true");
        }
        
        //Close this popup
        ClosePopup();
        //Start to play AD
        DailyReward.Instance.GetDailyReward();
        

    }
  
}
