/*
 * Singleton purchase panel that slides and fades, coordinating with other dialogs through
 * EventCenterExtension events. ShowIAPDialog activates the scroll view, animates size and alpha,
 * and announces OpenedSystemDialog so that sibling dialogs close. The panel becomes interactive
 * and hides BookShelfView only after the fade-in. HideIAPDialog reverses this and announces
 * ClosedSystemDialog, but isShowIAPDialog stays true until the fade-out ends. The back button and
 * any sibling opening both lead to HideIAPDialog.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class IAPDialogHandler : MonoBehaviour
{
    public bool isShowIAPDialog { get; private set; }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; a second instance logs an error but still replaces
    /// the first.
    /// </summary>
    public static IAPDialogHandler instance;
    [SerializeField]
    private GameObject iapScrollView;
    private CanvasGroup canvasGroup;
    public GameObject BookShelfView;

    public static IAPDialogHandler getInstance()
    {
        if (instance == null)
        {
            Debug.LogError("IAPDialog Instance not instantiate!");
        }

        return instance;
    }

    void Awake()
    {
        // Singleton
        if (instance != null)
        {
            Debug.LogError("There are two instance of IAPDialog!");
        }
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
    }

    // Use this for initialization
    void Start()
    {
        // Locate UI components
        canvasGroup = GetComponent<CanvasGroup>();
        // Starts invisible and non-interactive with the scroll view off; if iapScrollView is
        // unassigned, Start returns early and leaves it as it is.
        canvasGroup.interactable = false;
        canvasGroup.alpha = 0f;

        if (iapScrollView == null)
        {
            Debug.LogError("IAP Dialog UI is missing! Check iapScrollView is assigned!");
            return;
        }
        iapScrollView.SetActive(false);
    }

    private void OnEnable()
    {
        EventCenterExtension.AddObserver(this, EventNames.BackButtonPressed, onBackButtonPressed);
        EventCenterExtension.AddObserver(this, EventNames.OpenedSystemDialog, onOpenedSystemDialog);
    }

    private void OnDisable()
    {
        EventCenterExtension.RemoveObserver(this, EventNames.BackButtonPressed, onBackButtonPressed);
        EventCenterExtension.RemoveObserver(this, EventNames.OpenedSystemDialog, onOpenedSystemDialog);
    }

    // Eventcenter

    private void onBackButtonPressed(object sender, object e)
    {
        if (!isShowIAPDialog) return;
        HideIAPDialog();
    }

    private void onOpenedSystemDialog(object sender, object e)
    {
        // Close IAPDialog when any one of its siblings pop up
        if (sender != this)
        {
            HideIAPDialog();
        }

    }
    // End handling eventcenters

    public void ShowIAPDialog()
    {
        if (isShowIAPDialog) return;
        // Swtich UI
        iapScrollView.SetActive(true);
        RectTransform r = canvasGroup.GetComponent<RectTransform>();
        // Height snaps to 90 and then tweens to -91 over 0.7 s, snapping to whole values; the fade
        // takes only 0.4 s, so the panel becomes interactive before the resize ends.
        Vector2 sizeDelta = new Vector2(0f, 90f);
        r.sizeDelta = sizeDelta;
        sizeDelta.y = -91f;

        r.DOKill();
        canvasGroup.DOKill();

        r.DOSizeDelta(sizeDelta, 0.7f, true);
        canvasGroup.DOFade(1f, 0.4f)
            .OnComplete(() =>
            {
                showDialogAnimationComplete();
            });
        // Set before the tweens finish, so repeated calls stop at the guard.
        isShowIAPDialog = true;
        // Notify other dialogs to close
        EventCenterExtension.RaiseEvent(this, EventNames.OpenedSystemDialog);
    }

    private void showDialogAnimationComplete()
    {
        // Disable Bookshelf button
        if (BookShelfView) { BookShelfView.SetActive(false); }
        // Enable interactibility of dialog component
        canvasGroup.interactable = true;
    }

    public void HideIAPDialog()
    {
        if (!isShowIAPDialog) return;
        // Enable Bookshelf button
        if (BookShelfView) { BookShelfView.SetActive(true); }

        // Interaction is removed at once, but the flag and scroll view change only after the fade;
        // until then ShowIAPDialog returns early, and another Hide call restarts the fade.
        canvasGroup.interactable = false;
        canvasGroup.DOKill();
        canvasGroup.DOFade(0f, 0.3f)
            .OnComplete(() =>
            {
                closeIAPDialogAnimationComplete();
            });
        EventCenterExtension.RaiseEvent(this, EventNames.ClosedSystemDialog);
    }

    void closeIAPDialogAnimationComplete()
    {
        isShowIAPDialog = false;
        iapScrollView.SetActive(false);
    }

}
