/*
 * Runs a reward dialog in which the collect button checks connectivity, claims the daily reward
 * through API_UpdateDailyReward and adds any increase in keys to local GameData. On success, ten
 * heart icons fly along a curve toward tweenTarget before the dialog dismisses itself and opens
 * the IAP dialog. isClaimedReward blocks double claims and is cleared on every failure, so the
 * warning dialog's retry can call collectRewardBtn again. initRewardDialog resets the visual state
 * and the guard before each showing.
 */
using DG.Tweening;
using Firebase.Analytics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HeartRewardDialogHandler : MonoBehaviour {

    public static HeartRewardDialogHandler instance;
    /// <summary>
    /// Set in Start from the position of the "gemGroup" object.
    /// </summary>
    private Vector3 heartIconEndPointPos;

    //heartIconPrefab
    public GameObject heartIconPrefab;

    public bool isShowDialog = false;

    /// <summary>
    /// True from the first tap until a failure or the next initRewardDialog call, so taps during a
    /// pending request are ignored.
    /// </summary>
    public bool isClaimedReward = false;

    public Transform tweenTarget;

    void Start()
    {
        instance = this;

        heartIconEndPointPos = GameObject.Find("gemGroup").transform.position;

        gameObject.GetComponent<CommonDialogHandler>().initCommonDialog(); 
    }

    public static HeartRewardDialogHandler getInstance()
    {
        if(instance == null) { instance = new HeartRewardDialogHandler(); }
        return instance;
    }

    /// <summary>
    /// Hides the dialog with zero alpha, zero scale and the default animator state, and reopens the
    /// claim guard.
    /// </summary>
    public void initRewardDialog()
    {
        GetComponent<CanvasGroup>().alpha = 0;
        GetComponent<Animator>().Play("New State");
        this.transform.localScale = new Vector2(0, 0);
        isClaimedReward = false;
    }

    public void collectRewardBtn()
    {
        if (isClaimedReward)
        {
            return;
        }
        // Set before the connection check so repeated taps cannot request the reward twice; the
        // check gets collectRewardBtn passed in as its retry, so the flag is cleared when it fails.
        isClaimedReward = true;

        if (!GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().isConnectingToInternet(collectRewardBtn))
        {
            isClaimedReward = false;
            return;
        }
        GivesReward();

        isShowDialog = false;
    }

    /// <summary>
    /// Runs only after the heart animation; it decrements the remaining daily reward count once for
    /// each successful claim.
    /// </summary>
    public void heartAnimationComplete()
    {

        //update currency bar
        CurrencyBarHandler.instance.updateCurrencyBarValue();

        GameData.accountData.daily_reward_times--;

        gameObject.GetComponent<Animator>().Play("DismissDialog");

        CurrencyBarHandler.GetInstance().EnableInteraction();
        EventCenterExtension.RaiseEvent(this, EventNames.ClosedSystemDialog);

        IAPDialogHandler.instance.ShowIAPDialog();

    }

    public void GivesReward() {

        API_UpdateDailyReward.Call(result => {
            FirebaseAnalytics.LogEvent("get_daily_reward_success");
            API_UpdateDailyReward.Response response = JsonUtility.FromJson<API_UpdateDailyReward.Response>(result);
            if (response != null && response.result_code == "200")
            {
                GameData gameData = GameData.getInstance();

                // The server returns a total key count, so only the positive difference is added:
                // server 12 with local 10 adds 2, while server 9 with local 10 adds nothing.
                int increaseAmount = response.result.key - gameData.getUserKey();
                if (increaseAmount > 0)
                {
                    gameData.addUserKeyData(increaseAmount);
                }

                // The heart animation, and therefore the dialog's closing, happens only on a "200"
                // result.
                StartCoroutine(CoShowTweenMotion());
            }
            else
            {
                isClaimedReward = false;
                GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), LocalizationManager.instance.GetLocalizedValue("common_warning_disconServer"), collectRewardBtn);
            }
        }, error => {
            isClaimedReward = false;
            GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), LocalizationManager.instance.GetLocalizedValue("common_warning_disconServer"), collectRewardBtn);
        }
        );
       
    }

    private IEnumerator CoShowTweenMotion()
    {
        Debug.Log("hight==="+Screen.height);
        Vector3[] curve = new Vector3[5];

        //start end
        float startX = transform.position.x;
        float startY = transform.position.y;

        float endX = tweenTarget.position.x;
        float endY = tweenTarget.position.y;

        //control
        int bezierX = 1;
        int bezierY = 2;

        for (int i = 0; i < 5; i++)
        {
            // t runs 0, 0.25, 0.5, 0.75, 1, so curve[0] is this dialog's position and curve[4] is
            // tweenTarget's.
            float t = i * 0.25f;
            float oneMinusT = 1f - t;


            // Quadratic Bezier with (bezierX, bezierY) as control point; at t = 0.5, x =
            // 0.25·startX + 0.5·1 + 0.25·endX.
            float _x = oneMinusT * oneMinusT * startX + 2f * oneMinusT * t * bezierX + t * t * endX;
            float _y = oneMinusT * oneMinusT * startY + 2f * oneMinusT * t * bezierY + t * t * endY;
            curve[i] = new Vector3(_x, _y);
        }

        // All ten icons start at once on the same path, with random durations spreading them
        // apart.
        for (int j = 0; j < 10; j++)
        {
            ShowTweenMove(curve);
        }

        // 1.5 s is longer than the longest tween (1.2 s), so every icon is gone before the dialog
        // closes.
        yield return new WaitForSeconds(1.5f);
        heartAnimationComplete();


    }


    private void ShowTweenMove(Vector3[] path)
    {
        GameObject go = Instantiate(heartIconPrefab);
        Transform thisTransform = go.transform;
        thisTransform.SetParent(this.transform);
        thisTransform.position = path[0];
        thisTransform.localScale = Vector3.one;
        thisTransform.DOPunchScale(new Vector3(1.2f, 1.2f, 1.2f), 0.6f);

        // Duration is 0.8 to 1.2 s along a Catmull-Rom path through the five sampled points, and
        // the icon is destroyed when it arrives.
        thisTransform.DOPath(path, (1 + Random.Range(-0.2f, 0.2f)), PathType.CatmullRom, PathMode.Sidescroller2D, 10).SetEase(Ease.OutQuad).OnComplete(delegate() {
            Destroy(go);
        });

    }

}
