/*
 * Drives the two buttons of the chapter-complete dialog and returns the dialog to its hidden
 * state. Resetting a chapter goes through GamePlayController.updateUserActionAPI; only a "200"
 * result charges GameData.chapterPrice keys, wipes chapter progress and reloads GamePlayScene.
 * Continuing checks the account's book status for this chapter. A chapter completed before hands
 * off to GamePlayController.CompleteChapter, and a first completion opens the reward dialog. The
 * static instance is set in Start, so getInstance returns the scene object only after Start has
 * run.
 */
using UnityEngine;
using System;

using Firebase.Analytics;

// no more used
[Obsolete]
public class CompleteDialogHandler : MonoBehaviour
{
    public static CompleteDialogHandler instance;

    public GameObject confirmBtn;
    public bool isShowDialog;

    void Start()
    {
        instance = this;
    }

    public static CompleteDialogHandler getInstance()
    {
        if (instance == null)
        {
            instance = new CompleteDialogHandler();
        }
        return instance;
    }

    /// <summary>
    /// Hides and fully fades the dim layer, rewinds the dialog's Animator to "New State" and
    /// shrinks the dialog to zero scale, so a later show animation starts from nothing.
    /// </summary>
    public void initCompleteDialog()
    {
        FileLogicController.getInstance().completeDialogDimObj.SetActive(false);
        FileLogicController.getInstance().completeDialogDimObj.GetComponent<CanvasGroup>().alpha = 0;
        GameObject.Find("CompleteCanvas/completeDialog").GetComponent<Animator>().Play("New State");
        GameObject.Find("CompleteCanvas/completeDialog").transform.localScale = new Vector2(0, 0);
    }
		
	public void resetChapterBtn()
	{
		// When offline, the warning dialog gets this method as its retry action and nothing else
		// happens now; the connecting indicator appears only after the check passes.
		if (!GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().isConnectingToInternet(()=>resetChapterBtn()))
		{
			return;
		}
        StartCoroutine(LoadingSceneHandler.showConnectingToServer(true));
        GamePlayController.getInstance().updateUserActionAPI("chapter_reset", string.Empty, GameData.chapterPrice, delegate (string callBack) {
            StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
            // Any other result only hides the indicator here; keys and chapter data stay as they
            // were.
            if (callBack.Equals("200"))
            {
                FirebaseAnalytics.LogEvent("book", "reset_chapter", "book_" + GameData.bookMasterData.book_id + "_chapter_" + GameData.selectedChapterID);
                GameData.getInstance().addNewActionToAccountData("chapter_reset", string.Empty, GameData.chapterPrice);
                GameData.getInstance().removeUserKeyData(GameData.chapterPrice);
                FirebaseAnalytics.LogEvent("daily_consume_item", "key", 1);

                GameData.getInstance().resetChapterData();
                isShowDialog = false;
                StartCoroutine(LoadingSceneHandler.StartLoadingScene("GamePlayScene"));
            }
        });
    }

    public void nextChapterBtn()
    {	
        // Players who have not paid see an interstitial first, whichever branch follows.
        if (!GameData.accountData.is_pay_user)
        {
            FacebookRewardVideo.getInstance().ShowInterstitial(Utils.VIDEO_REWARD_TYPE.continue_chapter);
        }

        ScriptFileController scriptFileController = ScriptFileController.getInstance();
        bool complete = false;       
        if (GameData.accountData != null)
        {
            // Only the first status entry matching this book and chapter is checked; complete
            // stays false when the account has no such entry.
            foreach (BookStatusData data in GameData.accountData.bookStatusData)
            {
                if (data.book_id == scriptFileController.masterData.book_id && data.chapter_id == scriptFileController.masterData.chapter_id)
                {
                    if (data.complete_count > 0)
                    {
                        complete = true;
                    }
                    break;
                }
            }
        }
        

        isShowDialog = false;
        // Chapters completed before go straight to CompleteChapter with its default zero reward;
        // first completions open the reward dialog and mark it as showing.
        if (complete)
        {
            GamePlayController.instance.CompleteChapter();
        }
        else
        {
            var rewardDialog = GameObject.Find("CompleteCanvas/rewardDialog");
            var commonDiaHandler = rewardDialog.GetComponent<CommonDialogHandler>();
            var animator = rewardDialog.GetComponent<Animator>();
            commonDiaHandler.startDialogAnimation();
            commonDiaHandler.initCommonDialog();
            RewardDialogHandler.getInstance().isShowDialog = true;
            animator.Play("ShowDialog");
        }
        gameObject.GetComponent<Animator>().Play("DismissDialog");
    }

}
