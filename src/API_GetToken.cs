/*
 * Builds and sends the request for a session token. The URL is the game server address plus the
 * endpoint path, with https added when the address has no scheme, and the form is empty. Call
 * sends it through the shared APICaller with no error callback, so on failure the error message
 * reaches the done callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//====================================================================================================
public static class API_GetToken
{
    private static readonly string APINAME = "/LoveGame/get_token_api.php";
    
    //====================================================================================================
    public static APICall CreateAPICall()
    {
        string apiURL = GameData.GAME_SERVER_URL;
        // A server address without a scheme is given https.
        if (!apiURL.StartsWith("http://") && !apiURL.StartsWith("https://"))
        {
            apiURL = "https://" + apiURL;
        }
        apiURL = apiURL + APINAME;
        
        // Make Post Form
        Dictionary<string, string> form = new Dictionary<string, string>();
        
        // Make API Call
        APICall apiCall = new APICall(apiURL, form);
        return apiCall;
    }
	//====================================================================================================
	public static void Call(Action<string> doneCallback)
    {
        APICaller.Instance.CallAPI(API_GetToken.CreateAPICall(), doneCallback);
    }
    //====================================================================================================
    [Serializable]
    public class Response
    {
        /// <summary>
        /// The "0" defaults remain when the reply leaves a field out, because JsonUtility
        /// overwrites only the fields that are present.
        /// </summary>
        public string token = "0";
        public string result_code = "0";
    }
}
//====================================================================================================
//EOF
