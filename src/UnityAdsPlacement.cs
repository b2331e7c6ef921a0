using Firebase.Analytics;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Monetization;

/// <summary>
/// Persistent singleton that waits for a rewarded placement to be ready, shows it, and reports
/// "done" or "fail" to the caller.
/// </summary>
public class UnityAdsPlacement : MonoBehaviour
{
    public static UnityAdsPlacement Instance;

    private bool testMode = false;

    //Game ID ของเกม ทำใน Unity Services แล้วไปกดปุ่ม Unity Ads เพื่อ Link กับ Unity ID ของเรา
    private string gameId = "YOUR_UNITY_ADS_GAME_ID";

    //Placement ID ของ Ads 
    public string placementId = "rewardedVideo";

    private void Start()
    {
        // A duplicate created by reloading the scene destroys itself so only the first instance
        // and its initialization survive.
        if (Instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(this);

        Monetization.Initialize(gameId, testMode);
    }

    //ฟังก์ชั่นเล่น Ads พร้อมรอให้พร้อม และคืนค่าเพื่อเช็คว่าเล่นจบแล้ว เพื่อให้รางวัลหรือการกระทำใด ๆ
    public void ShowAd(Action<string> callBack)
    {
        StartCoroutine(WaitForAd(callBack));
    }

    IEnumerator WaitForAd(Action<string> callBack)
    {
        // Polls once per frame with no timeout, so the callback is never invoked while the
        // placement stays unready.
        while (!Monetization.IsReady(placementId))
        {
            yield return null;
        }

        ShowAdPlacementContent ad = null;
        ad = Monetization.GetPlacementContent(placementId) as ShowAdPlacementContent;

        if (ad != null)
        {
            ad.Show((result) =>
            {
                if (callBack != null)
                {
                    // Only a finished view counts as "done"; skipped and failed results both
                    // report "fail" and log ads_no_fill.
                    if (result == UnityEngine.Monetization.ShowResult.Finished)
                    {
                        callBack("done");
                    }
                    else
                    {
                        callBack("fail");
                        FirebaseAnalytics.LogEvent("ads_no_fill");
                    }
                }
            });
        }
        else
        {
            //If can't get ad content. This will return failed and log event ads_no_fill
            if (callBack != null)
            {
                callBack("fail");
            }
            FirebaseAnalytics.LogEvent("ads_no_fill");
        }
    }
}
