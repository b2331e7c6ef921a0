/*
 * Popup that grants the daily heart reward. OpenPopup and ClosePopup scale the dialog in and out
 * while blocking input, and collectRewardBtn checks connectivity before calling the update API
 * once. A successful reply adds the server's extra keys to GameData, then ten icons fly along a
 * curve to tweenTarget before CurrencyValueUpdated is raised and the dialog closes. Failed replies
 * open a warning dialog whose button retries, and an unreadable reply reloads the splash scene.
 * isClaimedReward guards against claiming twice.
 */
using DG.Tweening;
using System;
using System.Collections;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class DailyRewardDialog : PopupDialog
{
    public GameObject RewardIconPrefab;
    public float animationLength = 0.3f;
    /// <summary>
    /// Set on the first collect tap; cleared on open, on a failed connectivity check and on an
    /// unreadable reply.
    /// </summary>
    public bool isClaimedReward = false;

    public TMP_Text amountLabel;
    public Transform tweenTarget;
    private AudioSource audioSource;
    private Vector3 vector3Zero = Vector3.zero;
    private Vector3 vector3One = Vector3.one;

    /// <summary>
    /// Hides the base OnEnable with new, fills the label with the configured heart amount, and then
    /// calls the base method.
    /// </summary>
    protected new void OnEnable()
    {
        // Locate audio source if not assigned
        if (audioSource == null)
        {
            audioSource = this.GetComponent<AudioSource>();
        }
        // Display key number
        if (amountLabel != null && GameData.gameConfig != null)
        {
            amountLabel.text = "x " + GameData.gameConfig.daily_reward_hearts;
        }
        base.OnEnable();
    }

    public override void OpenPopup()
    {
        isClaimedReward = false;
        // Cannot tap anything on open
        CurrencyBarHandler.GetInstance().DisableInteraction();

        // Starts from zero scale with raycasts blocked, so taps reach the dialog only after the
        // grow tween ends; DOKill stops a close tween that is still running.
        this.transform.localScale = vector3Zero;
        canvasGroup.alpha = 1f;

        // Make whole dialog scale up to one
        canvasGroup.blocksRaycasts = false;
        this.transform.DOKill();
        this.transform.DOScale(vector3One, animationLength)
        .OnComplete(() =>
        {
            canvasGroup.blocksRaycasts = true;
        });
        base.OpenPopup();
    }

    public override void ClosePopup()
    {
        CurrencyBarHandler.GetInstance().EnableInteraction();

        canvasGroup.blocksRaycasts = false;
        this.transform.DOKill();
        // Alpha drops to 0 only when the shrink ends, so the dialog stays visible while it scales
        // down.
        this.transform.DOScale(vector3Zero, animationLength)
            .OnComplete(() =>
            {
                canvasGroup.alpha = 0f;
            });

        base.ClosePopup();
    }

    // This is triggered when user tapped collect button
    public void collectRewardBtn()
    {
        // Blocks double taps; the connectivity check gets this method as its retry callback, and
        // the flag is cleared so that the retry can pass.
        if (isClaimedReward) return;
        isClaimedReward = true;
        WarningDialogHandler wdh = GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>();
        if (!wdh.isConnectingToInternet(() => collectRewardBtn()))
            { isClaimedReward = false; return; };
        GivesReward();
    }

    void GivesReward()
    {
        // Start connecting
        StartCoroutine(LoadingSceneHandler.showConnectingToServer(true));
        // Calling API
        API_UpdateDailyReward.Call(result => {
            StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
            Firebase.Analytics.FirebaseAnalytics.LogEvent("get_daily_reward_success");
            API_UpdateDailyReward.Response responseObj;
            // A reply that JsonUtility cannot parse is treated as a token error: the dialog's
            // button reloads SplashScene and the claim flag is cleared.
            try {
                responseObj = JsonUtility.FromJson<API_UpdateDailyReward.Response>(result);
            } catch (Exception) {
                WarningDialogHandler handler = GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>();
                handler.warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_tokenError_title"),
                    LocalizationManager.instance.GetLocalizedValue("common_tokenError_msg"),
                    () =>
                    {
                        LoadingSceneHandler.instance.StartCoroutine(LoadingSceneHandler.StartLoadingScene("SplashScene"));
                    }
                );
                isClaimedReward = false;
                return;
            }
            print("postUrlData ==" + responseObj.result_code);
            switch (responseObj.result_code)
            {
                case "200":
                    // Preparing response data
                    GameData gameData = GameData.getInstance();
                    // The server returns the new total, so only the difference is added; e.g.
                    // server 15 and local 10 adds 5, and a total at or below the local value adds
                    // nothing.
                    int increaseAmount = responseObj.result.key - gameData.getUserKey();
                    if (increaseAmount > 0) gameData.addUserKeyData(increaseAmount);
                    // The local remaining count drops by one, and the refresh time is replaced
                    // only when the reply carries a non-empty value.
                    GameData.accountData.daily_reward_times -= 1;
                    if (!string.IsNullOrEmpty(responseObj.result.daily_refresh_time))
                    {
                        GameData.gameConfig.daily_refresh_time = responseObj.result.daily_refresh_time;
                    }
                    StartCoroutine(CoShowTweenMotion());
                    break;

                // Other result codes and transport errors leave isClaimedReward set and offer a
                // retry that calls GivesReward again without the connectivity check.
                default:
                    WarningDialogHandler wdh = GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>();
                    wdh.warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_warning_title"),
                        LocalizationManager.instance.GetLocalizedValue("common_warning_disconServer"),
                        () =>
                        {
                            GivesReward();
                        }
                    );
                    break;
            }
        }, error => {
            StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
            print("postUrlData ==false");
            WarningDialogHandler wdh = GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>();
            wdh.warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_warning_title"),
                LocalizationManager.instance.GetLocalizedValue("common_warning_disconServer"),
                () =>
                {
                    GivesReward();
                }
            );
        });
    }

    void animationComplete()
    {
        EventCenterExtension.RaiseEvent(this, EventNames.CurrencyValueUpdated);
        this.ClosePopup();
    }

    IEnumerator CoShowTweenMotion()
    {
        Debug.Log("hight===" + Screen.height);
        //Init path
        int numSteps = 5;
        int bezierX = 1;
        int bezierY = 2;
        Vector3[] curve = new Vector3[numSteps];
        float startX = this.transform.position.x;
        float startY = this.transform.position.y;
        float endX = tweenTarget.position.x;
        float endY = tweenTarget.position.y;

        for (int i = 0; i < numSteps; i++)
        {
            float t = 1.0f / (numSteps - 1) * i;
            float x = (1f - t) * (1f - t) * startX + 2f * (1f - t) * t * bezierX + t * t * endX;
            float y = (1f - t) * (1f - t) * startY + 2f * (1f - t) * t * bezierY + t * t * endY;
            curve[i] = new Vector3(x, y);
        }
        // All ten icons share one path, but each gets its own random flight time.
        for (int i = 0; i < 10; i++)
        {
            ShowTweenMove(curve);
        }
        // 1.5 s outlasts the longest flight of 1.2 s, so every icon is destroyed before the dialog
        // closes.
        yield return new WaitForSeconds(1.5f);
        animationComplete();
    }

    void ShowTweenMove(Vector3[] path)
    {
        audioSource.Play();
        var go = Instantiate(RewardIconPrefab);
        var t = go.transform;
        //Assign the parent..
        t.SetParent(this.transform);
        //Put it in the first position of the path..
        t.position = path[0];
        // initial target icon big icon
        t.localScale = Vector3.one;
        // A 1.2 punch over 0.6 s with one vibration runs alongside the path tween.
        t.DOPunchScale(new Vector3(1.2f, 1.2f, 1.2f), 0.6f, 1, 1f);
        // then tween shrink
        t.DOPath(path, 1f + UnityEngine.Random.Range(-0.2f, 0.2f), PathType.CatmullRom, PathMode.Sidescroller2D, 10)
            .SetEase(Ease.OutQuad)
            .OnComplete(() => {
                //When it has reached the destiantion..
                //Destroy it、
                Destroy(go);
            });
    }
}
