/*
 * Builds a POST request to the daily login reward update endpoint on the game server and sends it.
 * CreateAPICall puts together the endpoint URL and the form fields from the saved user id, the
 * current token, the app version, the device type and the language code. Call passes that request
 * to the shared APICaller along with the caller's callbacks. Response is a serializable shape for
 * a reply that carries a result code and a result holding key and daily_refresh_time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class API_UpdateDailyLoginReward
{
    #region Let macro generate this part
    private static readonly string APINAME = "/LoveGame/update_daily_login_reward_api.php";

    public static APICall CreateAPICall()
    {
        string baseUrl = GameData.GAME_SERVER_URL;
        if (baseUrl.StartsWith("http://") == false && baseUrl.StartsWith("https://") == false)
        {
            baseUrl = "https://" + baseUrl;
        }

        string endpointURL = baseUrl + APINAME;

        Dictionary<string, string> postFields = new Dictionary<string, string>();
        // The user id comes from saved player data; an empty string is sent when none is stored.
        postFields.Add("user_id", "" + GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_USER_ID_KEY, ""));
        postFields.Add("token", GameData.myToken);
        postFields.Add("app_version", Application.version);
        postFields.Add("platform_type", Utils.getDeviceType());
        postFields.Add("language_code", GameData.GameLanguageCode);

        APICall apiCall = new APICall(endpointURL, postFields);
        return apiCall;
    }

    public static void Call(Action<string> doneCallback, Action<string> errorCallback = null)
    {
        APICaller.Instance.CallAPI(CreateAPICall(), doneCallback, errorCallback);
    }

    [Serializable]
    public class Response
    {
        [Serializable]
        public class Result
        {
            public int key;
            public string daily_refresh_time;
        }
        /// <summary>
        /// Holds "0" until a value is assigned.
        /// </summary>
        public string result_code = "0";
        public Result result;
    }
    #endregion
}
