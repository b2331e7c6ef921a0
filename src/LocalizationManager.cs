/*
 * Loads a table from keys to text for the current game language and answers lookups. A single
 * instance persists across scenes, and the instance getter creates one on demand while the game is
 * playing. Text comes from the "master" asset bundle when it is loaded, otherwise from a Resources
 * file. Until the bundle has been used, each lookup checks again for it and reloads from it once
 * it appears. Keys not in the table return a fixed placeholder string.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalizationManager : MonoBehaviour
{

    private static LocalizationManager _instance;
    private Dictionary<string, string> localizedText;
    private bool isReady = false;
    public AssetBundle masterBundle;
    public bool loadedAssetBundle = false;

    private string missingTextString = "Localized text not found";

    /// <summary>
    /// While playing, a missing instance is created on a new GameObject, whose Awake registers and
    /// loads it; outside play mode the getter can return null.
    /// </summary>
    public static LocalizationManager instance
    {
        get
        {
            if (_instance == null && Application.isPlaying)
            {
                GameObject obj = new GameObject();
                obj.name = "LocalizationManager";
                _instance = obj.AddComponent<LocalizationManager>();
            }

            return _instance;
        }
        set { _instance = value; }
    }

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            // A second copy destroys its whole GameObject and skips loading, leaving the first one
            // in place.
            Destroy(this.gameObject);
            return;
        }

        DontDestroyOnLoad(this.gameObject);

        initLocalizationData();
    }

    public void initLocalizationData()
    {
        // A new table is built on every load, so a reload from the bundle replaces the entries
        // loaded from Resources.
        localizedText = new Dictionary<string, string>();
        Debug.Log(GameData.GameLanguageCode);
        masterBundle = AssetBundleManager.Instance.GetLoadedBundle("master");

        TextAsset languageTextAsset;
        if (masterBundle == null)
        {
            // Resources path built from the language code; a code of "en" gives
            // "Language/language_en".
            string filename = "Language/language_" + GameData.GameLanguageCode;
            languageTextAsset = Resources.Load<TextAsset>(filename);
        }
        else
        {
            languageTextAsset = masterBundle.LoadAsset<TextAsset>("language_" + GameData.GameLanguageCode);
            // Set even if the asset is missing from the bundle, which stops the lookup methods
            // from trying to reload again.
            loadedAssetBundle = true;
        }

        if (languageTextAsset != null)
        {
            LocalizationData loadedData = JsonUtility.FromJson<LocalizationData>(languageTextAsset.text);
            for (int n = 0; n < loadedData.items.Length; n++)
            {
                // Dictionary.Add throws on a repeated key, which ends the load before isReady is
                // set.
                localizedText.Add(loadedData.items[n].key, loadedData.items[n].value);
            }
            Debug.Log("Data loaded, dictionary contains: " + localizedText.Count + " entries");
            isReady = true;
        }
        else
        {
            // The table stays empty and isReady stays false, so every lookup returns the
            // placeholder.
            Debug.LogError("Cannot find file!");
        }
    }

    public bool GetLocalizedValueExist(string key)
    {
        // Check for Asset update
        if (!loadedAssetBundle)
        {
            masterBundle = AssetBundleManager.Instance.GetLoadedBundle("master");
            if (masterBundle != null)
            {
                initLocalizationData();
            }
        }

        return localizedText.ContainsKey(key);
    }

    public string GetLocalizedValue(string key)
    {
        // Check for Asset update
        if (!loadedAssetBundle)
        {
            masterBundle = AssetBundleManager.Instance.GetLoadedBundle("master");
            if (masterBundle != null)
            {
                initLocalizationData();
            }
        }

        // The placeholder is returned when the key is absent or the table was never created.
        string result = missingTextString;
        if (localizedText != null && localizedText.ContainsKey(key))
        {
            result = localizedText[key];
        }

        return result;
    }

    public bool GetIsReady()
    {
        return isReady;
    }


}
