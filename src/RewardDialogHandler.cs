/*
 * Reward popup opened after a chapter is completed. The player either collects the normal reward
 * after an internet check, or watches a rewarded video for the extra reward. Both paths fly ten
 * reward icons along a curve toward tweenTarget, then report chapter completion with the matching
 * amount and shrink the dialog. isClaimedReward blocks repeated taps and is cleared again only
 * when the check or the video fails. The first instance to wake becomes the static instance.
 */
using DG.Tweening;
using Facebook.Unity;
using Firebase;
using Firebase.Analytics;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[RequireComponent(typeof(AudioSource))]
public class RewardDialogHandler : MonoBehaviour
{

    public static RewardDialogHandler instance;
    public GameObject RewardIconPrefab;
    public Transform tweenTarget;

    private Vector3 gemIconEndPointPos;

    public CanvasGroup CanvasGroup;
    public float animationDuration = 0.2f;
    public bool isShowDialog = false;

    public bool isClaimedReward = false;

    private AudioSource audioSource;

    void Awake()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        // Later instances leave the existing reference in place, so getInstance returns the first
        // one that woke.
        if (instance == null)
        {
            instance = this;
        }

        if (CanvasGroup == null)
        {
            CanvasGroup = GetComponent<CanvasGroup>();
        }
        // The dialog starts hidden at zero scale and takes no input; OpenDialog scales it up and
        // enables input when its tween ends.
        CanvasGroup.interactable = false;
        transform.localScale = Vector3.zero;

        // The rewarded video is preloaded only outside the editor.
        if(!Application.isEditor)
            FacebookRewardVideo.instance.LoadRewardedVideo();
    }

    public static RewardDialogHandler getInstance()
    {
        return instance;
    }

    public void initRewardDialog()
    {
    }

    public void collectRewardBtn()
    {
        if (isClaimedReward)
        {
            return;
        }

        // The flag is set before the internet check so that a second tap returns early. It is
        // cleared if the check fails, which lets the callback passed to the check run this method
        // again.
        isClaimedReward = true;

        if (!GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().isConnectingToInternet(collectRewardBtn))
        {
            isClaimedReward = false;
            return;
        }

        gemStartAnimation(() =>
        {
            sendBookCompleteToServer();
        });
        isShowDialog = false;
    }

    public void extraRewardBtn()
    {
        if (isClaimedReward)
        {
            return;
        }

        isClaimedReward = true;
        StartCoroutine(LoadingSceneHandler.showConnectingToServer(true));
        // The result string picks the path: "done" grants the extra reward, "closed" counts as a
        // user cancel, and anything else as no ad available. Both failure cases clear
        // isClaimedReward so the button works again.
        FacebookRewardVideo.getInstance().ShowRewardedVideo(Utils.VIDEO_REWARD_TYPE.double_up,
            (result) =>
            {
                // The connecting overlay is hidden first, whatever the result.
                StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
                if (result.CompareTo("done") == 0)
                {
                    gemStartAnimation(() =>
                    {
                        sendExtraRewardToServer();
                    });
                    isShowDialog = false;
                }
                else
                {
                    isClaimedReward = false;
                    if (result.CompareTo("closed") == 0)
                    {
                        Debug.Log("User Canceled.");
                    }
                    else
                    {
                        Debug.Log("No Ads at the moment");
                        GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen("No Ads", "There are no ads available now, Please try again later!");
                    }
                }
            });
    }

    public void gemStartAnimation(Action callback)
    {
        StartCoroutine(CoShowTweenMotion(callback));
    }

    public void OpenDialog()
    {
        // Kills any running scale tween, such as one from CloseDialog, so the open tween starts
        // cleanly from zero.
        transform.DOKill();
        transform.localScale = Vector3.zero;
        transform.DOScale(Vector3.one, animationDuration).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            CanvasGroup.interactable = true;
        });
    }

    public void CloseDialog()
    {
        transform.DOScale(Vector3.zero, animationDuration).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            CanvasGroup.interactable = false;
        });
    }

    public void sendExtraRewardToServer()
    {
        FirebaseAnalytics.LogEvent("reward_more_btn");
        // Passes the extra-reward amount with true; sendBookCompleteToServer passes the normal
        // amount with false.
        VNManager.Instance.CompleteChapter(GameData.chapterCompleteExtraReward, true);
        CloseDialog();
    }

    public void sendBookCompleteToServer()
    {
        FirebaseAnalytics.LogEvent("reward_collect_btn");
        VNManager.Instance.CompleteChapter(GameData.chapterCompleteReward, false);
        CloseDialog();
    }

    IEnumerator CoShowTweenMotion(Action callback)
    {
        Debug.Log("hight===" + Screen.height);
        // Samples a quadratic Bézier curve with a fixed control point at (540, 1000). With start x
        // 0 and end x 1080, t = 0.5 gives 0.25·0 + 0.5·540 + 0.25·1080 = 540.
        Vector3[] curve = new Vector3[5]; //베제어 곡선을 그리기 위한 5개의 포인트. [0] 은 시작 위치, [4] 는 도착 위치
        float startX = transform.position.x; //출발 위치
        float startY = transform.position.y;

        float endX = tweenTarget.position.x; //도착 위치
        float endY = tweenTarget.position.y;

        int bezierX = 540; //가운데 경유지
        int bezierY = 1000;
        for (int i = 0; i < 5; i++)
        {
            float t = i * 0.25f; //0, 0.25, 0.50, 0.75, 1
            float x = (1 - t) * (1 - t) * startX + 2 * (1 - t) * t * bezierX + t * t * endX; //0, 0.25, 0.5, 0.75, 1 에 대한 좌표
            float y = (1 - t) * (1 - t) * startY + 2 * (1 - t) * t * bezierY + t * t * endY;
            curve[i] = new Vector3(x, y, 0);
        }
        yield return null;

        // All ten icons start in the same frame; they spread apart only through the random ±0.2 s
        // duration in ShowTweenMove.
        for (int i = 0; i < 10; i++)
        {
            ShowTweenMove(curve);
        }
        // The 1.5 s wait is longer than the longest flight of 1.2 s, so the callback runs after
        // every icon has arrived and been destroyed.
        yield return new WaitForSeconds(1.5f);
        if (callback != null)
        {
            callback();
        }
    }

    void ShowTweenMove(Vector3[] path)
    {
        // Play restarts the same AudioSource for each icon, so the ten calls in one frame overlap
        // into a single restart.
        audioSource.Play();
        GameObject go = Instantiate(RewardIconPrefab);
        Transform tr = go.transform;
        tr.SetParent(transform);
        tr.position = path[0]; //베지어 곡선의 시작 위치 초기화
        tr.localScale = Vector3.one;
        tr.DOPunchScale(new Vector3(1.2f, 1.2f, 1.2f), 0.6f, 1, 1f);
        // The Catmull-Rom path passes through each sampled point, and each icon destroys itself
        // when it arrives.
        tr.DOPath(path, 1f + UnityEngine.Random.Range(-0.2f, 0.2f), PathType.CatmullRom, PathMode.Sidescroller2D).SetEase(Ease.OutQuad)
            .OnComplete(() =>
            {
                Destroy(go);
            });
    }
}
