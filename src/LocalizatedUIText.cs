/*
 * Fills the attached TMP_Text with the localized string for LocalizationTextKey when the object is
 * enabled, and keeps trying on each later enable until one lookup succeeds. The text reference is
 * cached in Awake, which runs before OnEnable.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(TMP_Text))]
public class LocalizatedUIText : MonoBehaviour {

    TMP_Text text;

    public string LocalizationTextKey;

    bool localizated = false;
    void Awake()
    {
        text = GetComponent<TMP_Text>();
    }

    void OnEnable()
    {
        if (!localizated)
        {
            UpdateToLocalizatedValue();
        }
    }

    public void UpdateToLocalizatedValue()
    {
        LocalizationManager lm = LocalizationManager.instance;
        // A missing or unready manager and an unknown key only log an error and leave the text
        // unchanged, so a later call can retry.
        if (lm != null && lm.GetIsReady())
        {
            if (lm.GetLocalizedValueExist(LocalizationTextKey))
            {
                text.text = LocalizationManager.instance.GetLocalizedValue(LocalizationTextKey);
                localizated = true;
            }
            else
            {
                Debug.LogError("Localization Failed! Key: " + LocalizationTextKey);
            }
        }
        else
        {
            Debug.LogError("LocalizationManager Not Ready!");
        }
    }

}
