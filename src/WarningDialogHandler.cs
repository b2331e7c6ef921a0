/*
 * Shows the game's modal dialogs (warning, login, EULA, two-button function and reset-chapter) by
 * filling text fields at fixed child paths and playing the "ShowDialog" animator state. Opening a
 * dialog fades in a backdrop CanvasGroup that blocks raycasts and disables the currency bar.
 * Closing fades the backdrop out over 0.5 s and restores both once the fade ends. Button callbacks
 * are stored in the delegate fields. They run either from the press handlers or, for dialogs built
 * from prefabs, from coroutines on the handler that created them. dialogCount decides whether a
 * close really fades the backdrop.
 */
using Firebase.Analytics;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class WarningDialogHandler : MonoBehaviour
{
    /// <summary>
    /// Parameterless callback type used for every button and close action in this class.
    /// </summary>
    public delegate void WhateverType();

    protected WhateverType positiveAction;
    protected WhateverType negativeAction;
    protected WhateverType closeDialogAction;

    /// <summary>
    /// Within this class it is only set to 0 or 1, or decremented. A close fades the backdrop only
    /// when it is 1 or less. For example, with 2, the first bgImageFadeOut() just drops it to 1,
    /// and the second fades out and leaves 0.
    /// </summary>
    public int dialogCount;
    /// <summary>
    /// Backdrop behind warning, EULA and reset dialogs; it must carry a CanvasGroup, which the fade
    /// methods read.
    /// </summary>
    public GameObject dialogBGObj;
    /// <summary>
    /// Separate backdrop faded by the function-dialog path and its button coroutines, not by
    /// bgImageFadeIn.
    /// </summary>
    public GameObject systemDialogBGObj;
    string dialogType;
    Animator dialogAnim;

    void Awake()
    {
        dialogAnim = GetComponent<Animator>();

        // If no backdrop was assigned, the first of two scene paths that exists is used. If
        // neither exists, the field stays null.
        if (dialogBGObj == null)
        {
            if (GameObject.Find("CommonUICanvas/commonUIBG") != null)
            {
                dialogBGObj = GameObject.Find("CommonUICanvas/commonUIBG");
            }
            else if (GameObject.Find("DialogCanvas/dialogBG") != null)
            {
                dialogBGObj = GameObject.Find("DialogCanvas/dialogBG");
            }
        }

        dialogCount = 0;
    }

    /// <summary>
    /// Both child paths must exist under this object, since the Find results are used without a
    /// null check.
    /// </summary>
    public void updateDialogInfo(string titleText, string descText)
    {
        transform.Find("warningMessageBox/titleMessage").GetComponent<TMP_Text>().text = titleText;
        transform.Find("warningMessageBox/descriptionMessage").GetComponent<TMP_Text>().text = descText;
    }

    public void warningDialogOpen(string titleText, string descText)
    {
        warningDialogOpen(titleText, descText, null);
    }

    /// <summary>
    /// The action is stored as positiveAction and runs only when OnPositiveButtonPress is invoked.
    /// </summary>
    public void warningDialogOpen(string titleText, string descText, WhateverType action)
    {
        positiveAction = action;
        bgImageFadeIn();

        updateDialogInfo(titleText, descText);
        dialogAnim.Play("ShowDialog");
    }

    public void OnPositiveButtonPress()
    {
        if (positiveAction != null)
        {
            positiveAction();
        }
    }

    public void OnNegativeButtonPress()
    {
        if (negativeAction != null)
        {
            negativeAction();
        }
    }

    public void closeAnimation()
    {
        // The backdrop is faded through the scene's "WarningDialog" handler, so that handler's
        // dialogCount is the one decremented, not this one's.
        GameObject.Find("WarningDialog").GetComponent<WarningDialogHandler>().bgImageFadeOut();
        dialogAnim.Play("DismissDialog");
    }

    public void loginDialogOpen()
    {
        // The login dialog uses its own handler's backdrop and fades it directly, without touching
        // dialogCount or killing earlier tweens.
        CanvasGroup dialogBG = GameObject.Find("DialogCanvas/loginDialog").GetComponent<WarningDialogHandler>().dialogBGObj.GetComponent<CanvasGroup>();
        dialogBG.gameObject.SetActive(true);
        dialogBG.DOFade(1, 0.5f);
        dialogBG.blocksRaycasts = true;
        gameObject.transform.Find("loginMessageBox/titleMessage").GetComponent<TMP_Text>().text = LocalizationManager.instance.GetLocalizedValue("splash_fbLogin_title");
        gameObject.transform.Find("loginMessageBox/descriptionMessage").GetComponent<TMP_Text>().text = LocalizationManager.instance.GetLocalizedValue("splash_fbLogin_msg");
        gameObject.transform.Find("loginDialogLoginButton/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("splash_fbLogin_loginBtn");
        gameObject.transform.Find("loginDialogLaterButton/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("splash_fbLogin_laterBtn");
        GameObject.Find("DialogCanvas/loginDialog").GetComponent<Animator>().Play("ShowDialog");
    }

    public void eulaDialogOpen()
    {
        dialogAnim = GetComponent<Animator>();
        bgImageFadeIn();
        gameObject.transform.Find("eulaMessageBox/titleMessage").GetComponent<TMP_Text>().text = LocalizationManager.instance.GetLocalizedValue("splash_eula_title");
        gameObject.transform.Find("eulaMessageBox/descriptionMessage").GetComponent<TMP_Text>().text = LocalizationManager.instance.GetLocalizedValue("splash_eula_msg");
        gameObject.transform.Find("eulaDialogAcceptButton/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("splash_eula_acceptBtn");
        gameObject.transform.Find("eulaDialogReadButton/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("splash_eula_readBtn");
        dialogAnim.Play("ShowDialog");
    }

    public void readEULA()
    {
        FirebaseAnalytics.LogEvent("eula_read_btn");
        Application.OpenURL("https://storygame.example/eula/");
    }

    public void acceptEULA()
    {
        // The EULA acceptance is stored as the string "true" under the GameData key, and the
        // dialog is dismissed without fading the backdrop.
        PlayerPrefs.SetString(GameData.GAME_DATA_ACCEPT_EULA_KEY, "true");
        dialogAnim.Play("DismissDialog");
    }

    /// <summary>
    /// 打開dialog
    /// </summary>
    public void createWarningDialog(string titleText, string descText, WhateverType action)
    {
        // The prefab is loaded from Resources and then cloned, so each call adds a new dialog
        // object under DialogCanvas.
        GameObject warningDialog = (GameObject)Resources.Load("Prefabs/CommonPrefab/warningDialogObj", typeof(GameObject));

        GameObject dialogObj = Instantiate(warningDialog, warningDialog.transform.position, Quaternion.identity);
        dialogObj.transform.SetParent(GameObject.Find("DialogCanvas").transform);
        // Zeroing the local position after parenting centers the clone on the canvas, whatever the
        // prefab's saved position was.
        dialogObj.transform.localPosition = Vector3.zero;

        // The callback is kept on this handler, not on the clone. The OK listener starts
        // clickNewWarningDialogOKBtn on this handler, which reads this field.
        positiveAction = action;
        bgImageFadeIn();

        dialogObj.GetComponent<WarningDialogHandler>().updateDialogInfo(titleText, descText);
        Animator dialogAnim = dialogObj.GetComponent<Animator>();
        dialogAnim.GetComponent<Animator>().Play("ShowDialog");

        dialogObj.transform.Find("warningDialogOKButton").gameObject.GetComponent<Button>().onClick.AddListener(delegate { StartCoroutine(clickNewWarningDialogOKBtn()); });
        return;
    }

    public GameObject createFunctionDialog(string titleText, string descText, WhateverType negativeBtnAction, WhateverType positiveBtnAction, string negativeBtnText, string positiveBtnText)
    {
        // "" + text turns a null label into an empty string instead of passing null to the Text
        // component.
        GameObject dialogObj = createFunctionDialog(titleText, descText, negativeBtnAction, positiveBtnAction);
        dialogObj.transform.Find("functionDialogPositiveButton/Text").GetComponent<Text>().text = "" + positiveBtnText;
        dialogObj.transform.Find("functionDialogNegativeButton/Text").GetComponent<Text>().text = "" + negativeBtnText;

        return dialogObj;

    }

    public GameObject createFunctionDialog(string titleText, string descText, WhateverType negativeBtnAction, WhateverType positiveBtnAction)
    {
        dialogType = "funcDialog";
        GameObject functionDialog = (GameObject)Resources.Load("Prefabs/CommonPrefab/functionDialogObj", typeof(GameObject));

        GameObject dialogObj = Instantiate(functionDialog, functionDialog.transform.position, Quaternion.identity);
        dialogObj.transform.SetParent(GameObject.Find("DialogCanvas").transform);
        dialogObj.transform.localPosition = Vector3.zero;

        negativeAction = negativeBtnAction;
        positiveAction = positiveBtnAction;
        CanvasGroup dialogBG = systemDialogBGObj.GetComponent<CanvasGroup>();
        systemDialogBGObj.SetActive(true);
        // Kill with complete=false stops any running fade on this CanvasGroup without firing its
        // OnComplete. This keeps an earlier fade-out from clearing blocksRaycasts after this
        // fade-in starts.
        DOTween.Kill(dialogBG, false);
        dialogBG.DOFade(1, 0.5f);
        dialogBG.blocksRaycasts = true;

        // Re-enabled by either button coroutine once the system backdrop has faded out.
        if (CurrencyBarHandler.instance != null)
        {
            CurrencyBarHandler.instance.DisableInteraction();
        }

        dialogObj.GetComponent<WarningDialogHandler>().updateDialogInfo(titleText, descText);
        Animator dialogAnim = dialogObj.GetComponent<Animator>();
        dialogAnim.GetComponent<Animator>().Play("ShowDialog");

        // Both buttons run coroutines on this handler, which read negativeAction and
        // positiveAction from this handler.
        dialogObj.transform.Find("functionDialogPositiveButton").gameObject.GetComponent<Button>().onClick.AddListener(delegate { StartCoroutine(clickNewWarningDialogOKBtn()); });
        dialogObj.transform.Find("functionDialogNegativeButton").gameObject.GetComponent<Button>().onClick.AddListener(delegate { StartCoroutine(clickFunctionDialogNegativeBtn()); });

        return dialogObj;
    }

    public void createResetChapterFunctionDialog(string titleText, string descText, WhateverType negativeBtnAction, WhateverType positiveBtnAction, string negativeBtnText, string positiveBtnText, bool released = true)
    {
        dialogType = "funcDialog";
        GameObject dialogObj = GameObject.Find("DialogCanvas/ResetChapterDialog");

        bgImageFadeIn();

        // The dialog stays in the scene, so its buttons are wired once, to its own handler's
        // OnNegativeButtonPress and OnPositiveButtonPress; each open hands it the callbacks.
        WarningDialogHandler dialogHandler = dialogObj.GetComponent<WarningDialogHandler>();
        dialogHandler.negativeAction = negativeBtnAction;
        dialogHandler.positiveAction = positiveBtnAction;
        dialogHandler.updateDialogInfo(titleText, descText);
        Animator dialogAnim = dialogObj.GetComponent<Animator>();
        dialogAnim.GetComponent<Animator>().Play("ShowDialog");

        //reset按鈕狀態
        var resetButton = dialogObj.transform.Find("functionDialogPositiveButton").GetComponent<CanvasGroup>();
        // With released false, the reset button ignores input and is drawn at 0.6 alpha. With
        // true, it is interactable at full alpha.
        resetButton.interactable = released;
        resetButton.alpha = released ? 1.0f : 0.6f;

        dialogObj.transform.Find("functionDialogPositiveButton/Text").GetComponent<Text>().text = "" + positiveBtnText;
        dialogObj.transform.Find("functionDialogNegativeButton/Text").GetComponent<Text>().text = "" + negativeBtnText;

    }

    /// <summary>
    /// It waits 0.5 s before running the callback. It then fades the system backdrop to 0 over 0.5
    /// s, and only then stops it blocking raycasts and re-enables the currency bar.
    /// </summary>
    public IEnumerator clickNewWarningDialogOKBtn()
    {
        yield return new WaitForSeconds(0.5f);
        if (positiveAction != null)
        {
            positiveAction();
        }

        CanvasGroup systemDialogBG = systemDialogBGObj.GetComponent<CanvasGroup>();
        systemDialogBG.DOFade(0, 0.5f).OnComplete(() =>
        {
            systemDialogBG.blocksRaycasts = false;
            if (CurrencyBarHandler.instance != null)
            {
                CurrencyBarHandler.instance.EnableInteraction();
            }
        });
    }

    /// <summary>
    /// Mirrors clickNewWarningDialogOKBtn but runs negativeAction, with the same 0.5 s wait and the
    /// same backdrop fade.
    /// </summary>
    public IEnumerator clickFunctionDialogNegativeBtn()
    {
        yield return new WaitForSeconds(0.5f);
        if (negativeAction != null)
        {
            negativeAction();
        }

        CanvasGroup systemDialogBG = systemDialogBGObj.GetComponent<CanvasGroup>();
        systemDialogBG.DOFade(0, 0.5f).OnComplete(() =>
        {
            systemDialogBG.blocksRaycasts = false;
            if (CurrencyBarHandler.instance != null)
            {
                CurrencyBarHandler.instance.EnableInteraction();
            }
        });
    }

    /// <summary>
    /// With dialogCount at 1 or less, the dismiss animation starts at once. The backdrop fades,
    /// then the currency bar is re-enabled and this dialog's GameObject is destroyed. Above 1, only
    /// the count drops and the object stays.
    /// </summary>
    public void destoryNewWarningDialog()
    {
        if (dialogCount <= 1)
        {
            dialogBGObj.GetComponent<CanvasGroup>().DOFade(0, 0.5f).OnComplete(() =>
            {
                if (CurrencyBarHandler.instance != null)
                {
                    CurrencyBarHandler.instance.EnableInteraction();
                }
                destoryDialog();
            });

            dialogAnim.Play("DismissDialog");
        }

        if (dialogCount > 0)
        {
            dialogCount--;
        }
    }

    /// <summary>
    /// Raycast blocking is cleared only when the backdrop and its CanvasGroup exist. The GameObject
    /// is destroyed either way.
    /// </summary>
    public void destoryDialog()
    {
        if (dialogBGObj != null)
        {
            if (dialogBGObj.GetComponent<CanvasGroup>() != null)
            {
                dialogBGObj.GetComponent<CanvasGroup>().blocksRaycasts = false;
            }
        }
        Destroy(gameObject);
    }

    public void bgImageFadeIn()
    {
        // It sets the count to 1 instead of adding to it, so opening several dialogs still lets a
        // single close fade the backdrop.
        dialogCount = 1;
        dialogBGObj.SetActive(true);
        dialogBGObj.GetComponent<CanvasGroup>().blocksRaycasts = true;

        if (CurrencyBarHandler.instance != null)
        {
            CurrencyBarHandler.instance.DisableInteraction();
        }

        CanvasGroup dialogBG = dialogBGObj.GetComponent<CanvasGroup>();
        // Cancels a fade-out still in progress so its OnComplete cannot turn raycast blocking off
        // under the new dialog.
        DOTween.Kill(dialogBG, false);
        dialogBG.DOFade(1, 0.5f);
    }

    public void bgImageFadeOut()
    {
        if (dialogCount <= 1)
        {
            dialogType = "";
            // Clearing closeDialogAction here means an action still waiting from
            // bgImageFadeOut(action) will not run if this is called before that fade ends.
            closeDialogAction = null;

            CanvasGroup dialogBGObjCanvasGroup = dialogBGObj.GetComponent<CanvasGroup>();
            DOTween.Kill(dialogBGObjCanvasGroup, false);
            dialogBGObjCanvasGroup.DOFade(0, 0.5f).OnComplete(() =>
            {
                dialogBGObjCanvasGroup.blocksRaycasts = false;
                if (CurrencyBarHandler.instance != null)
                {
                    CurrencyBarHandler.instance.EnableInteraction();
                }
            });
        }

        if (dialogCount > 0)
        {
            dialogCount--;
        }
    }

    /// <summary>
    /// With dialogCount 1 or less, the action is deferred through closeDialogAction until the fade
    /// ends. Otherwise it runs immediately and the backdrop stays.
    /// </summary>
    public void bgImageFadeOut(WhateverType onCompleteAction)
    {
        if (dialogCount <= 1)
        {
            closeDialogAction = onCompleteAction;
            dialogBGObj.GetComponent<CanvasGroup>().DOFade(0, 0.5f).OnComplete(() =>
            {
                if (CurrencyBarHandler.instance != null)
                {
                    CurrencyBarHandler.instance.EnableInteraction();
                }
                closeDialogWithAction();
            });
        }
        else
        {
            onCompleteAction();
        }

        if (dialogCount > 0)
        {
            dialogCount--;
        }
    }

    /// <summary>
    /// Called at the end of the deferred fade. It stops the backdrop blocking input and then runs
    /// whatever closeDialogAction holds at that moment.
    /// </summary>
    public void closeDialogWithAction()
    {
        dialogBGObj.GetComponent<CanvasGroup>().blocksRaycasts = false;

        if (closeDialogAction != null)
        {
            closeDialogAction();
        }
    }

    /// <summary>
    /// Fades the backdrop unconditionally and resets the count to 0, whatever dialogCount was
    /// before.
    /// </summary>
    public void closeBGImage()
    {
        dialogCount = 0;
        closeDialogAction = null;

        dialogBGObj.GetComponent<CanvasGroup>().DOFade(0, 0.5f).OnComplete(() =>
        {
            if (CurrencyBarHandler.instance != null)
            {
                CurrencyBarHandler.instance.EnableInteraction();
            }
            dialogBGObj.GetComponent<CanvasGroup>().blocksRaycasts = false;
        });
    }

    /// <summary>
    /// Resets the counting state without touching the backdrop, so no fade or raycast change
    /// happens.
    /// </summary>
    public void resetDialogBGLogic()
    {
        dialogCount = 0;
        closeDialogAction = null;
    }

    /// <summary>
    /// Returns true when a connection is found. Otherwise it logs an analytics event, opens a new
    /// warning dialog through the scene's WarningDialog handler and returns false. The action then
    /// runs when that dialog's OK button is pressed.
    /// </summary>
    public bool isConnectingToInternet(WhateverType action)
    {
        if (!Utils.checkInternetConnection())
        {
            FirebaseAnalytics.LogEvent("disconnected");
            GameObject.Find("DialogCanvas/WarningDialog")
                .GetComponent<WarningDialogHandler>()
                .createWarningDialog("Disconnected", "Please check your internet connection.", action);
            return false;
        }
        return true;
    }
}
