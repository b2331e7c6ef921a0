/*
 * Sends an in-app purchase receipt to the server together with the player's identity fields. The
 * URL is built as in the other endpoint classes. The form carries the stored user id, the current
 * token, app version, device type, language and the receipt text. Call passes no error callback,
 * so on failure the done callback gets the error message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//====================================================================================================
public static class API_SendIAPReceipt
{
    private static readonly string APINAME = "/LoveGame/send_iap_receipt_api.php";
    
    //====================================================================================================
    public static APICall CreateAPICall(string receipt)
    {
        string apiURL = GameData.GAME_SERVER_URL;
        if (!apiURL.StartsWith("http://") && !apiURL.StartsWith("https://"))
        {
            apiURL = "https://" + apiURL;
        }
        apiURL = apiURL + APINAME;
        
        // Make Post Form
        Dictionary<string, string> form = new Dictionary<string, string>();
        // Prefixing string.Empty turns the stored value into a string, and an unset id is sent as
        // an empty string.
        form.Add("user_id", string.Empty + GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_USER_ID_KEY, string.Empty));
        // The token is read when the call is built, so the form holds whatever GameData.myToken is
        // at that moment.
        form.Add("token", GameData.myToken);
        form.Add("app_version", Application.version);
        form.Add("platform_type", Utils.getDeviceType());
        form.Add("language_code", GameData.GameLanguageCode);
        form.Add("receipt_data", receipt);

        // Make API Call
        APICall apiCall = new APICall(apiURL, form);
        return apiCall;
    }
	//====================================================================================================
	public static void Call(string receipt, Action<string> doneCallback)
    {
        APICaller.Instance.CallAPI(API_SendIAPReceipt.CreateAPICall(receipt), doneCallback);
    }
    //====================================================================================================
    [Serializable]
    public class Response
    {
        /// <summary>
        /// Defaults to an empty string when the reply has no result field.
        /// </summary>
        public string result = string.Empty;
        public string result_code = "0";
    }
}
//====================================================================================================
//EOF
