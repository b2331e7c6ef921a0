/*
 * Shows a purchase-offer popup whenever a not-enough-gem or not-enough-key event is raised while
 * the component is enabled. Each handler first updates two first-out-of-resource values in
 * PlayerPrefs. It then activates either the combo offer or the matching single offer, adds the
 * matching message and opens the popup through the animator flag. ClosePopup hides every offer and
 * message again, so each event starts from an empty layout. MoreOfferBtn closes this popup and
 * hands off to the IAP dialog handler when one exists.
 */
using UnityEngine;
using Firebase.Analytics;

[RequireComponent(typeof(Animator))]
public class IAPPromotionalDialog : PopupDialog
{
    public GameObject ComboOfferObject;
    public GameObject GemOfferObject;
    public GameObject KeyOfferObject;
    public GameObject NoGemTextObject;
    public GameObject NoKeyTextObject;
    private Animator animator;
    /// <summary>
    /// Animator bool that OpenPopup sets to true and ClosePopup sets to false.
    /// </summary>
    private const string ANIPARAMETER_IS_SHOW_DIALOG = "isShowDialog";

    private void Awake()
    {
        animator = GetComponent<Animator>();
        base.Awake();
    }

    protected void OnEnable()
    {
        // Subscriptions are paired with OnDisable, so the dialog only reacts to these events while
        // it is enabled.
        this.AddObserver(EventNames.NotEnoughGem, this.onNotEnoughGem, null);
        this.AddObserver(EventNames.NotEnoughKey, this.onNotEnoughKey, null);
        base.OnEnable();
    }
    protected void OnDisable()
    {
        this.RemoveObserver(EventNames.NotEnoughGem, this.onNotEnoughGem, null);
        this.RemoveObserver(EventNames.NotEnoughKey, this.onNotEnoughKey, null);
        base.OnDisable();
    }

    private void onNotEnoughKey(object sender, object e)
    {
        activateCombo();

        // When the combo check passes, the combo offer replaces the key offer; the no-key text is
        // shown in both cases.
        bool isComboShow = ComboExpireCheck.CheckCombo();
        if (isComboShow)
            ComboOfferObject.SetActive(true);
        else
            KeyOfferObject.SetActive(true);

        NoKeyTextObject.SetActive(true);
        OpenPopup();
    }

    private void onNotEnoughGem(object sender, object e)
    {
        activateCombo();

        bool isComboShow = ComboExpireCheck.CheckCombo();
        if (isComboShow)
            ComboOfferObject.SetActive(true);
        else
            GemOfferObject.SetActive(true);

        NoGemTextObject.SetActive(true);
        OpenPopup();
    }

    private void activateCombo()
    {
        // A missing key reads as "true", so on a fresh install the first call stores "false" and
        // an expiry of UTC now plus 7 days. That expiry is stored as a current-culture string.
        // Later calls leave both values untouched.
        bool isTrue = PlayerPrefs.GetString(GameData.GAME_DATA_FIRST_TIME_OUT_OF_RESOURCE_KEY, "true").Equals("true");
        if (isTrue)
        {
            PlayerPrefs.SetString(GameData.GAME_DATA_FIRST_TIME_OUT_OF_RESOURCE_KEY, "false");
            PlayerPrefs.SetString(GameData.GAME_DATA_FIRST_TIME_COMBO_EXPIRETIME_KEY, System.DateTime.UtcNow.AddDays(7).ToString());
        }
    }

    public override void OpenPopup()
    {
        animator.SetBool(ANIPARAMETER_IS_SHOW_DIALOG, true);
        base.OpenPopup();
    }

    public override void ClosePopup()
    {
        // The handlers only ever activate objects, so without this a gem popup following a key
        // popup would show both messages.
        KeyOfferObject.SetActive(false);
        GemOfferObject.SetActive(false);
        ComboOfferObject.SetActive(false);
        NoGemTextObject.SetActive(false);
        NoKeyTextObject.SetActive(false);
        animator.SetBool(ANIPARAMETER_IS_SHOW_DIALOG, false);
        base.ClosePopup();
    }

    public void MoreOfferBtn()
    {
        FirebaseAnalytics.LogEvent("more_offer_iap_btn");
        ClosePopup();
        IAPDialogHandler iapHandler = IAPDialogHandler.getInstance();
        // When no handler instance exists, the button just closes this popup.
        if (iapHandler != null)
        {
            IAPDialogHandler.getInstance().ShowIAPDialog();
        }
    }
}
