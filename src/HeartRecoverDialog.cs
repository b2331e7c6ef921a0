/*
 * Shows a daily heart reward popup on first login. When the player collects it, the code asks the
 * server to apply the reward, updates the local key count and flies reward icons across the screen
 * before closing. Start requests the popup through EventCenter, and OpenPopup and ClosePopup scale
 * the dialog in and out with DOTween. collectRewardBtn starts GivesReward, whose success path runs
 * CoShowTweenMotion and then animationComplete. Failures open the warning dialog, whose action
 * retries the request or, for an unreadable response, returns to SplashScene.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class HeartRecoverDialog : PopupDialog
{
    public GameObject RewardIconPrefab;

    public bool isClaimedReward = false;

    public TMP_Text amountLabel;
    public Transform tweenTarget;

    static WarningDialogHandler.WhateverType sl;

    public float animationLength = 0.3f;

    Vector3 vector3Zero = Vector3.zero;
    Vector3 vector3One = Vector3.one;


    void Start()
    {
        if(GameData.accountData == null) {
            return;
        }
        Debug.Log(GameData.accountData.is_first_login);
        if(!GameData.accountData.is_first_login) {
            return;
        }

        // The dialog's Type is sent as the parameter, with this dialog as sender, to whichever
        // observer handles popup requests.
        this.RaiseEvent(EventNames.RequestPopup, typeof(HeartRecoverDialog));
    }

    public override void OpenPopup() {
        GameData gameData = GameData.getInstance();
        CurrencyBarHandler.instance.DisableInteraction();
        amountLabel.text = "x " + (GameData.gameConfig.daily_reward_hearts);
        transform.localScale = vector3Zero;
        canvasGroup.alpha = 1;
        // Taps are blocked until the scale-up finishes, so the reward button cannot be pressed
        // mid-animation.
        canvasGroup.blocksRaycasts = false;
        isClaimedReward = false;

        // Stops an unfinished close tween so it cannot shrink the dialog after this open starts.
        transform.DOKill();

        Debug.LogWarning("OPEN;");
        transform.DOScale(vector3One, animationLength).OnComplete(() => {
            canvasGroup.blocksRaycasts = true;
        });
        base.OpenPopup();
    }

    public override void ClosePopup() {
        CurrencyBarHandler.GetInstance().EnableInteraction();
        // Input is cut off at once, while alpha drops to 0 only after the shrink ends.
        canvasGroup.blocksRaycasts = false;
        transform.DOKill();

        transform.DOScale(vector3Zero, animationLength).OnComplete(() => {
            canvasGroup.alpha = 0f;
        });
        base.ClosePopup();
    }


    public void collectRewardBtn() {
        // Guards against double taps. The flag resets only on a parse failure or on the next
        // OpenPopup, and the retry paths leave it set.
        if(isClaimedReward) {
            return;
        }

        isClaimedReward = true;
        GivesReward();
    }

    void GivesReward() {
        
        StartCoroutine(LoadingSceneHandler.showConnectingToServer(true));
        API_UpdateDailyLoginReward.Call(result => {
            StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
            API_UpdateDailyLoginReward.Response json_response;
            try {
                json_response = JsonUtility.FromJson<API_UpdateDailyLoginReward.Response>(result);
            }
            catch(System.Exception) {
                GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(
                LocalizationManager.instance.GetLocalizedValue("common_tokenError_title"),
                LocalizationManager.instance.GetLocalizedValue("common_tokenError_msg"),
                new WarningDialogHandler.WhateverType(()=> {
                    LoadingSceneHandler.instance.StartCoroutine(LoadingSceneHandler.StartLoadingScene("SplashScene"));
                }));
                isClaimedReward = false;
                return;
            }
            print("postUrlData ==" + json_response.result_code);
            switch(json_response.result_code) {
                case "200": //Success
                    GameData gameData = GameData.getInstance();
                    // The server reports the new key total, so the reward is the difference: with
                    // 7 from the server and 5 held locally, 2 keys are added.
                    int keyRewardNum = json_response.result.key - gameData.getUserKey();
                    gameData.addUserKeyData(keyRewardNum);
                    GameData.accountData.is_first_login = false;
                    StartCoroutine(CoShowTweenMotion());
                    break;
                default:
                    GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(
                     LocalizationManager.instance.GetLocalizedValue("common_warning_title"),
                     LocalizationManager.instance.GetLocalizedValue("common_warning_disconServer"),
                     new WarningDialogHandler.WhateverType(() => {
                         GivesReward();
                     }));
                    break;
            }
        }, error => {
            StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
            print("postUrlData ==false");
            GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(
                     LocalizationManager.instance.GetLocalizedValue("common_warning_title"),
                     LocalizationManager.instance.GetLocalizedValue("common_warning_disconServer"),
                     new WarningDialogHandler.WhateverType(() => {
                         GivesReward();
                     }));
        });
    }

    void animationComplete() {
        // Saves the updated key count before announcing the change, then closes the dialog.
        PlayerPrefs.SetInt("PREVIOUS_KEY_AMOUNT", GameData.instance.getUserKey());
        this.RaiseEvent(EventNames.CurrencyValueUpdated);

        ClosePopup();
    }

    IEnumerator CoShowTweenMotion() {
        Debug.Log("hight===" + Screen.height);
        Vector3[] curve = new Vector3[5];
        float startX = transform.position.x;// 최초 시작 포지션 x 값
        float startY = transform.position.y; //  최초 시작 포지션 y 값
        float endX = tweenTarget.position.x; // 이동 목표의 x값
        float endY = tweenTarget.position.y; // 이동 목표의 y값
        int bezierX = 1;
        int bezierY = 2;
        for(int i = 0; i < 5; i++) {
            float t = 0.25f * i;
            // This is a quadratic Bezier with control point (1, 2), sampled at t = 0, 0.25, 0.5,
            // 0.75 and 1. At t = 0.5, x is 0.25*startX + 0.5 + 0.25*endX. The first and last
            // points are the start and the target.
            float x = (1 - t) * (1 - t) * startX + 2 * (1 - t) * t * bezierX + t * t * endX;
            float y = (1 - t) * (1 - t) * startY + 2 * (1 - t) * t * bezierY + t * t * endY;
            curve[i] = new Vector3(x, y);
        } // 5점의 베지어곡선 vector3 path에 집어 넣음

        // Ten icons share the path and differ only in their random flight time.
        for(int i = 0; i < 10; i++) {
            ShowTweenMove(curve);
        }

        // Flights last 0.8 to 1.2 seconds, so every icon has arrived before animationComplete
        // closes the popup.
        yield return new WaitForSeconds(1.5f);
        animationComplete();
    }
    void ShowTweenMove(Vector3[] path) {
        GameObject go = Instantiate(RewardIconPrefab);
        Transform tween = go.transform;
        tween.SetParent(this.transform);
        tween.position = path[0];
        tween.localScale = Vector3.one;
        tween.DOPunchScale(new Vector3(1.2f, 1.2f, 1.2f), 0.6f, 1);
        // CatmullRom passes through all five sampled points, and each icon destroys itself on
        // arrival.
        tween.DOPath(path, 1f + Random.Range(-0.2f, 0.2f), PathType.CatmullRom, PathMode.Sidescroller2D, 10).SetEase(Ease.OutQuad)
                .OnComplete(() => {
                    Destroy(go);
                });
    }
}
