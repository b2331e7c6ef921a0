using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Posts a WWWForm and hands the reply body to the callback, or a text containing "error" when
/// the request fails. Token and maintenance replies are left to the callers.
/// </summary>
public class URLHandler : MonoBehaviour
{
    static URLHandler instance = null;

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

    public static URLHandler getInstance()
    {
        if (instance == null)
        {
            GameObject go = new GameObject();
            go.name = "URLHandler";
            instance = go.AddComponent<URLHandler>();
        }
        return instance;
    }

    public void postUrlData(string url, WWWForm form, Action<string> callback)
    {
        StartCoroutine(doPost(url, form, callback));
    }

    IEnumerator doPost(string url, WWWForm form, Action<string> callback)
    {
        using (UnityWebRequest www = UnityWebRequest.Post(url, form))
        {
            yield return www.Send();

            if (www.isError)
            {
                Debug.Log("URLHandler : " + url + ", error : " + www.error);
                callback("error : " + www.error);
            }
            else
            {
                callback(www.downloadHandler.text);
            }
        }
    }
}
