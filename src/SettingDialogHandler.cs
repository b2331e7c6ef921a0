/*
 * Drives the settings dialog: it shows the saved sound, music and Facebook states from player
 * prefs, toggles them, and opens or closes through Animator states. A static instance is set in
 * Awake and cleared in OnDestroy. While enabled, it closes on the back button or when another
 * sender raises OpenedSystemDialog. Facebook login stores the user id and reloads the splash
 * scene. Logout polls until the SDK reports no session. sendFBIDToServer posts the ids and resets
 * the Facebook state on any non-success reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Firebase.Analytics;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class SettingDialogHandler : CommonDialogHandler
{
    /// <summary>
    /// Holds the latest instance to run Awake; getInstance logs an error but still returns null
    /// when there is none.
    /// </summary>
    public static SettingDialogHandler instance;
    private GameObject bgmBtn;
    private GameObject soundEffectBtn;
    private Animator settingDialogAnim;
    private bool isLoading = false;
    public bool isShowingDialog = false;
    UnityEngine.Object[] dialogSpriteSheet;
    bool isLoginFB = false;

    public static SettingDialogHandler getInstance() {
		if (instance == null) {
			Debug.LogError ("SettingDialogHandler Instance not instantiate!");
		}
		return instance;
	}

	/// <summary>
	/// A second instance logs an error and then replaces the first as the static reference.
	/// </summary>
	void Awake() {
		if (instance != null) {
            Debug.LogError("There are two instance of SettingDialogHandler!");
        }
		instance = this;
	}

    void OnDestroy() {
        instance = null;
    }

    void Start() {
        settingDialogAnim = GetComponent<Animator>();
        // Loads every asset under this Resources path, and the sprite indices 9 to 12 used below
        // index into this array. The toggle and login methods read these fields, so Start must
        // have run before they are called.
        dialogSpriteSheet = Resources.LoadAll("Images/UI/dalog-con");
        bgmBtn = GameObject.Find("bgmActiveBtn");
        soundEffectBtn = GameObject.Find("soundActiveBtn");

        if (GameData.accountData != null) {
            GameObject.Find("settingUserID/idText").GetComponent<TMP_Text>().text =  "" + GameData.accountData.user_id;
        }

        // A missing key defaults to "true", so sound starts on. Only the exact string "true"
        // counts as on, and any other saved value shows sprite 10.
        string savedSetting = GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_PLAY_SOUND_KEY, "true");
        if (savedSetting.Equals("true")) {
            // turn on
            soundEffectBtn.GetComponent<Image>().sprite = (Sprite) dialogSpriteSheet[11];
        } else {
            // turn off
            soundEffectBtn.GetComponent<Image>().sprite = (Sprite) dialogSpriteSheet[10];
        }

        savedSetting = GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_PLAY_MUSIC_KEY, "true");
        if (savedSetting.Equals("true")) {
            // turn on
            bgmBtn.GetComponent<Image>().sprite = (Sprite) dialogSpriteSheet[11];
        } else {
            // turn off
            bgmBtn.GetComponent<Image>().sprite = (Sprite) dialogSpriteSheet[10];
        }

        // An empty stored id shows the login label and hides the logout icon. That branch also
        // writes the empty id back.
        string facebookId = GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_FACEBOOK_ID_KEY, "");
        if (!facebookId.Equals(string.Empty)) {
            GameObject.Find("settingFBButton").GetComponent<Image>().sprite = (Sprite) dialogSpriteSheet[12];
            GameObject.Find("logoutIcon").GetComponent<CanvasGroup>().alpha = 1;
            GameObject.Find("settingFBButton").transform.Find("fbStatusText").gameObject.GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("common_setting_fbSignoutBtn");
        }
        else {
            GamePlayerPrefs.saveCustomPlayerData(GameData.GAME_DATA_FACEBOOK_ID_KEY, string.Empty);
            GameObject.Find("settingFBButton").GetComponent<Image>().sprite = (Sprite) dialogSpriteSheet[9];
            GameObject.Find("settingFBButton").transform.Find("fbStatusText").gameObject.GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("common_setting_fbLoginBtn");
            GameObject.Find("logoutIcon").GetComponent<CanvasGroup>().alpha = 0;
        }

        localizationString();
    }

    private void OnEnable()
    {
        // These subscriptions are paired with the removals in OnDisable, so a disabled dialog
        // reacts to neither event.
        EventCenterExtension.AddObserver(this, EventNames.BackButtonPressed, onBackButtonPressed);
        EventCenterExtension.AddObserver(this, EventNames.OpenedSystemDialog, onOpenedSystemDialog);
    }

    private void OnDisable()
    {
        EventCenterExtension.RemoveObserver(this, EventNames.BackButtonPressed, onBackButtonPressed);
        EventCenterExtension.RemoveObserver(this, EventNames.OpenedSystemDialog, onOpenedSystemDialog);
    }

    private void onBackButtonPressed(object sender, object e)
    {
        settingDialogExitBtn();
    }

    /// <summary>
    /// settingDialogOpen raises this event with itself as the sender, so the dialog ignores its own
    /// announcement and closes only for other senders.
    /// </summary>
    private void onOpenedSystemDialog(object sender, object e)
    {
        if (sender != this)
        {
            settingDialogExitBtn();
        }
    }

    /// <summary>
    /// Toggles the sound flag: it reads the saved value, saves the opposite string and swaps the
    /// sprite to match (10 for off, 11 for on).
    /// </summary>
    public void turnOnSoundEffect() {
        string savedSetting = GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_PLAY_SOUND_KEY, "true");
        if (savedSetting.Equals("true")) {
            // turn off
            soundEffectBtn.GetComponent<Image>().sprite = (Sprite) dialogSpriteSheet[10];
            GamePlayerPrefs.saveCustomPlayerData(GameData.GAME_DATA_PLAY_SOUND_KEY, "false");
        } else {
            // turn on
            soundEffectBtn.GetComponent<Image>().sprite = (Sprite) dialogSpriteSheet[11];
            GamePlayerPrefs.saveCustomPlayerData(GameData.GAME_DATA_PLAY_SOUND_KEY, "true");
        }
    }

    /// <summary>
    /// Toggles the music flag the same way. After saving, it calls updateBGMusicStatus on the
    /// handler of the object named BGMusic.
    /// </summary>
    public void turnOnMusic() {
        string savedSetting = GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_PLAY_MUSIC_KEY, "true");
        if (savedSetting.Equals("true")) {
            // turn off
            bgmBtn.GetComponent<Image>().sprite = (Sprite) dialogSpriteSheet[10];
            GamePlayerPrefs.saveCustomPlayerData(GameData.GAME_DATA_PLAY_MUSIC_KEY, "false");
			GameObject.Find("BGMusic").GetComponent<BGMusicHandler>().updateBGMusicStatus();
        } else {
            // turn on
            bgmBtn.GetComponent<Image>().sprite = (Sprite) dialogSpriteSheet[11];
            GamePlayerPrefs.saveCustomPlayerData(GameData.GAME_DATA_PLAY_MUSIC_KEY, "true");
			GameObject.Find("BGMusic").GetComponent<BGMusicHandler>().updateBGMusicStatus();
        }
    }

    /// <summary>
    /// Refuses while the dialog is already shown. In GamePlayScene it also refuses while the
    /// complete or reward dialog is showing.
    /// </summary>
    public void settingDialogOpen() {
        if (this.isShowingDialog) {
            return;
        }

        if ( SceneManager.GetActiveScene().name.Equals( "GamePlayScene" ) ) {
            if ( CompleteDialogHandler.getInstance().isShowDialog || RewardDialogHandler.getInstance().isShowDialog ) {
                // cant open
                return;
            }
        }

        if ( this.isShowingDialog ) {
            return;
        }

        FirebaseAnalytics.LogEvent("setting_btn");

        // Raised before the flag is set, with this as the sender, so the handler in
        // onOpenedSystemDialog does not close the dialog being opened.
        EventCenterExtension.RaiseEvent(this, EventNames.OpenedSystemDialog, null);

        isShowingDialog = true;
        settingDialogAnim.Play("ShowDialog");
    }

    /// <summary>
    /// Does nothing when the dialog is not shown, so repeated back presses or open events are
    /// harmless. ClosedSystemDialog is raised only on a real close.
    /// </summary>
    public void settingDialogExitBtn() {
        if (!this.isShowingDialog) {
            return;
        }

        settingDialogAnim.Play("DismissDialog");
        isShowingDialog = false;

        EventCenterExtension.RaiseEvent(this, EventNames.ClosedSystemDialog, null);
    }

    public void settingHelpBtn() {
        Application.OpenURL("https://support.example/help/");
        FirebaseAnalytics.LogEvent("setting_help_btn");
    }

    /// <summary>
    /// An empty stored id or a missing SDK session starts a login with three read permissions, and
    /// the result arrives in AuthCallback. Otherwise the session is logged out and a coroutine
    /// waits for the SDK to confirm it.
    /// </summary>
    public void settingFBLoginButton() {
        string facebookId = GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_FACEBOOK_ID_KEY, "");
        if (facebookId.Equals(string.Empty) || !FB.IsLoggedIn) {
            FirebaseAnalytics.LogEvent("facebook_login");
            List<string> perms = new List<string>() { "public_profile", "email", "user_friends" };
            FB.LogInWithReadPermissions(perms, AuthCallback);
        }
        else if (FB.IsLoggedIn) {
            FirebaseAnalytics.LogEvent("facebook_logout");
            isLoginFB = false;
            // logout
            FB.LogOut();

            StartCoroutine(CheckForSuccussfulLogout());
        }
    }

    /// <summary>
    /// Acts only when the SDK reports a session, so a cancelled or failed login leaves the stored
    /// id and the button unchanged. On success it stores the token's UserId, switches the button to
    /// its sign-out look and reloads the splash scene.
    /// </summary>
    void AuthCallback (ILoginResult result) {
        if (FB.IsLoggedIn) {
            var aToken = Facebook.Unity.AccessToken.CurrentAccessToken;
            GamePlayerPrefs.saveCustomPlayerData(GameData.GAME_DATA_FACEBOOK_ID_KEY, aToken.UserId);
            GameObject.Find("settingFBButton").GetComponent<Image>().sprite = (Sprite) dialogSpriteSheet[12];
            GameObject.Find("logoutIcon").GetComponent<CanvasGroup>().alpha = 1;
            GameObject.Find("settingFBButton").transform.Find("fbStatusText").gameObject.GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("common_setting_fbSignoutBtn");
            isLoginFB = true;
            StartCoroutine (LoadingSceneHandler.StartLoadingScene ("SplashScene"));
        }
    }

    /// <summary>
    /// Checks connectivity through the warning dialog, passing this method as the callback, and
    /// returns early when that check fails. It then shows the connecting indicator, which only the
    /// failure branch below hides again.
    /// </summary>
    public void sendFBIDToServer() {
        if (!GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().isConnectingToInternet(sendFBIDToServer)) {
            return;
        }

        StartCoroutine(LoadingSceneHandler.showConnectingToServer(true));

        WWWForm form = new WWWForm();
        // fb_id is sent only after AuthCallback has set isLoginFB. After a logout the flag is
        // false and the field is left out.
        if (isLoginFB) {
            form.AddField("fb_id", GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_FACEBOOK_ID_KEY, string.Empty));
        }
        form.AddField("user_id", "" + GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_USER_ID_KEY, string.Empty));
        form.AddField("language_code", GameData.GameLanguageCode);
        form.AddField("platform_type", Utils.getDeviceType());
        form.AddField("app_version", Application.version);
        form.AddField("token", GameData.myToken);

        // Any reply containing "error" or "maintenance" stays unparsed.
        URLHandler.getInstance().postUrlData( "https://" + GameData.GAME_SERVER_URL + "/LoveGame/update_user_facebook_api.php", form, (isDone) => {
            // Only replies that are not empty and contain neither "error" nor "maintenance" are
            // parsed; the others keep the default result code and reach the failure branch below.
            CommonAPI apiResult = new CommonAPI();
            if (isDone.Length > 0 && !isDone.Contains("error") && !isDone.Contains("maintenance")) {
                Debug.Log("postUrlData ==" + isDone);
                apiResult = JsonUtility.FromJson<CommonAPI>(isDone);
            }
            // Success needs both result code "200" and isLoginFB. A "200" reply after a logout
            // therefore still takes the else branch and clears the stored Facebook id.
            if (apiResult.result_code.Equals("200") && isLoginFB) {
                StartCoroutine (LoadingSceneHandler.StartLoadingScene ("SplashScene"));
            }
            else {
                // A reply containing "token error" or "maintenance" also shows a warning whose
                // callback reloads the splash scene. Every failure then hides the indicator and
                // resets the Facebook button to its login look.
                if (isDone.Contains("token error")) {
                    GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_tokenError_title"), LocalizationManager.instance.GetLocalizedValue("common_tokenError_msg"), () => {
                        LoadingSceneHandler.instance.StartCoroutine(LoadingSceneHandler.StartLoadingScene( "SplashScene" ));
                    });
                }
                else if (isDone.Contains("maintenance")) {
                    GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_tokenError_title"), GameData.forceUpgradeData.maintenance_message, () => {
                        LoadingSceneHandler.instance.StartCoroutine(LoadingSceneHandler.StartLoadingScene( "SplashScene" ));
                    });
                }
                StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
                GamePlayerPrefs.saveCustomPlayerData(GameData.GAME_DATA_FACEBOOK_ID_KEY, string.Empty);
                GameObject.Find("settingFBButton").GetComponent<Image>().sprite = (Sprite) dialogSpriteSheet[9];
                GameObject.Find("settingFBButton").transform.Find("fbStatusText").gameObject.GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("common_setting_fbLoginBtn");
                GameObject.Find("logoutIcon").GetComponent<CanvasGroup>().alpha = 0;
            }
        });
    }

    /// <summary>
    /// Fills the dialog labels with localized text looked up by key. The help label is a legacy
    /// Text, while the others are TMP_Text.
    /// </summary>
    public void localizationString() {
        GameObject.Find("settingTitle").GetComponent<TMP_Text>().text = LocalizationManager.instance.GetLocalizedValue("common_setting_title");
        GameObject.Find("userIDText").GetComponent<TMP_Text>().text = LocalizationManager.instance.GetLocalizedValue("common_setting_id");
        GameObject.Find("bgmText").GetComponent<TMP_Text>().text = LocalizationManager.instance.GetLocalizedValue("common_setting_bgm");
        GameObject.Find("soundEffectText").GetComponent<TMP_Text>().text = LocalizationManager.instance.GetLocalizedValue("common_setting_sound");
        GameObject.Find("helpText").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("common_setting_helpBtn");
    }

    private IEnumerator CheckForSuccussfulLogout() {
        // 當確認是否登出成功
        if (FB.IsLoggedIn) {
            // Polls every 0.1 seconds by starting a fresh copy of this coroutine and ending the
            // current one. The stored id and the button are reset only once FB.IsLoggedIn turns
            // false.
            yield return new WaitForSeconds(.1f);
            StartCoroutine(CheckForSuccussfulLogout());
        }
        else {
            GamePlayerPrefs.saveCustomPlayerData(GameData.GAME_DATA_FACEBOOK_ID_KEY, string.Empty);
            GameObject.Find("settingFBButton").GetComponent<Image>().sprite = (Sprite) dialogSpriteSheet[9];
            GameObject.Find("settingFBButton").transform.Find("fbStatusText").gameObject.GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("common_setting_fbLoginBtn");
            GameObject.Find("logoutIcon").GetComponent<CanvasGroup>().alpha = 0;
        }
    }
}
