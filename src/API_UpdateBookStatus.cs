/*
 * Reports the player's position in a book chapter to the server, along with the player name and
 * the chosen face, hair and outfit for that book. It also sends a dependency pair for the chapter,
 * read from PlayerPrefs: the key and its stored value, or two empty strings when nothing is
 * stored. The URL and the common identity fields are built as in the other endpoint classes. Call
 * forwards an optional error callback to APICaller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//====================================================================================================
public static class API_UpdateBookStatus
{
    private static readonly string APINAME = "/LoveGame/update_book_status_api.php";
    
    //====================================================================================================
    public static APICall CreateAPICall(int bookID, int chapterID, int currentDesID)
    {
        string apiURL = GameData.GAME_SERVER_URL;
        if (!apiURL.StartsWith("http://") && !apiURL.StartsWith("https://"))
        {
            apiURL = "https://" + apiURL;
        }
        apiURL = apiURL + APINAME;

        // Get Player Data for dependency
        string key = "book_" + bookID + "_chapter_" + chapterID + "_" + GameData.ACTION_LOAD_ROW_BY_KEY;
        string depValue = PlayerPrefs.GetString(key, string.Empty);

        // Clearing the key when no value is stored makes the server receive an empty pair rather
        // than a key without a value.
        if (String.IsNullOrEmpty(depValue))
        {
            key = string.Empty;
        }

        // Make Post Form
        Dictionary<string, string> form = new Dictionary<string, string>();
        form.Add("user_id", string.Empty + GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_USER_ID_KEY, string.Empty));
        form.Add("token", GameData.myToken);
        form.Add("app_version", Application.version);
        form.Add("platform_type", Utils.getDeviceType());
        form.Add("language_code", GameData.GameLanguageCode);
        form.Add("book_id", bookID.ToString());
        form.Add("chapter_id", chapterID.ToString());
        // The form field chapter_index carries the currentDesID argument.
        form.Add("chapter_index", currentDesID.ToString());
        // Character choices are stored per book, so each key starts with "book_" and the book id,
        // and a missing entry is sent as an empty string.
        form.Add("game_name", GamePlayerPrefs.loadCustomPlayerData("book_" + bookID + "_" + GameData.GET_PLAYER_NAME_KEY, string.Empty));                          // (String) Player Name
        form.Add("game_face_id", GamePlayerPrefs.loadCustomPlayerData("book_" + bookID + "_" + GameData.CHOOSE_CHAR_FACE_KEY, string.Empty));                      // (Int) Face id 
        form.Add("game_hair_id", GamePlayerPrefs.loadCustomPlayerData("book_" + bookID + "_" + GameData.CHOOSE_CHAR_HAIR_KEY, string.Empty));                      // (Int) Hair id 
        form.Add("game_outfit_id", GamePlayerPrefs.loadCustomPlayerData("book_" + bookID + "_" + GameData.CHOOSE_CHAR_OUTFIT_KEY, string.Empty));                  // (Int) Outfit id 
        form.Add("dependency_key", key);
        form.Add("dependency_value", depValue);
        
        // Make API Call
        APICall apiCall = new APICall(apiURL, form);
        return apiCall;
    }
	//====================================================================================================
	public static void Call(int bookID, int chapterID, int currentDesID, Action<string> doneCallback, Action<string> errorCallBack = null)
    {
        // The error callback is optional. Without it, APICaller hands a failure message to
        // doneCallback.
        APICaller.Instance.CallAPI(API_UpdateBookStatus.CreateAPICall(bookID, chapterID, currentDesID), doneCallback, errorCallBack);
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
