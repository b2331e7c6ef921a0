/*
 * Shows the gift box button only while the daily reward is obtainable and chapter 1 has been
 * completed at least once; pressing it opens the IAP dialog and logs an analytics event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Giftbox : MonoBehaviour
{
    [SerializeField]
    private Button giftboxButton;

    private bool isFinishedChapter1 = false;

    private void OnEnable()
    {
        List<BookStatusData> bookStatusChapter1 = GameData.accountData.bookStatusData.FindAll(x => x.chapter_id == 1);
        if (bookStatusChapter1 != null)
        {
            foreach (BookStatusData status in bookStatusChapter1)
            {
                // Any chapter 1 entry with a completion count above 0 sets the flag, and nothing
                // here sets it back to false.
                if (status.complete_count > 0)
                {
                    isFinishedChapter1 = true;
                }
            }
        }
    }

    public void btnOnPress()
    {
        IAPDialogHandler.getInstance().ShowIAPDialog();
        // Log
        Firebase.Analytics.FirebaseAnalytics.LogEvent("pressed_giftbox");
    }

    void Update()
    {
        if (DailyReward.Instance.RewardObtainable && isFinishedChapter1)
        {
            giftboxButton.gameObject.SetActive(true);
        }
        else
        {
            giftboxButton.gameObject.SetActive(false);
        }
    }
}
