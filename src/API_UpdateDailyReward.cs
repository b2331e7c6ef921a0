/*
 * Asks the server to update the player's daily reward and sends only the common identity fields.
 * The URL is built from the game server address and the endpoint path. Call forwards an optional
 * error callback. In the reply, result is a nested object rather than the plain string used by the
 * other endpoints.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//====================================================================================================
public static class API_UpdateDailyReward
{
    //====================================================================================================
    private static readonly string APINAME = "/LoveGame/update_daily_reward_api.php";
    //====================================================================================================
    public static APICall CreateAPICall()
    {
        string apiURL = GameData.GAME_SERVER_URL;
        if (!apiURL.StartsWith("http://") && !apiURL.StartsWith("https://"))
        {
            // Same scheme rule as the other endpoints: no scheme means https.
            apiURL = "https://" + apiURL;
        }
        // The endpoint path is appended after any scheme is fixed, so the scheme always comes
        // first in the URL.
        apiURL = apiURL + APINAME;
        
        // Make Post Form
        Dictionary<string, string> form = new Dictionary<string, string>();
		form.Add("user_id", string.Empty + GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_USER_ID_KEY, string.Empty));
        form.Add("token", GameData.myToken);
        form.Add("app_version", Application.version);
        form.Add("platform_type", Utils.getDeviceType());
        form.Add("language_code", GameData.GameLanguageCode);
        
        // Make API Call
        APICall apiCall = new APICall(apiURL, form);
        return apiCall;
    }
    //====================================================================================================
    public static void Call(Action<string> doneCallback, Action<string> errorCallback = null)
    {
        // APICaller falls back to doneCallback with the error message when errorCallback is null.
        APICaller.Instance.CallAPI(API_UpdateDailyReward.CreateAPICall(), doneCallback, errorCallback);
    }
    //====================================================================================================
    [Serializable]
    public class Response
    {
        /// <summary>
        /// Here result is an object with an int key and a daily refresh time kept as a string,
        /// which JsonUtility fills from a nested JSON object.
        /// </summary>
        public API_UpdateDailyReward.Response.Result result;
        public string result_code = "0";

        /// <summary>
        /// JsonUtility needs Serializable on the nested class, or it leaves result unfilled.
        /// </summary>
        [Serializable]
        public class Result
        {
            public int key;
            public string daily_refresh_time;
        }
    }
}
//====================================================================================================
//EOF
