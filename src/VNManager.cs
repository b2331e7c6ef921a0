/*
 * Runs one chapter of play. Start loads the selected book's chapter script from its asset bundle,
 * passes it to the dialog controller and resource loader, and starts play at the saved row. Event
 * center observers handle pause, the back button and the not-rated event, and progress is saved on
 * disable, on going to the background or on quit once a chapter is loaded. Replay and completion
 * go through API_UpdateUserAction and, on success, update the local GameData before either
 * reloading the chapter or fading back to MainScene. The static Instance keeps one manager, and
 * isLoading keeps one replay or completion request in flight.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Firebase.Analytics;

public class VNManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later copy destroys its own game object.
    /// </summary>
    public static VNManager Instance;

    /// <summary>
    /// Hidden with alpha 0 while the game is paused and shown again with alpha 1 on unpause.
    /// </summary>
    public CanvasGroup DialogPanel;

    public DialogController dialogController;
    public ChapterResourcesLoader resourcesLoader;

    /// <summary>
    /// Set only once a chapter has started, so the save calls never read dialogController's current
    /// action before there is one.
    /// </summary>
    private bool chapterLoaded = false;
    private bool isPaused = false;
    /// <summary>
    /// True while a replay or completion request is waiting, so repeated calls return at once.
    /// </summary>
    private bool isLoading = false;
    /// <summary>
    /// Cleared only by the dialog's cancel callback; choosing yes leaves it set while the scene
    /// changes.
    /// </summary>
    private bool isShowBackBtnDialog = false;

    private void Awake()
    {
        //Check if instance already exists
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy (gameObject);
            // Returning skips the component lookups on the copy being destroyed.
            return;
        }

        if (dialogController == null)
        {
            // Falls back to a component on the same game object when none was assigned.
            dialogController = this.GetComponent<DialogController>();
        }

        if(resourcesLoader == null)
        {
            resourcesLoader = this.GetComponent<ChapterResourcesLoader>();
        }
    }

    // Use this for initialization
    void Start ()
    {
        // Without book master data nothing loads here; LoadEditorChapter can instead start the
        // script already held by dialogController.
        if (GameData.bookMasterData != null)
        {
            var bookID = GameData.bookMasterData.book_id;
            var chapterID = GameData.selectedChapterID;
            LoadAssetBundledChapter(bookID, chapterID);
        }
    }

    void OnEnable()
    {
        // Each handler is removed with the same delegate in OnDisable, so a disabled manager no
        // longer reacts to these events.
        EventCenterExtension.AddObserver(this, EventNames.GamePaused, onGamePaused);
        EventCenterExtension.AddObserver(this, EventNames.GameUnpaused, onGameUnpaused);
        EventCenterExtension.AddObserver(this, EventNames.BackButtonPressed, onBackButtonPressed);
        EventCenterExtension.AddObserver(this, EventNames.UserNotRatedApp, backToBookShelf);
    }

    void OnDisable()
    {
        EventCenterExtension.RemoveObserver(this, EventNames.GamePaused, onGamePaused);
        EventCenterExtension.RemoveObserver(this, EventNames.GameUnpaused, onGameUnpaused);
        EventCenterExtension.RemoveObserver(this, EventNames.BackButtonPressed, onBackButtonPressed);
        EventCenterExtension.RemoveObserver(this, EventNames.UserNotRatedApp, backToBookShelf);
        // Saves the des_id of the action the player is on, for this book and chapter.
        if (chapterLoaded && GameData.instance != null)
        {
            GameData.instance.SaveCurrentProgress(dialogController.BookID, dialogController.ChapterID, dialogController.CurrectAction.des_id);
        }
    }

    void  OnApplicationPause(bool pauseStatus){
        // Runs only when the app goes to the background, and also marks the game for resume.
        if(pauseStatus  && chapterLoaded && GameData.instance != null)
        {
            GameData.instance.SaveCurrentProgress(dialogController.BookID, dialogController.ChapterID, dialogController.CurrectAction.des_id);
            GameData.instance.MarkForResume();
        }
    }

    void OnApplicationQuit()
    {
        // Saves on quit only while this component is active and enabled.
        if(this.isActiveAndEnabled && chapterLoaded && GameData.instance != null)
        {
            GameData.instance.SaveCurrentProgress(dialogController.BookID, dialogController.ChapterID, dialogController.CurrectAction.des_id);
            GameData.instance.MarkForResume();
        }
    }

    private void onBackButtonPressed(object sender, object e)
    {
        // if game pause, ignore back button
        if (isPaused)
        {
            return;
        }
		// if already show back button dialog, ignore it.
		if (isShowBackBtnDialog)
		{
			return;
		}
		isShowBackBtnDialog = true;
		string title = LocalizationManager.instance.GetLocalizedValue("gameplay_back_title");
		string msg = LocalizationManager.instance.GetLocalizedValue("gameplay_back_msg");
		string cancelBtn = LocalizationManager.instance.GetLocalizedValue("common_cancelBtn");
		string yesBtn = LocalizationManager.instance.GetLocalizedValue("common_yesBtn");
        // The first delegate is the cancel action, which lets the dialog open again later; the
        // second is the yes action, followed by the two button labels.
        GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().createFunctionDialog(title, msg, delegate{
			isShowBackBtnDialog = false;
        },
		delegate
		{
			// If any loaded scene is already MainScene, yes does nothing; for example, with two
			// scenes loaded and the second named MainScene, the loop returns on index 1.
			int sceneCount = SceneManager.sceneCount;
			for (int index = 0; index < sceneCount; index++)
			{
				if(SceneManager.GetSceneAt(index).name == "MainScene"){
					return;
				}
			}

			// Stop BG music
			BGMusicHandler.Instance.changeBGMusic((AudioClip)null);
			// MainScene starts loading only in the fade's completion callback, after the music has
			// been stopped.
			dialogController.Effect.FadeIn(0.35f, () =>{
				StartCoroutine(LoadingSceneHandler.StartLoadingScene("MainScene"));
			});
		}, cancelBtn, yesBtn);
    }
    
    private void onGamePaused(object sender, object e)
    {
        this.isPaused = true;
        if (DialogPanel != null)
        {
            DialogPanel.alpha = 0.0f;
        }
    }

    private void onGameUnpaused(object sender, object e)
    {
        this.isPaused = false;
        // Unpausing shows the panel again and re-enables the back button.
        DialogPanel.alpha = 1.0f;
    }

    public void LoadEditorChapter()
    {
        int bookID = dialogController.BookID;
        int chapterID = dialogController.ChapterID;

        // Editor play uses the script already on the controller, and no resources bundle is
        // assigned here.
        resourcesLoader.LoadRequiredResources(dialogController.chapterScript);

        int firstDesID = 0;
        // With no saved row or an unparsable one, TryParse leaves firstDesID at 0, so play starts
        // from action ID 0.
        int.TryParse(GamePlayerPrefs.loadPlayerData(GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, bookID, chapterID), out firstDesID);
        chapterLoaded = true;
        StartCoroutine(StartGame(firstDesID));
    }

    public void LoadAssetBundledChapter(int bookID, int chapterID)
    {
        // For book 3 and language code en this gives bundle "book_3.en" and, for chapter 2, the
        // asset "Chapter 2".
        string bundleName = "book_" + bookID + "." + GameData.GameLanguageCode;
        string chapterFileName = "Chapter " + chapterID;

        // Load chapter asset bundle
        AssetBundleManager.Instance.LoadAssetBundle(bundleName, 0, delegate(AssetBundle bookBundle)
            {
            // Load chapter script data
            var chapterData = bookBundle.LoadAsset<TextAsset>(chapterFileName);
                // If the bundle has no asset with that name, the script on the controller is left
                // as it was and loading goes on with it.
                if(chapterData != null)
                {
                    dialogController.chapterScript.Script = JsonUtility.FromJson<MasterData>(chapterData.text);
                }
                // The bundle is assigned before LoadRequiredResources so the loader reads
                // resources from this book's bundle.
                resourcesLoader.ResourcesBundle = bookBundle;
                resourcesLoader.LoadRequiredResources(dialogController.chapterScript);

                // Set progress point
                int firstDesID = 0;
                int.TryParse(GamePlayerPrefs.loadPlayerData(GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, bookID, chapterID), out firstDesID);
                // Set before the coroutine starts, so pause, disable or quit can save progress
                // from then on.
                chapterLoaded = true;
                StartCoroutine(StartGame(firstDesID));
            });
    }

    public void ReplayChapter()
    {
        if(isLoading) return;
        isLoading = true;
        StartCoroutine(LoadingSceneHandler.showConnectingToServer(true));
        int bookID = GameData.bookMasterData.book_id;
        int chapterID = GameData.selectedChapterID;
        string APIActionType = "chapter_reset";
        string APIActionContent = string.Empty;
        // The chapter price is sent to the server, and on success the same amount is removed from
        // the local key count.
        int price = GameData.chapterPrice;
        API_UpdateUserAction.Call(bookID, 
            chapterID, 
            APIActionType,
            APIActionContent,
            price,
            (result) =>
            {
                StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
                isLoading = false;
                var output = JsonUtility.FromJson<API_UpdateUserAction.Response>(result);
                // An unreadable response only hides the overlay and frees the guard, with no
                // message.
                if(output == null)
                {
                    return;
                }
                // 102 shows the raw response text as a warning, 103 and 104 raise the
                // not-enough-gem and not-enough-key events, and any other code besides 200 does
                // nothing further.
                switch (output.result_code)
                {
                    case "102":
                        GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), result);
                        break;
                    case "103":
                        EventCenterExtension.RaiseEvent(this, EventNames.NotEnoughGem);
                        break;
                    case "104":
                        EventCenterExtension.RaiseEvent(this, EventNames.NotEnoughKey);
                        break;
                    case "200":
                        FirebaseAnalytics.LogEvent("book", "reset_chapter", "book_" + bookID + "_chapter_" + chapterID);
                        FirebaseAnalytics.LogEvent("daily_consume_item", "key", 1);
                        // The local account is updated to match the server: keys are removed, the
                        // action is appended and the chapter data is reset before the reload.
                        GameData.getInstance().removeUserKeyData(GameData.chapterPrice);
                        GameData.getInstance().addNewActionToAccountData(APIActionType, APIActionContent, price);
                        GameData.getInstance().resetChapterData(bookID, chapterID);
                                
                        // The chapter is reloaded through the bundle path, which reads the saved
                        // row again to choose the starting action.
                        DialogController.Instance.Effect.FadeIn(0.35f, () =>{
                            VNManager.Instance.LoadAssetBundledChapter(bookID, chapterID);
                        });
                        break;
                }
            },
            (error) =>
            {
                StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
                // On a failed request the overlay is hidden, a disconnect warning is shown and the
                // guard is freed, with no retry offered.
                GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), LocalizationManager.instance.GetLocalizedValue("common_warning_disconServer"));
                isLoading = false;
            });
    }

    public void CompleteChapter(int rewardAmount = 0, bool extra = false)
    {
        if(isLoading) return;
        isLoading = true;
        StartCoroutine(LoadingSceneHandler.showConnectingToServer(true));
        int bookID = GameData.bookMasterData.book_id;
        int chapterID = GameData.selectedChapterID;
        // The extra flag only switches the action type; rewardAmount is both sent as the price and
        // credited as gems on success.
        string APIActionType = extra ? "book_complete_extra_reward" : "book_complete";
        string APIActionContent = string.Empty;
        int price = rewardAmount;
        API_UpdateUserAction.Call(bookID, 
            chapterID, 
            APIActionType,
            APIActionContent,
            price,
            (result) =>
            {
                StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
                isLoading = false;
                var output = JsonUtility.FromJson<API_UpdateUserAction.Response>(result);
                if(output == null)
                {
                    return;
                }
                switch(output.result_code)
                {
                    case "200":
                        // This analytics event is logged only for book 1, chapter 1.
                        if(bookID == 1 && chapterID == 1)
                        {
                            FirebaseAnalytics.LogEvent("bk1_ch1_complete");
                        }
                        GameData.getInstance().addUserGemData(rewardAmount);
                        GameData.getInstance().addNewActionToAccountData(APIActionType, APIActionContent, price);
                        // Status is looked up by the chapter just played, as the server records it;
                        // FindLast uses the newest entry if duplicates exist.
                        BookStatusData currentBookStatus = GameData.accountData.bookStatusData.FindLast(x => x.book_id == GameData.bookMasterData.book_id && x.chapter_id == chapterID);
                        // If the account has no status entry for this chapter, one is added so the
                        // completion is recorded locally.
                        if(currentBookStatus == null)
                        {
                            currentBookStatus = new BookStatusData();
                            currentBookStatus.book_id = GameData.bookMasterData.book_id;
                            currentBookStatus.chapter_id = chapterID;
                            GameData.accountData.bookStatusData.Add(currentBookStatus);
                        }
                        currentBookStatus.is_completed_chapter = 1;
                        // The count rises on every completion, so replaying and finishing a
                        // chapter again adds one each time.
                        currentBookStatus.complete_count ++;
                        GameData.isCompleteChapter = true;
                        // The book goes on from the chapter after the finished one; the book dialog
                        // then skips any later chapter already completed.
                        GameData.bookMasterData.chapter_id = chapterID + 1;

                        // PlayerPrefs returns the default 0 when the rated key has never been
                        // stored.
                        int userRatedCount = PlayerPrefs.GetInt(GameData.GAME_DATA_RATED_APP_KEY, 0);
                        // A count of 0 means the user has not rated; that event runs and its
                        // observer returns to MainScene.
                        if(userRatedCount == 0)
                        {
                            EventCenterExtension.RaiseEvent(this, EventNames.UserNotRatedApp);
                        }
                        else
                        {
                            // A user who has rated skips the event and goes straight back to the
                            // shelf.
                            backToBookShelf(this, null);
                        }
                        
                        break;
                    default:
                        // Any code other than 200 offers a retry that calls CompleteChapter again
                        // with the same reward and flag.
                        GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), LocalizationManager.instance.GetLocalizedValue("common_warning_disconServer"), delegate{
                            this.CompleteChapter(rewardAmount, extra);
                        });
                        break;
                }   
            },
            (error) =>
            {
                StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
                // The guard is freed before the retry dialog opens, so the retry callback is not
                // turned away by the isLoading check.
                isLoading = false;
                GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), LocalizationManager.instance.GetLocalizedValue("common_warning_disconServer"), delegate{
                    this.CompleteChapter(rewardAmount, extra);
                });
            });
    }

    /// <summary>
    /// Back to the shelf after a completed chapter. The rating prompt is not in these scripts, so
    /// a player who has not rated the app goes back the same way.
    /// </summary>
    private void backToBookShelf(object sender, object e)
    {
        // Stop BG music
        BGMusicHandler.Instance.changeBGMusic((AudioClip)null);
        // As with the back button, MainScene loads only after the fade completes.
        dialogController.Effect.FadeIn(0.35f, () =>{
            StartCoroutine(LoadingSceneHandler.StartLoadingScene("MainScene"));
        });
    }

    private IEnumerator StartGame(int desID = 0)
    {
        // Two end-of-frame waits put the fade-out and the jump to desID on separate later frames
        // after loading.
        yield return new WaitForEndOfFrame();
        dialogController.Effect.FadeOut(0.25f);
        yield return new WaitForEndOfFrame();
        // desID is the saved row, or 0 when none could be parsed.
        dialogController.GoToActionByID(desID);
    }
}
