/*
 * Runs the top bar that shows key and gem counts and turns home, Escape, settings and shop presses
 * into events or dialogs. Over the event bus, the first system dialog opened pauses the game and
 * closing the last one reported unpauses it, both raised at end of frame. GamePaused and
 * GameUnpaused swap the home icon and, in GamePlayScene, fade the chapter label and backgrounds.
 * OpenedPopup and ClosedPopup events set IsOpenedPopup, which makes the buttons close the popup or
 * ignore input. disabledInteraction blocks the buttons during IAP purchases and while
 * ConfirmAdsDialog is open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Firebase.Analytics;

public class CurrencyBarHandler : MonoBehaviour
{
    /// <summary>
    /// One shared bar; Awake overwrites it with the newest instance and logs an error if one was
    /// already set.
    /// </summary>
    public static CurrencyBarHandler instance;
    public Sprite sprite_HomeBtn;
    public Sprite sprite_BackBtn;
    public Sprite sprite_HomeBarBG;
    public Sprite sprite_BackBarBG;

    [SerializeField]
    private TMP_Text keyText;
    [SerializeField]
    private TMP_Text keyTimerText;
    [SerializeField]
    private TMP_Text gemText;
    [SerializeField]
    private Image homeBtnImage;
    [SerializeField]
    private TMP_Text chapterText;
    [SerializeField]
    private Image homeBGImage;
    [SerializeField]
    private Image barBGImage;

    private bool _isPaused;
    public bool IsPaused
    {
        get { return _isPaused; }
        private set { _isPaused = value; }
    }
    private bool _isOpenedPopup;
    public bool IsOpenedPopup
    {
        get { return _isOpenedPopup; }
        private set { _isOpenedPopup = value; }
    }
    [SerializeField, ReadOnly] private bool disabledInteraction = false; // Prohibit all interaction with the currencybar

    /// <summary>
    /// Sender of the latest opened-dialog and opened-popup event; only a close event from that same
    /// sender clears it.
    /// </summary>
    private object lastOpenedSystemDialog;
    private object lastOpenedPopup;

    /// <summary>
    /// When no bar exists this logs an error and still returns null, so callers get null.
    /// </summary>
    public static CurrencyBarHandler GetInstance()
    {
        if (instance == null)
        {
            Debug.LogError("CurrencyBar Instance not instantiate!");
        }

        return instance;
    }

    private void Awake()
    {
        if (instance != null)
        {
            Debug.LogError("There are two instance of CurrencyBar!");
        }
        instance = this;
    }

    private void OnDestroy()
    {
        // Clears the static reference so GetInstance logs an error instead of handing back a
        // destroyed bar; a newer bar that has taken over stays.
        if (instance == this) instance = null;
    }

    // Start is called before the first frame update
    void Start()
    {
        //Run time find Objs
        keyText = keyText == null ? GameObject.Find("keyText").GetComponent<TMP_Text>() : keyText;
        gemText = gemText == null ? GameObject.Find("gemText").GetComponent<TMP_Text>() : gemText;
        homeBtnImage = homeBtnImage == null ? transform.Find("homeBtn").GetComponent<Image>() : homeBtnImage;
        // Chapter text and background images are looked up only in GamePlayScene; changeHomeBtn
        // touches them only in that scene.
        if (SceneManager.GetActiveScene().name.Equals("GamePlayScene"))
        {
            chapterText = chapterText == null ? transform.Find("chapterText").GetComponent<TMP_Text>() : chapterText;
            homeBGImage = homeBGImage == null ? transform.Find("homeBG").GetComponent<Image>() : homeBGImage;
            barBGImage = barBGImage == null ? transform.Find("barBG").GetComponent<Image>() : barBGImage;
        }

        updateCurrencyBarValue();
        specialScreenUI();
    }

    // Update is called once per frame
    void Update()
    {
        // Escape goes through homeBtn, so it gets the same popup and interaction checks as the
        // on-screen button.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            homeBtn();
        }
    }

    void OnEnable()
    {
        // Each observer here is removed in OnDisable, so a disabled bar receives none of these
        // events.
        this.AddObserver(onCurrencyUpdated, EventNames.CurrencyValueUpdated);
        this.AddObserver(onOpenedSystemDialog, EventNames.OpenedSystemDialog);
        this.AddObserver(onClosedSystemDialog, EventNames.ClosedSystemDialog);
        this.AddObserver(onIAPPurchaseStart, EventNames.IAPPurchaseStart);
        this.AddObserver(onIAPPurchaseEnd, EventNames.IAPPurchaseEnd);
        this.AddObserver(onOpenedPopup, EventNames.OpenedPopup);
        this.AddObserver(onClosedPopup, EventNames.ClosedPopup);
        this.AddObserver(onGamePaused, EventNames.GamePaused);
        this.AddObserver(onGameUnpaused, EventNames.GameUnpaused);

        // Chapter 5 shows as "Ch 5"; an id of 0 or less leaves the text unchanged.
        if (chapterText != null && GameData.selectedChapterID > 0) chapterText.text = "Ch " + GameData.selectedChapterID;
    }

    void OnDisable()
    {
        this.RemoveObserver(onCurrencyUpdated, EventNames.CurrencyValueUpdated);
        this.RemoveObserver(onOpenedSystemDialog, EventNames.OpenedSystemDialog);
        this.RemoveObserver(onClosedSystemDialog, EventNames.ClosedSystemDialog);
        this.RemoveObserver(onIAPPurchaseStart, EventNames.IAPPurchaseStart);
        this.RemoveObserver(onIAPPurchaseEnd, EventNames.IAPPurchaseEnd);
        this.RemoveObserver(onOpenedPopup, EventNames.OpenedPopup);
        this.RemoveObserver(onClosedPopup, EventNames.ClosedPopup);
        this.RemoveObserver(onGamePaused, EventNames.GamePaused);
        this.RemoveObserver(onGameUnpaused, EventNames.GameUnpaused);
    }

    private void onCurrencyUpdated(object sender, object e)
    {
        updateCurrencyBarValue();
    }

    private void onOpenedSystemDialog(object sender, object e)
    {
        // With dialogs A then B opened, only A's open pauses and B becomes the tracked sender;
        // closing A does nothing, while closing B unpauses and clears it.
        if (lastOpenedSystemDialog == null) // Only pause game on first system dialog
        {
            StartCoroutine(doPauseGame());
        }

        lastOpenedSystemDialog = sender;
    }

    private void onClosedSystemDialog(object sender, object e)
    {
        if (sender == lastOpenedSystemDialog)
        {
            StartCoroutine(doUnpauseGame());

            lastOpenedSystemDialog = null;
        }
    }

    private void onIAPPurchaseEnd(object sender, object e)
    {
        EnableInteraction();
    }

    private void onIAPPurchaseStart(object sender, object e)
    {
        DisableInteraction();
    }

    private void onGamePaused(object sender, object e)
    {
        // The guard makes repeated GamePaused events harmless, so changeHomeBtn's fades run once
        // per real change of state.
        if (_isPaused) return;

        _isPaused = true;

        changeHomeBtn();
    }

    private void onGameUnpaused(object sender, object e)
    {
        if (!_isPaused) return;

        _isPaused = false;

        changeHomeBtn();
    }

    private void onOpenedPopup(object sender, object arg)
    {
        // Same rule as for system dialogs: the first open sets the flag, and only a close from the
        // last sender clears it.
        if (lastOpenedPopup == null) IsOpenedPopup = true;

        lastOpenedPopup = sender;
    }

    private void onClosedPopup(object sender, object arg)
    {
        if (sender == lastOpenedPopup)
        {
            IsOpenedPopup = false;

            lastOpenedPopup = null;
        }
    }

    public void UpdateKeyTimer()
    {
        // The timer shows only while keys are below the free-key maximum. Example: 3725 seconds
        // gives 3725/3600 = 1 h, 125/60 = 2 m and 125%60 = 5 s, shown as "1h2m5s" without padding.
        if (GameData.gameConfig != null && GameData.getInstance().getUserKey() < (GameData.gameConfig.max_free_key_count))
        {
            keyTimerText.gameObject.SetActive(true);
            int hours = (int)(GameData.keyCountDownTimeInSecond / 3600);
            int minutes = (int)((GameData.keyCountDownTimeInSecond % 3600) / 60);
            int seconds = (int)((GameData.keyCountDownTimeInSecond % 3600) % 60);
            string timer = string.Empty;
            timer += string.Format("{0:D}h", hours);
            timer += string.Format("{0:D}m", minutes);
            timer += string.Format("{0:D}s", seconds);

            keyTimerText.text = timer;
        }
        else
        {
            keyTimerText.gameObject.SetActive(false);
        }
    }

    void changeHomeBtn()
    {
        Scene currentScene = SceneManager.GetActiveScene();

        if (homeBtnImage != null)
        {
            homeBtnImage.DOKill(false);
            // The sprite is swapped while the button is fully faded out, with a 0.2 s fade each
            // way.
            homeBtnImage.DOFade(0, 0.2f).OnComplete(() =>
            {
                homeBtnImage.sprite = _isPaused ? sprite_BackBtn : sprite_HomeBtn;
                homeBtnImage.SetNativeSize();

                //Center the homeBtn
                Vector2 spritePivot = homeBtnImage.sprite.pivot;
                // The pivot becomes the sprite's own pivot as a 0..1 fraction of the image's pixel
                // size; a pivot of (50,40) in a 100x80 image gives (0.5,0.5).
                Vector2 imageSize = homeBtnImage.rectTransform.sizeDelta * homeBtnImage.pixelsPerUnit;
                Vector2 pivotCenter = new Vector2(spritePivot.x / imageSize.x, spritePivot.y / imageSize.y);
                homeBtnImage.rectTransform.pivot = pivotCenter;

                homeBtnImage.DOFade(1, 0.2f);
            });
        }

        if (currentScene.name.Equals("GamePlayScene"))
        {
            chapterText.gameObject.SetActive(true);
            chapterText.DOKill(false);
            // Objects are switched on first so the fade shows; on pause, OnComplete switches them
            // off once they reach alpha 0.
            chapterText.DOFade(_isPaused ? 0 : 1, 0.4f).OnComplete(() =>
            {
                chapterText.gameObject.SetActive(!_isPaused);
            });

            homeBGImage.gameObject.SetActive(true);
            homeBGImage.DOKill(false);
            homeBGImage.DOFade(_isPaused ? 0 : 1, 0.4f).OnComplete(() =>
            {
                homeBGImage.gameObject.SetActive(!_isPaused);
            });

            barBGImage.DOKill(false);
            barBGImage.sprite = _isPaused ? sprite_BackBarBG : sprite_HomeBarBG;
            // Fill restarts at 0 and runs to 1 over 0.4 s, revealing the newly set bar sprite.
            barBGImage.fillAmount = 0;
            barBGImage.DOFillAmount(1, 0.4f);
        }
    }

    IEnumerator doPauseGame()
    {
        // The pause event is held until the end of the current frame instead of being raised
        // inside the dialog's own event handler.
        yield return new WaitForEndOfFrame();

        this.RaiseEvent(EventNames.GamePaused);
    }

    IEnumerator doUnpauseGame()
    {
        yield return new WaitForEndOfFrame();

        this.RaiseEvent(EventNames.GameUnpaused);
    }

    #region button func
    public void iapBtn()
    {
        if (disabledInteraction) return;
        // The shop is also blocked while a popup is open or the reward dialog is showing.
        if (IsOpenedPopup) return;
        if (RewardDialogHandler.getInstance() != null && RewardDialogHandler.getInstance().isShowDialog)
            return;
        FirebaseAnalytics.LogEvent("iap_btn");
        IAPDialogHandler iapDialogHandle = IAPDialogHandler.getInstance();
        if (iapDialogHandle != null)
        {
            IAPDialogHandler.getInstance().ShowIAPDialog();
        }

    }

    public void homeBtn()
    {
        if (disabledInteraction) return;
        // With a popup open, back closes that popup if it is a PopupDialog and does not raise
        // BackButtonPressed.
        if (IsOpenedPopup)
        {
            if (lastOpenedPopup is PopupDialog)
            {
                (lastOpenedPopup as PopupDialog).ClosePopup();
            }

            return;
        }
        this.RaiseEvent(EventNames.BackButtonPressed);
    }

    public void SettingBtnOnPress()
    {
        if (disabledInteraction) return;
        if (IsOpenedPopup) return;

        // Settings is requested by type, and the handler for SettingDialog opens it.
        this.RaiseEvent(EventNames.RequestSystemDialog, typeof(SettingDialog));
    }

    /// <summary>
    /// Sets the shown key count directly, bypassing GameData; the next CurrencyValueUpdated event
    /// overwrites it.
    /// </summary>
    public void ForceSetKeyDisplay(int amount)
    {
        keyText.text = amount.ToString();
    }
    #endregion

    public void updateCurrencyBarValue()
    {
        // Without a GameData instance the texts keep their previous values.
        if (GameData.instance != null)
        {
            keyText.text = string.Empty + GameData.getInstance().getUserKey();
            gemText.text = string.Empty + GameData.getInstance().getUserGem();
        }
    }

    public void DisableInteraction()
    {
        this.disabledInteraction = true;
    }

    public void EnableInteraction()
    {
        this.disabledInteraction = false;
    }

    #region Custom

    public void gamePlayShowIAPDialog()
    {
        iapBtn();
    }
    #endregion

    
    private void specialScreenUI()
    {
    }
}
