/*
 * Records a player action on a book chapter with the server, such as starting a chapter at a
 * price. The form holds the common identity fields plus the book, chapter, action type, action
 * content and price, all sent as strings. Call forwards an optional error callback to the shared
 * APICaller. BookShelf calls it with "book_start" and reads result_code from Response to decide
 * what happens next.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//====================================================================================================
public static class API_UpdateUserAction
{
    private static readonly string APINAME = "/LoveGame/update_user_action_api.php";
    
    //====================================================================================================
    public static APICall CreateAPICall(int bookID, int chapterID, string actionType, string actionContent, int price)
    {
        string apiURL = GameData.GAME_SERVER_URL;
        if (!apiURL.StartsWith("http://") && !apiURL.StartsWith("https://"))
        {
            apiURL = "https://" + apiURL;
        }
        apiURL = apiURL + APINAME;

        // Make Post Form
        Dictionary<string, string> form = new Dictionary<string, string>();
		form.Add("user_id", string.Empty + GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_USER_ID_KEY, string.Empty));
        form.Add("token", GameData.myToken);
        form.Add("app_version", Application.version);
        form.Add("platform_type", Utils.getDeviceType());
        form.Add("language_code", GameData.GameLanguageCode);
        form.Add("book_id", bookID.ToString());
        form.Add("chapter_id", chapterID.ToString());
        // The type and content are sent as given; BookShelf sends "book_start" with empty content.
        form.Add("action_type", actionType);
        form.Add("action_content", actionContent);
        // The price is sent as a decimal string, so 5 becomes "5". BookShelf deducts it locally
        // only after a "200" result code.
        form.Add("price", price.ToString());
        
        // Make API Call
        APICall apiCall = new APICall(apiURL, form);
        return apiCall;
    }
	//====================================================================================================
	public static void Call(int bookID, int chapterID, string actionType, string actionContent, int price, Action<string> doneCallback, Action<string> errorCallBack = null)
    {
        APICaller.Instance.CallAPI(API_UpdateUserAction.CreateAPICall(bookID, chapterID, actionType, actionContent, price), doneCallback, errorCallBack);
    }
    //====================================================================================================
    [Serializable]
    public class Response
    {
        public string result;
        public string result_code = "0";
    }
}
//====================================================================================================
//EOF
