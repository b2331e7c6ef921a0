/*
 * Runs HTTP POST requests for the game's server endpoints as coroutines on one persistent object,
 * then passes the reply text to callbacks. Endpoint classes build an APICall and hand it to
 * CallAPI through Instance, which creates the hosting object on first use. Awake keeps the first
 * instance alive across scene loads and destroys later duplicates. Before success or failure is
 * judged, the reply body is checked first for a token error and then for a maintenance marker.
 * Either one opens the warning dialog that returns to the splash scene, and no callback runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

//====================================================================================================
public class APICaller : MonoBehaviour
{
    //====================================================================================================
    static APICaller instance = null;
    //====================================================================================================
	private void Awake()
	{
		// The first instance to wake becomes the shared one, and any later one is destroyed so
		// that only one hosts requests.
		if(instance == null)
		{
            // Keeps the object across scene changes, so a request started in one scene can finish
            // after another scene loads.
            DontDestroyOnLoad(this);
            instance = this;
        }
		else
		{
			Destroy(this);
		}
	}
    //====================================================================================================
	public static APICaller Instance
	{
		get
		{
			if(instance == null)
			{
				// Creates a host object when none exists. AddComponent runs Awake at once, and
				// Awake already sets instance, so the assignment below repeats it.
				GameObject go = new GameObject ();
				go.name = "APICaller";
				instance = go.AddComponent<APICaller> ();
			}
			return instance;
		}
	}
    //====================================================================================================
	public void CallAPI(APICall apiCall, Action<string> doneCallBack = null, Action<string> errorCallBack = null)
    {
        // The coroutine runs on this persistent object, so a scene change does not stop it.
        StartCoroutine(DoAPICall(apiCall, doneCallBack, errorCallBack));
    }
    //====================================================================================================
    IEnumerator DoAPICall(APICall apiCall, Action<string> doneCallBack, Action<string> errorCallBack)
    {
		// The using block disposes the request when the coroutine ends, including at the early
		// yield break exits below.
		using (UnityWebRequest www = UnityWebRequest.Post(apiCall.APIURL, apiCall.PostForm))
        {
			Debug.Log ("APicaller : Doing API Call - " + apiCall.APIURL);

			yield return www.Send ();

            // This check reads the raw body before isError, so a token error reply takes over even
            // on a failed request, and the coroutine ends without calling either callback.
            if (www.downloadHandler.text.Contains("token error"))
            {
				// Back to Splash Scene for Getting new Token.
                string title = LocalizationManager.instance.GetLocalizedValue("common_tokenError_title");
                string content = LocalizationManager.instance.GetLocalizedValue("common_tokenError_msg");
                // The dialog's confirm action loads the splash scene through the loading scene
                // handler.
                WarningDialogHandler.WhateverType whateverType = () =>
                    {
                        LoadingSceneHandler.instance.StartCoroutine(LoadingSceneHandler.StartLoadingScene("SplashScene"));
                    };
                GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(title, content, whateverType);
                
                yield break;
            }
			// A maintenance reply (the value "maintenance", not a field such as is_maintenance)
			// reuses the token error title but shows the message from the force upgrade data.
			if (www.downloadHandler.text.Contains("\"maintenance\""))
			{
				// Back to Splash Scene for in maintenancing.
				string title = LocalizationManager.instance.GetLocalizedValue("common_tokenError_title");
				string content = GameData.forceUpgradeData.maintenance_message;
				WarningDialogHandler.WhateverType whateverType = () =>
				{
					LoadingSceneHandler.instance.StartCoroutine(LoadingSceneHandler.StartLoadingScene("SplashScene"));
				};
				GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(title, content, whateverType);

				yield break;
			}

            if (www.isError)
            {
				Debug.Log ("APicaller : APICall " + apiCall.APIURL + ", error : " + www.error);

                // With no error callback, the done callback gets the error message instead of a
                // body, so a caller that parses the text as JSON receives that message.
                if (errorCallBack != null)
                {
                    errorCallBack(www.error);
                }
                else if (doneCallBack != null)
                {
                    doneCallBack(www.error);
                }
            }
            else
            {
				Debug.Log ("APicaller : APICall " + apiCall.APIURL + ", success : " + www.downloadHandler.text);

                // On success only the done callback is called; when it is null, the reply is
                // dropped.
                if (doneCallBack != null)
                {
                    doneCallBack(www.downloadHandler.text);
                }
            }
        }
    }
}
//====================================================================================================
[System.Serializable]
public class ForceUpgradeAPI
{
    /// <summary>
    /// Holds the force upgrade and maintenance settings. The version and force flag values are
    /// strings, and the maintenance dialog above reads maintenance_message from
    /// GameData.forceUpgradeData.
    /// </summary>
    public bool is_maintenance = false;
    public string id = "0";
    public string ios_version = "0";
    public string aos_version = "0";
    public string is_force_upgrade = "0";
    public string ios_link = "link";
    public string aos_link = "link";
    /// <summary>
    /// The default language code is read from GameData each time an instance is created.
    /// </summary>
    public string language_code = GameData.GameLanguageCode;
    public string maintenance_message = "message";
}
//====================================================================================================
//====================================================================================================
//EOF
