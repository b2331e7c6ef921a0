/*
 * A settings dialog that grows open and shrinks closed with a scale tween, flips sound-effect and
 * music flags kept as strings in PlayerPrefs, opens a help page, and logs the player into or out
 * of Facebook. Button sprites and labels are refreshed from the stored values every time the
 * dialog opens and after each toggle. Facebook login hands its result to AuthCallback, which
 * reloads the splash scene on success. Logout polls the SDK in a coroutine and refreshes the
 * button once the SDK reports logged out. A connecting overlay is shown while either action is
 * pending.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using Facebook.Unity;
using System.Collections.Generic;
using Firebase.Analytics;

public class SettingDialog : SystemDialog {
    
    public Image BGMBtn;
    public Image SFXBtn;
    public TMP_Text IDText;
    public TMP_Text FacebookBtnText;
    public Image FacebookBtn;
    public GameObject logoutIconObj;

    [SerializeField] Sprite sprite_BGMOn;
    [SerializeField] Sprite sprite_BGMOff;
    [SerializeField] Sprite sprite_SFXOn;
    [SerializeField] Sprite sprite_SFXOff;
    [SerializeField] Sprite sprite_FacebookLogin;
    [SerializeField] Sprite sprite_FacebookLogout;
    [SerializeField] float animationLength = 0.3f;
    Vector3 vector3Zero = Vector3.zero;
    Vector3 vector3One = Vector3.one;
   
    /// <summary>
    /// True only when both a non-empty Facebook ID is saved in custom player data and the SDK
    /// reports a login; either one alone gives false.
    /// </summary>
    private bool isLoggedInFacebook {
        get {
            string facebook = GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_FACEBOOK_ID_KEY, string.Empty);
            return !facebook.Equals(string.Empty) && FB.IsLoggedIn;
        }
    }
    public bool isShowSettingDialog { get; private set; }

    public override void OpenDialog() {
        // Opening again while already shown does nothing, so the tween is not restarted and the
        // analytics event is not logged twice.
        if (isShowSettingDialog) {
            return;
        }
        FirebaseAnalytics.LogEvent("setting_btn");
        IDText.text = GameData.accountData.user_id;
        updateSFXBtnSprite();
        updateBGMBtnSprite();
        updateFacebookBtnSprite();


        // The dialog starts at scale zero and ignores taps until the grow tween completes, so
        // nothing on a half-grown dialog can be pressed.
        transform.localScale = vector3Zero;
        canvasGroup.alpha = 1;
        canvasGroup.blocksRaycasts = false;

        // Killing running tweens first keeps a pending close tween from firing its OnComplete and
        // setting alpha to 0 after the dialog has opened.
        transform.DOKill();
        transform.DOScale(vector3One, animationLength)
            .OnComplete(() => {
                canvasGroup.blocksRaycasts = true;
            });
        
        isShowSettingDialog = true;
        base.OpenDialog();
    }
    public override void CloseDialog() {
        // Taps are blocked at once, but alpha drops to 0 only after the shrink finishes, so the
        // dialog stays visible while it shrinks.
        canvasGroup.blocksRaycasts = false;
        transform.DOKill();
        transform.DOScale(vector3Zero, animationLength)
            .OnComplete(() => {
                canvasGroup.alpha = 0;
            });

        isShowSettingDialog = false;
        base.CloseDialog();
    }
	public void ToggleSFX() {
        // Flags are saved as "true" or "false". bool.ToString gives "True", so ToLower is needed
        // to match Equals("true"). A missing key counts as on, and any other stored text counts as
        // off.
        bool value = PlayerPrefs.GetString(GameData.GAME_DATA_PLAY_SOUND_KEY, "true").Equals("true");
		value = !value;
        PlayerPrefs.SetString(GameData.GAME_DATA_PLAY_SOUND_KEY, value.ToString().ToLower());
        updateSFXBtnSprite();
    }

    public void ToggleBGM() {
        bool value = PlayerPrefs.GetString(GameData.GAME_DATA_PLAY_MUSIC_KEY, "true").Equals("true");
        value = !value;
        PlayerPrefs.SetString(GameData.GAME_DATA_PLAY_MUSIC_KEY, value.ToString().ToLower());
        // Only the music toggle tells the background music handler; the sound-effect flag is just
        // saved.
        BGMusicHandler.Instance.updateBGMusicStatus();
        updateBGMBtnSprite();
    }

    public void ShowHelp() {
        Application.OpenURL("https://help.game-studio.example/");
        FirebaseAnalytics.LogEvent("setting_help_btn");
    }
    public void LoginoutFacebook() {
        Debug.Log("isLoggedInFacebook"+isLoggedInFacebook);
        if (isLoggedInFacebook) {
            DoFacebookLogout();
        }
        else {
            DoFacebookLogin();
        }
    }
    void DoFacebookLogin() {
        // If the warning dialog reports no connection, the method stops here and passes itself to
        // that check.
        if (!GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().isConnectingToInternet(DoFacebookLogin)) {
            return;
        }

        FirebaseAnalytics.LogEvent("facebook_login");
        // This overlay is hidden again in AuthCallback.
        StartCoroutine(LoadingSceneHandler.showConnectingToServer(true));

        var perms = new List<string>() { "public_profile", "email", "user_friends" };
        FB.LogInWithReadPermissions(perms, AuthCallback);
    }
    void DoFacebookLogout() {
        if (!GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().isConnectingToInternet(DoFacebookLogout)) {
            return;
        }

        FirebaseAnalytics.LogEvent("facebook_logout");
        StartCoroutine(LoadingSceneHandler.showConnectingToServer(true));

        FB.LogOut();

        StartCoroutine(CheckForSuccussfulLogout());
    }

    void updateSFXBtnSprite() {
        bool value = PlayerPrefs.GetString(GameData.GAME_DATA_PLAY_SOUND_KEY, "true").Equals("true");
        SFXBtn.sprite = value ? sprite_SFXOn : sprite_SFXOff;
    }
    void updateBGMBtnSprite() {
        bool value = PlayerPrefs.GetString(GameData.GAME_DATA_PLAY_MUSIC_KEY, "true").Equals("true");
        BGMBtn.sprite = value ? sprite_BGMOn : sprite_BGMOff;
    }
    void updateFacebookBtnSprite() {
        if (isLoggedInFacebook) {
            FacebookBtn.sprite = sprite_FacebookLogout;
            FacebookBtnText.text = LocalizationManager.instance.GetLocalizedValue("common_setting_fbSignoutBtn"); ;
            logoutIconObj.SetActive(true);
        }
        else {
            // Being logged out also clears the saved Facebook ID, so opening the dialog resets a
            // stale ID.
            GamePlayerPrefs.saveCustomPlayerData(GameData.GAME_DATA_FACEBOOK_ID_KEY, string.Empty);
            FacebookBtn.sprite = sprite_FacebookLogin;
            FacebookBtnText.text = LocalizationManager.instance.GetLocalizedValue("common_setting_fbLoginBtn"); ;
            logoutIconObj.SetActive(false);
        }
    }

    void AuthCallback(ILoginResult result) {
        // The overlay is hidden whatever the result. If login did not succeed, nothing is saved
        // and the button stays unchanged.
        StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
        if (FB.IsLoggedIn) {
            AccessToken aToken = AccessToken.CurrentAccessToken;
            PlayerPrefs.SetString(GameData.GAME_DATA_FACEBOOK_ID_KEY, aToken.UserId);
            GamePlayerPrefs.saveCustomPlayerData(GameData.GAME_DATA_SEND_ROW_DATA_TO_SERVER_KEY, "true");
            StartCoroutine(LoadingSceneHandler.StartLoadingScene("SplashScene"));
        }
    }
    IEnumerator CheckForSuccussfulLogout() {
        // Checks once per frame with no timeout, so the overlay stays up until the SDK reports the
        // logout.
        while (FB.IsLoggedIn) {
            yield return null;
        }
        GamePlayerPrefs.saveCustomPlayerData(GameData.GAME_DATA_FACEBOOK_ID_KEY, string.Empty);
        StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
        updateFacebookBtnSprite();
    }
   
}
