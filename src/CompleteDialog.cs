/*
 * Dialog shown when a chapter ends. DoDialogAction hides the previous dialog, requests an
 * interstitial ad, fades in a background and scales in a message box with a title and content.
 * HideDialog runs both tweens in reverse and deactivates the objects when the tweens finish. The
 * next-chapter button opens the reward dialog only if this chapter has no earlier completion;
 * otherwise it completes the chapter with no reward. Replay first goes through an internet check.
 */
using DG.Tweening;
using Firebase;
using Firebase.Analytics;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CompleteDialog : Dialog
{

    [SerializeField]
    private CanvasGroup messageBox;

    [SerializeField]
    private RewardDialogHandler RewardDialogHandler;

    [SerializeField]
    private MessageBoxText titleText;

    [SerializeField]
    private MessageBoxText contentText;

    [SerializeField]
    private CanvasGroup dialogBackground;
    public float animationDuration;

    void Start()
    {
        dialogBackground.gameObject.SetActive(false);
        messageBox.gameObject.SetActive(false);
    }

    public override void HideDialog()
    {
        // This guard stops a second hide from restarting the fade-out tweens on a dialog that is
        // already hidden.
        if (!IsActive)
        {
            return;
        }

        if (messageBox.gameObject.activeSelf)
        {
            messageBox.transform
                .DOScale(Vector3.zero, animationDuration).SetEase(Ease.OutCubic)
                .OnComplete(() =>
                {
                    messageBox.gameObject.SetActive(false);
                });
        }
        dialogBackground.DOFade(0f, animationDuration).OnComplete(() =>
        {
            dialogBackground.gameObject.SetActive(false);
        });

        // IsActive is cleared at once rather than when the tweens finish, so the dialog can be
        // shown again while it is still fading out.
        IsActive = false;
    }

    public override void DoDialogAction(DialogActionType dialogAction)
    {
        if (DialogController.Instance != null)
        {
            Dialog prevDialog = DialogController.Instance.PreviousDialog;
            if (prevDialog != null && prevDialog != this)
                DialogController.Instance.PreviousDialog.HideDialog();
        }

        // The ad is requested as the dialog opens; nextChapterBtn later shows an interstitial to
        // users who are not paying users.
        if (FacebookRewardVideo.instance != null)
        {
            FacebookRewardVideo.instance.loadFacebookInterstitialAds();
        }

        dialogBackground.gameObject.SetActive(true);
        dialogBackground.alpha = 0;
        dialogBackground.DOFade(1f, animationDuration);

        messageBox.gameObject.SetActive(true);
        // The box starts at zero scale so the OutCubic tween grows it to full size. It becomes
        // interactable only when that tween completes.
        messageBox.transform.localScale = Vector3.zero;
        titleText.ShowText(dialogAction.title);
        contentText.ShowText(dialogAction.content);

        messageBox.transform
            .DOScale(Vector3.one, animationDuration).SetEase(Ease.OutCubic)
            .OnComplete(() =>
            {
                messageBox.interactable = true;
            });
        IsActive = true;
    }

    /// <summary>
    /// Collects each distinct background image name across the actions in first-seen order, so
    /// backgrounds a, b, a produce two BackgroundImage resources.
    /// </summary>
    public override List<ChapterResource> GetRequiredResource(List<ActionList> dialogs)
    {
        List<ChapterResource> requiredSprites = new List<ChapterResource>();
        List<string> requiredBgImages = new List<string>();
        for (int i = 0; i < dialogs.Count; i++)
        {
            string targetBgImage = dialogs[i].action.background.bg_image;
            if (requiredBgImages.Contains(targetBgImage))
                continue;
            requiredBgImages.Add(targetBgImage);
        }
        for (int i = 0; i < requiredBgImages.Count; i++)
        {
            requiredSprites.Add(new ChapterResource(ChapterResourceType.BackgroundImage, requiredBgImages[i]));
        }
        return requiredSprites;
    }

    public void resetChapterBtn() {
        // The check receives this method as its callback; when it returns false, the replay is not
        // started here.
        if (!GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().isConnectingToInternet(resetChapterBtn))
        {
            return;
        }

        VNManager.Instance.ReplayChapter();
    }

    public void nextChapterBtn()
    {
        // Returns before any ad or reward when no account data is loaded.
        if (GameData.accountData == null)
            return;
        if (!GameData.accountData.is_pay_user)
            FacebookRewardVideo.getInstance().ShowInterstitial(Utils.VIDEO_REWARD_TYPE.continue_chapter);

        //book check
        bool reward = true;
        int bookId = GameData.bookMasterData.book_id;
        int chapterId = GameData.selectedChapterID;
        if (GameData.accountData != null)
        {
            // FindLast takes the latest status entry for this book and chapter. A positive
            // complete_count means the chapter was finished before, so the chapter completes with
            // a reward of 0 and no reward dialog.
            BookStatusData data = GameData.accountData.bookStatusData.FindLast(x => x.book_id == bookId && x.chapter_id == chapterId);
            if (data!=null && data.complete_count > 0)
            {
                reward = false;
            }
        }

        if (reward)
        {
            // The message box shrinks away while the reward dialog opens over the background,
            // which stays visible.
            messageBox.transform
            .DOScale(Vector3.zero, animationDuration).SetEase(Ease.OutCubic)
            .OnComplete(() =>
            {
                messageBox.gameObject.SetActive(false);
            });
            RewardDialogHandler.OpenDialog();
        }
        else
        {
            VNManager.Instance.CompleteChapter(0, false);
        }
    }
}
