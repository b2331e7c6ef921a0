using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Downloads asset bundles from the bundle server and keeps them loaded for every scene.
/// Progress is raised as AssetBundleDownloading with the bundle name as sender; the end as
/// AssetBundleDownloaded or AssetBundleDownloadError with the bundle name as parameter.
/// </summary>
public class AssetBundleManager : MonoBehaviour
{
    static AssetBundleManager instance = null;
    private Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();

    private void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(this);
            instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    public static AssetBundleManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject();
                go.name = "AssetBundleManager";
                instance = go.AddComponent<AssetBundleManager>();
            }
            return instance;
        }
    }

    /// <summary>
    /// The bundle if it is loaded, else null; never starts a download.
    /// </summary>
    public AssetBundle GetLoadedBundle(string bundleName)
    {
        AssetBundle bundle;
        loadedBundles.TryGetValue(bundleName, out bundle);
        return bundle;
    }

    public void LoadAssetBundle(string bundleName)
    {
        LoadAssetBundle(bundleName, 0, null);
    }

    /// <summary>
    /// A bundle already loaded is handed back at once. Version 0 takes the latest version of the
    /// game config. onLoaded is not called when the download fails.
    /// </summary>
    public void LoadAssetBundle(string bundleName, uint version, Action<AssetBundle> onLoaded)
    {
        AssetBundle bundle = GetLoadedBundle(bundleName);
        if (bundle != null)
        {
            this.RaiseEvent(EventNames.AssetBundleDownloaded, bundleName);
            if (onLoaded != null)
            {
                onLoaded(bundle);
            }
            return;
        }
        StartCoroutine(downloadAssetBundle(bundleName, version, onLoaded));
    }

    IEnumerator downloadAssetBundle(string bundleName, uint version, Action<AssetBundle> onLoaded)
    {
        if (version == 0 && GameData.gameConfig != null)
        {
            version = GameData.gameConfig.GetBundleLatestVersion(bundleName);
        }
        using (UnityWebRequest www = UnityWebRequest.GetAssetBundle(GameData.ASSETBUNDLE_SERVER_URL + bundleName, version, 0))
        {
            AsyncOperation operation = www.Send();
            while (!operation.isDone)
            {
                bundleName.RaiseEvent(EventNames.AssetBundleDownloading, www.downloadProgress);
                yield return null;
            }

            AssetBundle bundle = www.isError ? null : DownloadHandlerAssetBundle.GetContent(www);
            if (bundle == null)
            {
                Debug.LogError("AssetBundleManager : " + bundleName + ", error : " + www.error);
                this.RaiseEvent(EventNames.AssetBundleDownloadError, bundleName);
                yield break;
            }

            loadedBundles[bundleName] = bundle;
            bundleName.RaiseEvent(EventNames.AssetBundleDownloading, 1f);
            this.RaiseEvent(EventNames.AssetBundleDownloaded, bundleName);
            if (onLoaded != null)
            {
                onLoaded(bundle);
            }
        }
    }
}
