/*
 * Drives the splash scene from first launch to the first playable scene. Start sets up the
 * Facebook, OneSignal and AppsFlyer SDKs and settles the language, then calls
 * onCompleteFadeInAnimation. From there a chain of steps runs in a fixed order: EULA check,
 * optional Facebook login, version and maintenance check, token, account, game config and book
 * list requests, and finally loading the "master" asset bundle. Each server step starts the next
 * one only from its own success callback, and each failure opens a warning dialog whose retry is
 * that same step. When the "master" bundle arrives, the download handler picks a book to open,
 * resumes a saved chapter, or falls back to the book shelf in MainScene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Facebook.Unity;

/// <summary>
/// Shares its results with other scenes through the static GameData fields. Most of the flow is
/// asynchronous, so the order of calls matters more than the order of methods in the class.
/// </summary>
public class SplashSceneController : MonoBehaviour
{
    /// <summary>
    /// Must carry a WarningDialogHandler, which checkEULA uses to open the EULA dialog.
    /// </summary>
    public GameObject eulaDialog;
    /// <summary>
    /// Must carry a WarningDialogHandler, which eulaOKBtn uses to open the login dialog.
    /// </summary>
    public GameObject loginDialog;
    public LanguageSelect languageSelect;
    /// <summary>
    /// Filled from the book list response in getBookListAPI. onAssetBundleDownloaded looks books up
    /// here, so the "master" bundle is only requested after this data has loaded.
    /// </summary>
    public BookShelfData bookShelfData;
    private static OneSignal.NotificationOpened notificationOpenedCallback;
    private static OneSignal.NotificationReceived notificationReceivedCallback;
    private static WarningDialogHandler.WhateverType retryCallback;
    private static WarningDialogHandler.WhateverType tokenCallback;
    
    /// <summary>
    /// Blocks repeated taps on the EULA OK button: eulaOKBtn sets it and returns early while it is
    /// set. Each failing server step clears it again.
    /// </summary>
    public bool isLoadingAPI = false;
    
    /// <summary>
    /// True when no user id has been stored yet, which means getAccountAPI has never succeeded on
    /// this device. It chooses between the language picker and the stored language, and between the
    /// default first book and the resume logic.
    /// </summary>
    public bool IsFirstOpen { get; private set; }

    
    void Start()
    {
        // The stored user id defaults to an empty string when absent, so a missing key and an
        // empty value both count as a first open.
        if(string.IsNullOrEmpty(GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_USER_ID_KEY, string.Empty)))
        {
            IsFirstOpen = true;
        }
        else
        {
            IsFirstOpen = false;
        }
        
        // If the SDK is already initialized, for example when SplashScene is loaded again after a
        // maintenance notice, only the app activation event is sent.
        if (!FB.IsInitialized)
        {
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            FB.ActivateApp();
        }
        
        Application.targetFrameRate = 60;
        // Must run before the flow below, because later steps report progress to
        // LoadingSceneHandler and start scene loads through it.
        LoadingSceneHandler.initData();

        // On a first open the server flow waits for the player to pick a language. The chosen code
        // is stored before onCompleteFadeInAnimation runs, so every request already sends it.
        if (IsFirstOpen)
        {
            languageSelect.Open(lan =>
            {
                PlayerPrefs.SetString(GameData.GAME_DATA_LANGUAGE_KEY, lan);
                GameData.GameLanguageCode = lan;
                onCompleteFadeInAnimation();
            });
        }
        else
        {
            // A missing language key falls back to "en". Writing the value back makes sure the key
            // exists for later reads.
            GameData.GameLanguageCode = PlayerPrefs.GetString(GameData.GAME_DATA_LANGUAGE_KEY, "en");
            PlayerPrefs.SetString(GameData.GAME_DATA_LANGUAGE_KEY, GameData.GameLanguageCode);
            // On this path the server flow starts at once, before the OneSignal and AppsFlyer
            // setup below.
            onCompleteFadeInAnimation();
        }
        
        // Registers the static handlers for opened and received notifications. With the
        // Notification in-focus option, notifications are still shown while the app is in the
        // foreground.
        OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID")
            .HandleNotificationOpened(HandleNotificationOpened)
            .HandleNotificationReceived(HandleNotificationReceived)
            .EndInit();
        OneSignal.inFocusDisplayType =
            OneSignal.OSInFocusDisplayOption.Notification;
        
        AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
        AppsFlyer.setAppID("YOUR_APPSFLYER_APP_ID");
        AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY", "AppsFlyerTrackerCallbacks");
    }
    
    void OnEnable()
    {
        // The three download events feed the handlers below. They are removed in OnDisable, and
        // also early in onAssetBundleDownloaded once the gameplay scene starts loading.
        EventCenterExtension.AddObserver(this, EventNames.AssetBundleDownloaded, onAssetBundleDownloaded);
        EventCenterExtension.AddObserver(this, EventNames.AssetBundleDownloading, onAssetBundleDownloading);
        EventCenterExtension.AddObserver(this, EventNames.AssetBundleDownloadError, onAssetBundleDownloadError);
    }

    void OnDisable()
    {
        EventCenterExtension.RemoveObserver(this, EventNames.AssetBundleDownloaded, onAssetBundleDownloaded);
        EventCenterExtension.RemoveObserver(this, EventNames.AssetBundleDownloading, onAssetBundleDownloading);
        EventCenterExtension.RemoveObserver(this, EventNames.AssetBundleDownloadError, onAssetBundleDownloadError);
    }
    
    /// <summary>
    /// arg1 is the bundle name and arg2 the progress, which is unboxed as a float. Only the
    /// "master" bundle moves the loading bar.
    /// </summary>
    private void onAssetBundleDownloading(object arg1, object arg2)
    {
        if((arg1 as string).Equals("master"))
        {
            LoadingSceneHandler.SetLoadingPercentage((float)arg2);
        }
    }
    
    /// <summary>
    /// Handles two separate arrivals. When "master" arrives it picks a book and requests that
    /// book's bundle. When a bundle whose name matches the chosen book arrives, it starts
    /// GamePlayScene. The first branch also covers the case where no book is chosen and the shelf
    /// loads instead.
    /// </summary>
    private void onAssetBundleDownloaded(object sender, object e)
    {
        if((e as string).Equals("master"))
        {
            if(IsFirstOpen == true)
            {
                //First Open
                Debug.Log("First Open");
                int bookId;
                // First-open starting book by language: "pt" opens book 1001, while "en" and any
                // other code open book 1, always at chapter 1.
                switch (GameData.GameLanguageCode)
                {
                    case "en":
                        bookId = 1;
                        break;
                    case "pt":
                        bookId = 1001;
                        break;
                    default:
                        bookId = 1;
                        break;
                }
                int chapterId = 1;
                GameData.bookMasterData = bookShelfData.TryFindBook(bookId);
                GameData.selectedChapterID = chapterId;
                
                // Loading the book's bundle later raises another downloaded event, and that event
                // is what reaches the GamePlayScene branch below.
                if (GameData.bookMasterData != null)
                {
                    AssetBundleManager.Instance.LoadAssetBundle(GameData.bookMasterData.bundle_name);
                }
                else
                {
                    Debug.LogError("Book not found, abort resume");
                    loadBookShelf();
                }
            }
            else if(GameData.instance.NeedToResume())
            {
                // Reads the last saved book and chapter, with "-1" stored as the default.
                // int.TryParse leaves 0 in the out variable when a value does not parse.
                string resumeBook = GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_CURRENT_BOOK_KEY, "-1");
                string resumeChapter = GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_CURRENT_CHAPTER_KEY, "-1");

                int resumeBookID = -1;
                int resumeChapterID = -1;
            
                int.TryParse(resumeBook, out resumeBookID);
                int.TryParse(resumeChapter, out resumeChapterID);
                
                GameData.bookMasterData = bookShelfData.TryFindBook(resumeBookID);
                GameData.selectedChapterID = resumeChapterID;

                // Takes the last status row for this book and chapter, since a later row wins over
                // an earlier one. The null check inside the lambda keeps the lookup from running
                // against a missing book.
                var bsd = GameData.accountData.bookStatusData.FindLast((x)=>{
                    return GameData.bookMasterData != null
                        && (x.book_id == GameData.bookMasterData.book_id) 
                        && (x.chapter_id == resumeChapterID);});
                
                // Resumes only when the book exists, a status row exists, and the chapter is not
                // completed (is_completed_chapter of 0 or less). For example, a row with
                // is_completed_chapter = 1 sends the player to the shelf instead.
                if (GameData.bookMasterData != null && bsd != null && bsd.is_completed_chapter <= 0)
                {
                    AssetBundleManager.Instance.LoadAssetBundle(GameData.bookMasterData.bundle_name);
                }
                else
                {
                    Debug.LogError("Book not found, abort resume");
                    loadBookShelf();
                }
                
                // Runs whether or not the resume succeeded, so the next launch does not try to
                // resume again.
                GameData.instance.UnmarkForResume();
            }
            else
            {
                loadBookShelf();
            }
        }
        
        // Runs for every downloaded event. It only matches after a book has been chosen and that
        // book's own bundle has arrived.
        if(GameData.bookMasterData != null && (e as string).Equals(GameData.bookMasterData.bundle_name))
        {
            // The observers are removed before the scene load starts, so later download events
            // cannot start GamePlayScene a second time or reroute the flow.
            EventCenterExtension.RemoveObserver(this, EventNames.AssetBundleDownloaded, onAssetBundleDownloaded);
            EventCenterExtension.RemoveObserver(this, EventNames.AssetBundleDownloading, onAssetBundleDownloading);
            EventCenterExtension.RemoveObserver(this, EventNames.AssetBundleDownloadError, onAssetBundleDownloadError);

            StartCoroutine(LoadingSceneHandler.StartLoadingScene("GamePlayScene"));
        }
    }
    
    /// <summary>
    /// Only a failed "master" download gets a dialog. Its retry requests "master" again, which
    /// restarts the same event path.
    /// </summary>
    private void onAssetBundleDownloadError(object sender, object e)
    {
        if((e as string).Equals("master"))
        {   
            GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().createWarningDialog("Failed to connect server",
                "Please try again later", delegate
                {
                    AssetBundleManager.Instance.LoadAssetBundle("master");
                });
            print("postUrlData =="+"false");
        }
    }
    /// <summary>
    /// Entry point of the server flow. Start calls it directly, or after language selection on a
    /// first open.
    /// </summary>
    public void onCompleteFadeInAnimation()
    {
        initServerData();
    }
    
    private void initServerData()
    {
        // When the EULA has not been accepted, checkEULA opens the dialog and the flow continues
        // later from eulaOKBtn.
        if(checkEULA() == true)
        {
            forceUpgradeAPI();
        }
    }

    /// <summary>
    /// Sends the language, platform and app version, then decides among four outcomes: force an
    /// upgrade, show maintenance, open the shelf in editor mode, or continue to getTokenAPI.
    /// </summary>
    private void forceUpgradeAPI()
    {
        // Passes itself to the connectivity check, and stops here when the check returns false.
        if (GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().isConnectingToInternet(forceUpgradeAPI) == false)
        {
            return;
        }
        WWWForm form = new WWWForm();
        form.AddField("language_code", GameData.GameLanguageCode);
        form.AddField("platform_type", Utils.getDeviceType());
        form.AddField("app_version", Application.version);
        URLHandler.getInstance().postUrlData(GameData.getGameServerURL() + "/LoveGame/force_upgrade_api.php", form, delegate (string isDone)
        {
            // A reply counts as successful only when it is non-empty and contains no "error"
            // substring anywhere in the text.
            if (isDone.Length > 0 && !isDone.Contains("error"))
            {
                print("postUrlData ==" + isDone);
                // Starts loading MainScene with the argument 80 before the reply is parsed,
                // whatever the outcome below.
                StartCoroutine(LoadingSceneHandler.multiTaskLoadingScene("MainScene", 80));
                GameData.forceUpgradeData = JsonUtility.FromJson<ForceUpgradeAPI>(isDone);

                var fuad = GameData.forceUpgradeData;
                // Starts from the Android version, which is kept on platforms that are neither
                // Android nor iPhone, such as the editor.
                string forceUpgradeVersion = fuad.aos_version;
                if (Application.platform == RuntimePlatform.Android)
                {
                    forceUpgradeVersion = fuad.aos_version;
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    forceUpgradeVersion = fuad.ios_version;
                }
                // Compares at most three numeric parts in order, and the first part that differs
                // decides. For example, server "1.2.10" against app "1.2.9" equals on 1 and 2,
                // then 10 > 9 forces an upgrade. If the server sends "1.3" and the app is "1.3.5",
                // only two parts are compared, they are equal, and no upgrade is forced.
                string[] fuv = forceUpgradeVersion.Split(char.Parse("."));
                string[] gav = Application.version.Split(char.Parse("."));

                bool isForceUpgrade = false;
                for (int idx = 0; idx < 3 && idx < fuv.Length && idx < gav.Length; idx++)
                {
                    int fui = int.Parse(fuv[idx]);
                    int gai = int.Parse(gav[idx]);
                    if (fui != gai)
                    {
                        isForceUpgrade = (fui > gai);
                        break;
                    }
                }
                
                if(isForceUpgrade)
                {
                    // The dialog's action opens the store page, and the flow does not continue.
                    GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_upgrade_title"), LocalizationManager.instance.GetLocalizedValue("common_upgrade_msg"), loadStoreURL);
                }
                else if(fuad.is_maintenance)
                {
                    // The maintenance dialog reloads SplashScene when confirmed, which runs the
                    // whole flow again from Start.
                    GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>()
                        .warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_tokenError_title"),
                            fuad.maintenance_message,
                            () =>
                            {
                                LoadingSceneHandler.instance.StartCoroutine(LoadingSceneHandler.StartLoadingScene(
                                    "SplashScene"));
                            });
                }
                else
                {
                    // In editor mode the token, account and book list requests are skipped and the
                    // shelf opens directly.
                    if(GameData.getInstance().getIsEditorMode())
                    {
                        loadBookShelf();
                        return;
                    }
                    getTokenAPI();
                }
            }
            else
            {
                GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().createWarningDialog(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), isDone, forceUpgradeAPI);
                print("postUrlData ==" + "false");
            }
        });
        Debug.Log("ForceUPDATE DONE!");
    }
  
    /// <summary>
    /// Gets a session token for the later requests. Before moving on to getAccountAPI, it may first
    /// upload local progress.
    /// </summary>
    public  void getTokenAPI()
    {
        if (GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().isConnectingToInternet(getTokenAPI) == false)
        {
            return;
        }
        WWWForm form = new WWWForm();
        form.AddField("device_id", string.Empty);
        form.AddField("app_version", Application.version);
        form.AddField("platform_type", Utils.getDeviceType());
        form.AddField("language_code", GameData.GameLanguageCode);
        URLHandler.getInstance().postUrlData(GameData.getGameServerURL() + "/LoveGame/get_token_api.php", form, delegate (string isDone)
        {
            if (isDone.Length > 0 && !isDone.Contains("error"))
            {
                print("getTokenAPI postUrlData received");
                GetTokenAPI getTokenAPIData = JsonUtility.FromJson<GetTokenAPI>(isDone);
                // The reply can parse and still fail: any result_code other than "200" shows the
                // code in a retry dialog.
                if (getTokenAPIData.result_code.Equals("200"))
                {
                    GameData.myToken = getTokenAPIData.token;
                    // Progress is synced when the sync flag is anything but "true", including when
                    // the key is absent, which defaults to empty here. getAccountAPI then runs
                    // only if the sync reports "200", and no other outcome is handled here.
                    if (!GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_SEND_ROW_DATA_TO_SERVER_KEY, string.Empty).Equals("true"))
                    {
                        GameData.getInstance().SyncCurrentProgressToServer(delegate (API_UpdateBookStatus.Response data)
                        {
                            if (data.result_code.Equals("200"))
                            {
                                getAccountAPI();
                            }
                        });
                    }
                    else
                    {
                        getAccountAPI();
                    }
                }
                else
                {
                    GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().createWarningDialog(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), getTokenAPIData.result_code.ToString(), getTokenAPI);
                    isLoadingAPI = false;
                }
            }
            else
            {
                GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().createWarningDialog(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), isDone, getTokenAPI);
                isLoadingAPI = false;
                print("postUrlData ==" + "false");
            }
        });
    }
 
    /// <summary>
    /// Sends the stored user, Facebook and Twitter ids together with the token. On success it
    /// stores the returned account, replays server progress into GameData and the local prefs, then
    /// calls getGameConfigAPI.
    /// </summary>
    public void getAccountAPI()
    {
        if (GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().isConnectingToInternet(getAccountAPI) == false)
        {
            return;
        }
        WWWForm form = new WWWForm();
        Debug.Log("send user_id==="+GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_USER_ID_KEY, string.Empty));
        form.AddField("user_id", string.Empty + GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_USER_ID_KEY, string.Empty));
        form.AddField("device_id", string.Empty);
        form.AddField("facebook_id", string.Empty + GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_FACEBOOK_ID_KEY, string.Empty));
        form.AddField("twitter_id", string.Empty + GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_TWITTER_ID_KEY, string.Empty));
        form.AddField("token", GameData.myToken);
        form.AddField("app_version", Application.version);
        form.AddField("platform_type", Utils.getDeviceType());
        form.AddField("language_code", GameData.GameLanguageCode);
        URLHandler.getInstance().postUrlData(GameData.getGameServerURL() + "/LoveGame/get_account_api.php", form, delegate (string isDone)
        {
            if (isDone.Length > 0 && !isDone.Contains("error"))
            {
                print("getAccountAPI postUrlData ==" + isDone);
                GameData.accountData = JsonUtility.FromJson<GetAccountAPI>(isDone);
                // Saving the returned user id is what makes IsFirstOpen false on later launches.
                GamePlayerPrefs.saveCustomPlayerData(GameData.GAME_DATA_USER_ID_KEY, string.Empty + GameData.accountData.user_id);
                GamePlayerPrefs.saveCustomPlayerData(GameData.GAME_DATA_FACEBOOK_ID_KEY, string.Empty + GameData.accountData.facebook_id);
                GamePlayerPrefs.saveCustomPlayerData(GameData.GAME_DATA_TWITTER_ID_KEY, string.Empty + GameData.accountData.twitter_id);
                Debug.Log("is_pay_user : " + GameData.accountData.is_pay_user);

                GameData.nextFreeKeyTime = System.DateTime.Parse (GameData.accountData.free_key_date);
                GameData.getInstance().initCurrencyData();

                // Each dependency pair is written straight into PlayerPrefs, with the server's key
                // used as the pref key.
                for (int x = 0; x < GameData.accountData.bookDependencyData.Count; x++)
                {
                    string dependency_key = GameData.accountData.bookDependencyData[x].dependency_key;
                    string dependency_value = GameData.accountData.bookDependencyData[x].dependency_value;
                    PlayerPrefs.SetString(dependency_key, dependency_value);
                }

                // Groups the flat status rows by book: each row is appended to the first entry
                // with the same book_id, or a new entry is created for it. For example, rows (book
                // 5, ch 1), (book 5, ch 2) and (book 7, ch 1) on an empty list give two entries,
                // book 5 with two chapters and book 7 with one. Entries already in
                // userBookListData are kept and extended.
                for (int x = 0; x < GameData.accountData.bookStatusData.Count; x++)
                {
                    bool isFound = false;
                    for (int i = 0; i < GameData.userBookListData.Count; i++)
                    {
                        if (GameData.userBookListData[i].book_id == GameData.accountData.bookStatusData[x].book_id)
                        {
                            UserBookStatusCategoryData tmp = new UserBookStatusCategoryData();
                            // category_id holds the chapter id of the row.
                            tmp.category_id = GameData.accountData.bookStatusData[x].chapter_id;
                            tmp.chapter_index = GameData.accountData.bookStatusData[x].chapter_index;
                            tmp.complete_count = GameData.accountData.bookStatusData[x].complete_count;
                            tmp.reset_count = GameData.accountData.bookStatusData[x].reset_count;
                            tmp.is_completed_chapter = GameData.accountData.bookStatusData[x].is_completed_chapter;
                            tmp.game_name = GameData.accountData.bookStatusData[x].game_name;
                            tmp.game_face_id = GameData.accountData.bookStatusData[x].game_face_id;
                            tmp.game_hair_id = GameData.accountData.bookStatusData[x].game_hair_id;
                            tmp.game_outfit_id = GameData.accountData.bookStatusData[x].game_outfit_id;
                            GameData.userBookListData[i].book_status_category_data.Add(tmp);
                            isFound = true;
                            break;
                        }
                    }
                    if (isFound == false)
                    {
                        BookListData tmp1 = new BookListData();
                        tmp1.book_status_category_data = new List<UserBookStatusCategoryData>();
                        tmp1.book_id = GameData.accountData.bookStatusData[x].book_id;
                        UserBookStatusCategoryData tmp = new UserBookStatusCategoryData();
                        tmp.category_id = GameData.accountData.bookStatusData[x].chapter_id;
                        tmp.chapter_index = GameData.accountData.bookStatusData[x].chapter_index;
                        tmp.complete_count = GameData.accountData.bookStatusData[x].complete_count;
                        tmp.reset_count = GameData.accountData.bookStatusData[x].reset_count;
                        tmp.is_completed_chapter = GameData.accountData.bookStatusData[x].is_completed_chapter;
                        tmp.game_name = GameData.accountData.bookStatusData[x].game_name;
                        tmp.game_face_id = GameData.accountData.bookStatusData[x].game_face_id;
                        tmp.game_hair_id = GameData.accountData.bookStatusData[x].game_hair_id;
                        tmp.game_outfit_id = GameData.accountData.bookStatusData[x].game_outfit_id;
                        tmp1.book_status_category_data.Add(tmp);
                        GameData.userBookListData.Add(tmp1);
                    }
                }

                for (int x = 0; x < GameData.userBookListData.Count; x++)
                {
                    for (int i = 0; i < GameData.userBookListData[x].book_status_category_data.Count; i++)
                    {
                        // This read defaults to "true" when the key is absent, while getTokenAPI
                        // defaults the same key to empty. So with no key, rows are written here
                        // and a sync also runs there.
                        string isSendRowDataToServer = GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_SEND_ROW_DATA_TO_SERVER_KEY, "true");
                        if (isSendRowDataToServer.Equals("true"))
                        {
                            // Writes the chapter's row index under a key of the form "book_" +
                            // book id + "_chapter_" + chapter id + "_" +
                            // GAME_DATA_CHAPTER_CURRECT_ROW_KEY.
                            GamePlayerPrefs.saveCustomPlayerData("book_" + GameData.userBookListData[x].book_id + "_chapter_" + GameData.userBookListData[x].book_status_category_data[i].category_id + "_" + GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, string.Empty + GameData.userBookListData[x].book_status_category_data[i].chapter_index);
                            // Character data comes only from each book's first chapter entry.
                            // Empty strings are skipped, so they never overwrite a saved name or
                            // look.
                            if (i == 0)
                            {
                                string game_name = GameData.userBookListData[x].book_status_category_data[i].game_name;
                                string game_face_id = GameData.userBookListData[x].book_status_category_data[i].game_face_id;
                                string game_hair_id = GameData.userBookListData[x].book_status_category_data[i].game_hair_id;
                                string game_outfit_id = GameData.userBookListData[x].book_status_category_data[i].game_outfit_id;
                                if (!string.IsNullOrEmpty(game_name))
                                {
                                    GamePlayerPrefs.saveCustomPlayerData("book_" + GameData.userBookListData[x].book_id + "_" + GameData.GET_PLAYER_NAME_KEY, game_name);
                                }
                                if (!string.IsNullOrEmpty(game_face_id))
                                {
                                    GamePlayerPrefs.saveCustomPlayerData("book_" + GameData.userBookListData[x].book_id + "_" + GameData.CHOOSE_CHAR_FACE_KEY, game_face_id);
                                }
                                if (!string.IsNullOrEmpty(game_hair_id))
                                {
                                    GamePlayerPrefs.saveCustomPlayerData("book_" + GameData.userBookListData[x].book_id + "_" + GameData.CHOOSE_CHAR_HAIR_KEY, game_hair_id);
                                }
                                if (!string.IsNullOrEmpty(game_outfit_id))
                                {
                                    GamePlayerPrefs.saveCustomPlayerData("book_" + GameData.userBookListData[x].book_id + "_" + GameData.CHOOSE_CHAR_OUTFIT_KEY, game_outfit_id);
                                }
                            }
                        }
                    }
                }

                getGameConfigAPI();
            }
            else
            {
                GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().createWarningDialog(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), isDone, getAccountAPI);
                isLoadingAPI = false;
                print("postUrlData ==" + "false");
            }
        });
    }

    /// <summary>
    /// Stores the game config and the two chapter reward amounts, then continues to getBookListAPI.
    /// </summary>
    public void getGameConfigAPI()
    {
        if (GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().isConnectingToInternet(getGameConfigAPI) == false)
        {
            return;
        }
        WWWForm form = new WWWForm();
        form.AddField("user_id", string.Empty + GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_USER_ID_KEY, string.Empty));
        form.AddField("token", GameData.myToken);
        form.AddField("app_version", Application.version);
        form.AddField("platform_type", Utils.getDeviceType());
        form.AddField("language_code", GameData.GameLanguageCode);
        URLHandler.getInstance().postUrlData(GameData.getGameServerURL() + "/LoveGame/game_config_api.php", form, delegate (string isDone)
        {
            if (isDone.Length > 0 && !isDone.Contains("error"))
            {
                print("getGameConfigAPI postUrlData ==" + isDone);
                GameData.gameConfig = JsonUtility.FromJson<GameConfigAPI>(isDone);
                GameData.chapterCompleteReward = GameData.gameConfig.chapter_reward_diamons;
                GameData.chapterCompleteExtraReward = GameData.gameConfig.extra_reward_diamonds;

                getBookListAPI();
            }
            else
            {
                GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().createWarningDialog(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), isDone, getGameConfigAPI);
                isLoadingAPI = false;
                print("postUrlData ==" + "false");
            }
        });
    }
    /// <summary>
    /// Final server step: loads the book list into bookShelfData, then requests the "master"
    /// bundle. The rest of the flow goes on in onAssetBundleDownloaded.
    /// </summary>
    public void getBookListAPI()
    {
        if (GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().isConnectingToInternet(getBookListAPI) == false)
        {
            return;
        }
        WWWForm form = new WWWForm();
        form.AddField("user_id", string.Empty + GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_USER_ID_KEY, string.Empty));
        form.AddField("token", GameData.myToken);
        form.AddField("app_version", Application.version);
        form.AddField("platform_type", Utils.getDeviceType());
        form.AddField("language_code", GameData.GameLanguageCode);
        URLHandler.getInstance().postUrlData(GameData.getGameServerURL() + "/LoveGame/get_book_list_api.php", form, delegate (string isDone)
        {
            if (isDone.Length > 0 && !isDone.Contains("error"))
            {
                print("getBookListAPI postUrlData ==" + isDone);
                bookShelfData.LoadJson(isDone);
                AssetBundleManager.Instance.LoadAssetBundle("master");
            }
            else
            {
                GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().createWarningDialog(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), isDone, getBookListAPI);
                isLoadingAPI = false;
                print("postUrlData ==" + "false");
            }
        });
    }

    /// <summary>
    /// Called from the force-upgrade dialog. Android opens its store page, and every other platform
    /// opens the iOS one.
    /// </summary>
    private void loadStoreURL()
    {
        Firebase.Analytics.FirebaseAnalytics.LogEvent("force_upgrade_btn");

        if (Application.platform == RuntimePlatform.Android)
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=lovegame.forgirls.highschool.kissme");
        }
        else
        {
            Application.OpenURL("itms-apps://itunes.apple.com/app/id1324481206");
        }
    }

    #region EULA
    /// <summary>
    /// Any stored value other than exactly "false" counts as accepted. A missing key defaults to
    /// "false", which opens the dialog and returns false.
    /// </summary>
    private bool checkEULA()
    {
        bool isEulaAccepted = false;
        string isAccept = PlayerPrefs.GetString(GameData.GAME_DATA_ACCEPT_EULA_KEY, "false");
        if (isAccept.Equals("false"))
        {
            eulaDialog.SetActive(true);
            eulaDialog.GetComponent<WarningDialogHandler>().eulaDialogOpen();
            isEulaAccepted = false;
        }
        else
        {
            isEulaAccepted = true;
        }
        return isEulaAccepted;
    }
    /// <summary>
    /// Continues the flow after the EULA. When the first-time login flag is still "false", the
    /// login dialog opens, and fbLoginBtn or fbLaterBtn carries on from there. Otherwise it goes
    /// straight to forceUpgradeAPI.
    /// </summary>
    public void eulaOKBtn()
    {
        if (isLoadingAPI) return;
        isLoadingAPI = true;
        Firebase.Analytics.FirebaseAnalytics.LogEvent("eula_accept_btn");
        GameObject.Find("DialogCanvas/eulaDialog").GetComponent<WarningDialogHandler>().closeAnimation();
        PlayerPrefs.SetString(GameData.GAME_DATA_ACCEPT_EULA_KEY, "true");
        string isFirstTimeFacebookLogin = PlayerPrefs.GetString(GameData.GAME_DATA_FIRSY_TIME_FACEBOOK_LOGIN_KEY, "false");
        if (isFirstTimeFacebookLogin.Equals("false"))
        {
            loginDialog.GetComponent<WarningDialogHandler>().loginDialogOpen();
        }
        else
        {
            forceUpgradeAPI();
        }
    }
    #endregion

    #region LOGIN_FACEBOOK_DIALOG
    public void fbLoginBtn()
    {
        // The flag is set before the login result is known, so the login dialog is not offered
        // again on later launches even if this login fails.
        PlayerPrefs.SetString(GameData.GAME_DATA_FIRSY_TIME_FACEBOOK_LOGIN_KEY, "true");
        List<string> perms = new List<string>() { "public_profile", "email","user_friends" };
        FB.LogInWithReadPermissions(perms, AuthCallback);
        Firebase.Analytics.FirebaseAnalytics.LogEvent("login_fb_btn");
    }
    
    /// <summary>
    /// Skips login and continues the flow. It sets the same flag as fbLoginBtn, so the dialog is
    /// not shown again.
    /// </summary>
    public void fbLaterBtn()
    {
        GameObject.Find("DialogCanvas/loginDialog").GetComponent<WarningDialogHandler>().closeAnimation();
        PlayerPrefs.SetString(GameData.GAME_DATA_FIRSY_TIME_FACEBOOK_LOGIN_KEY, "true");
        Firebase.Analytics.FirebaseAnalytics.LogEvent("login_later_btn");
        forceUpgradeAPI();
    }
    #endregion
    /// <summary>
    /// Loads MainScene with the argument 100. The callback hides three parts of the loading UI when
    /// a loading handler exists, then lets the scene activate and makes it the active scene.
    /// </summary>
    public void loadBookShelf()
    {
        string scene = "MainScene";
        StartCoroutine(LoadingSceneHandler.multiTaskLoadingScene(scene, 100, delegate (AsyncOperation op)
        {
            if (LoadingSceneHandler.instance != null)
            {
                LoadingSceneHandler.instance.transform.Find("progressText").gameObject.SetActive(false);
                LoadingSceneHandler.instance.transform.Find("loadingBarMask").gameObject.SetActive(false);
                LoadingSceneHandler.instance.transform.Find("progressbarBG").gameObject.SetActive(false);

            }
            op.allowSceneActivation = true;
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(scene));
        }));
    }

    /// <summary>
    /// Closes the EULA dialog and loads MainScene directly, without any server step.
    /// </summary>
    public void acceptEULAAndLoadNextLevel()
    {
        eulaDialog.GetComponent<WarningDialogHandler>().closeAnimation();
        StartCoroutine(LoadingSceneHandler.multiTaskLoadingScene("MainScene", 100));
    }


    /// <summary>
    /// Static, so it can be registered with OneSignal without an instance. It logs the stored book,
    /// chapter and notification index, each defaulting to "-1". For example, book 3, chapter 2 and
    /// notification 1 log the parameter "book_3" with the value "2_1".
    /// </summary>
    private static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
        string dataBook = GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_CURRENT_BOOK_KEY, "-1");
        string dataChapter = GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_CURRENT_CHAPTER_KEY, "-1");
        string dataNoti = GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_NOTIFICATION_INDEX_KEY, "-1");
        Firebase.Analytics.FirebaseAnalytics.LogEvent("unity_click_notification", "book_" + dataBook, dataChapter + "_" + dataNoti);
    }

    /// <summary>
    /// Only prints the body and display type, and does not change game state.
    /// </summary>
    private static void HandleNotificationReceived(OSNotification notification)
    {
        OSNotificationPayload payload = notification.payload;
        string message = payload.body;

        print("GameControllerExample:HandleNotificationReceived: " + message);
        print("displayType: " + notification.displayType);
    }

    #region FACEBOOK
    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            // Signal an app activation App Event
            FB.ActivateApp();
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        }
        else
        {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }
    /// <summary>
    /// On a successful login it stores the Facebook user id, which getAccountAPI sends later, then
    /// continues to forceUpgradeAPI. On failure or cancel it shows the login dialog again so the
    /// player can choose once more.
    /// </summary>
    private void AuthCallback(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            // AccessToken class will have session details
            GameObject.Find("DialogCanvas/loginDialog").GetComponent<Animator>().Play("DismissDialog");
            var aToken = Facebook.Unity.AccessToken.CurrentAccessToken;
            Debug.Log(aToken.UserId);
            GamePlayerPrefs.saveCustomPlayerData(GameData.GAME_DATA_FACEBOOK_ID_KEY, aToken.UserId);
            forceUpgradeAPI();
        }
        else
        {
            GameObject.Find("DialogCanvas/loginDialog").GetComponent<Animator>().Play("ShowDialog");
            Debug.Log("User cancelled login");
        }
    }
    #endregion
}
/// <summary>
/// One chapter's progress and character choices for a book, built from account status rows in
/// getAccountAPI. category_id holds the chapter id, and is_completed_chapter above 0 means the
/// chapter is done.
/// </summary>
[System.Serializable]
public class UserBookStatusCategoryData
{
    [SerializeField]
    public int category_id;
    [SerializeField]
    public int chapter_index;
    [SerializeField]
    public int complete_count;
    [SerializeField]
    public int reset_count;
    [SerializeField]
    public int is_completed_chapter;
    [SerializeField]
    public string game_name;
    [SerializeField]
    public string game_face_id;
    [SerializeField]
    public string game_hair_id;
    [SerializeField]
    public string game_outfit_id;
}
