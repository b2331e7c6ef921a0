using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game state shared by every scene: server data, the PlayerPrefs key names, the player's keys
/// and gems, and the free-key timer. The instance survives scene loads.
/// </summary>
public class GameData : MonoBehaviour
{
    //====================================================================================================
    // Server settings, set by whoever starts the game.
    public static string GAME_SERVER_URL = "127.0.0.1";
    public static string ASSETBUNDLE_SERVER_URL = "http://127.0.0.1/assetbundle/";

    /// <summary>The game server with https, unless GAME_SERVER_URL names its own scheme.</summary>
    public static string getGameServerURL()
    {
        return GAME_SERVER_URL.StartsWith("http://") || GAME_SERVER_URL.StartsWith("https://") ? GAME_SERVER_URL : "https://" + GAME_SERVER_URL;
    }

    //====================================================================================================
    // Story keys: they must match the keys written in the chapter scripts.
    public const string ACTION_LOAD_ROW_BY_KEY = "ACTION_LOAD_ROW_BY_KEY";
    public const string GET_PLAYER_NAME_KEY = "PLAYER_NAME";
    // DialogController stores every story key starting with "CHOOSE_" per book.
    public const string CHOOSE_CHAR_FACE_KEY = "CHOOSE_CHAR_FACE";
    public const string CHOOSE_CHAR_HAIR_KEY = "CHOOSE_CHAR_HAIR";
    public const string CHOOSE_CHAR_OUTFIT_KEY = "CHOOSE_CHAR_OUTFIT";
    public const string CHOOSE_CHAR_EVENT_OUTFIT_KEY = "CHOOSE_CHAR_EVENT_OUTFIT";
    public const string CHOOSE_CHAR_HEADDRESS_KEY = "CHOOSE_CHAR_HEADDRESS";
    public const string CHOOSE_CHAR_NECKLACE_KEY = "CHOOSE_CHAR_NECKLACE";

    // PlayerPrefs keys.
    public const string GAME_DATA_CHAPTER_CURRECT_ROW_KEY = "GAME_DATA_CHAPTER_CURRENT_ROW";
    public const string GAME_DATA_USER_ID_KEY = "GAME_DATA_USER_ID";
    public const string GAME_DATA_FACEBOOK_ID_KEY = "GAME_DATA_FACEBOOK_ID";
    public const string GAME_DATA_TWITTER_ID_KEY = "GAME_DATA_TWITTER_ID";
    public const string GAME_DATA_PLAY_MUSIC_KEY = "GAME_DATA_PLAY_MUSIC";
    public const string GAME_DATA_PLAY_SOUND_KEY = "GAME_DATA_PLAY_SOUND";
    public const string GAME_DATA_SEND_ROW_DATA_TO_SERVER_KEY = "GAME_DATA_SEND_ROW_DATA_TO_SERVER";
    public const string GAME_DATA_LANGUAGE_KEY = "GAME_DATA_LANGUAGE";
    public const string GAME_DATA_FIRSY_TIME_FACEBOOK_LOGIN_KEY = "GAME_DATA_FIRST_TIME_FACEBOOK_LOGIN";
    public const string GAME_DATA_FIRST_TIME_OUT_OF_RESOURCE_KEY = "GAME_DATA_FIRST_TIME_OUT_OF_RESOURCE";
    public const string GAME_DATA_FIRST_TIME_COMBO_EXPIRETIME_KEY = "GAME_DATA_FIRST_TIME_COMBO_EXPIRETIME";
    public const string GAME_DATA_CURRENT_BOOK_KEY = "GAME_DATA_CURRENT_BOOK";
    public const string GAME_DATA_CURRENT_CHAPTER_KEY = "GAME_DATA_CURRENT_CHAPTER";
    public const string GAME_DATA_ACCEPT_EULA_KEY = "GAME_DATA_ACCEPT_EULA";
    public const string GAME_DATA_RATED_APP_KEY = "GAME_DATA_RATED_APP";
    public const string GAME_DATA_NOTIFICATION_INDEX_KEY = "GAME_DATA_NOTIFICATION_INDEX";
    public const string GAME_DATA_NEED_RESUME_KEY = "GAME_DATA_NEED_RESUME";

    //====================================================================================================
    public enum CharacterEmotions
    {
        AN_9_POSE_2 = 1,
        AN_9_POSE_3 = 2,
        AN_9_POSE_5 = 4,
        AN_9_POSE_8 = 7
    }

    //====================================================================================================
    public static string GameLanguageCode = "en";
    public static string myToken = string.Empty;
    public static ForceUpgradeAPI forceUpgradeData;
    public static GetAccountAPI accountData;
    public static GameConfigAPI gameConfig;
    public static List<BookListData> userBookListData = new List<BookListData>();
    public static BookShelfData.Book bookMasterData;
    public static int selectedChapterID;
    public static bool isCompleteChapter;
    // Keys spent to start or reset a chapter.
    public static int chapterPrice = 1;
    public static int chapterCompleteReward;
    public static int chapterCompleteExtraReward;
    public static DateTime nextFreeKeyTime;
    public static double keyCountDownTimeInSecond;

    //====================================================================================================
    public static GameData instance = null;
    // Skips the server in the editor, for trying scenes offline.
    public bool editorMode = false;
    private int userKey;
    private int userGem;
    private float nextTimerUpdate;

    public static GameData getInstance()
    {
        if (instance == null)
        {
            GameObject go = new GameObject();
            go.name = "GameData";
            instance = go.AddComponent<GameData>();
        }
        return instance;
    }

    private void Awake()
    {
        if (instance == null || instance == this)
        {
            DontDestroyOnLoad(this);
            instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    private void Update()
    {
        // The free-key timer ticks once a second.
        if (Time.time >= nextTimerUpdate)
        {
            nextTimerUpdate = Time.time + 1f;
            UpdateTimer();
        }
    }

    public bool getIsEditorMode()
    {
        return Application.isEditor && editorMode;
    }

    //====================================================================================================
    #region Currency
    public void initCurrencyData()
    {
        int.TryParse(accountData.key_count, out userKey);
        int.TryParse(accountData.gem_count, out userGem);
        UpdateTimer();
    }

    public int getUserKey()
    {
        return userKey;
    }

    public int getUserGem()
    {
        return userGem;
    }

    public void addUserKeyData(int amount)
    {
        userKey += amount;
        this.RaiseEvent(EventNames.CurrencyValueUpdated);
    }

    /// <summary>
    /// Returns false and changes nothing when there are not enough keys.
    /// </summary>
    public bool removeUserKeyData(int amount)
    {
        if (userKey < amount)
        {
            return false;
        }
        userKey -= amount;
        this.RaiseEvent(EventNames.CurrencyValueUpdated);
        return true;
    }

    public void addUserGemData(int amount)
    {
        userGem += amount;
        this.RaiseEvent(EventNames.CurrencyValueUpdated);
    }

    public bool removeUserGemData(int amount)
    {
        if (userGem < amount)
        {
            return false;
        }
        userGem -= amount;
        this.RaiseEvent(EventNames.CurrencyValueUpdated);
        return true;
    }

    /// <summary>
    /// Credits every free key that fell due while keys are under the free maximum, then shows the
    /// time left to the next one on the currency bar.
    /// </summary>
    public void UpdateTimer()
    {
        if (accountData == null || gameConfig == null || gameConfig.each_free_key_time <= 0)
        {
            return;
        }
        int oldKey = userKey;
        while (userKey < gameConfig.max_free_key_count && DateTime.UtcNow >= nextFreeKeyTime)
        {
            userKey++;
            nextFreeKeyTime = nextFreeKeyTime.AddSeconds(gameConfig.each_free_key_time);
        }
        // At the maximum the countdown waits, so the next key comes a full period after one is spent.
        if (userKey >= gameConfig.max_free_key_count)
        {
            nextFreeKeyTime = DateTime.UtcNow.AddSeconds(gameConfig.each_free_key_time);
        }
        keyCountDownTimeInSecond = Math.Max(0, (nextFreeKeyTime - DateTime.UtcNow).TotalSeconds);

        if (userKey != oldKey)
        {
            this.RaiseEvent(EventNames.CurrencyValueUpdated);
        }
        if (CurrencyBarHandler.instance != null)
        {
            CurrencyBarHandler.instance.UpdateKeyTimer();
        }
    }
    #endregion

    //====================================================================================================
    #region Paid actions
    /// <summary>
    /// True when the player already paid for this action in the current book and chapter.
    /// </summary>
    public bool getPaidActionByKey(string actionType, string actionContent)
    {
        if (accountData == null || bookMasterData == null)
        {
            return false;
        }
        return accountData.actionData.Exists(x => x.action_type == actionType && x.action_content == actionContent
            && x.book_id == bookMasterData.book_id && x.chapter_id == selectedChapterID);
    }

    /// <summary>
    /// Records a paid action locally, so it counts as paid before the account is loaded again.
    /// </summary>
    public void addNewActionToAccountData(string actionType, string actionContent, int price)
    {
        if (accountData == null || bookMasterData == null)
        {
            return;
        }
        UserActionData action = new UserActionData();
        action.user_id = accountData.user_id;
        action.action_type = actionType;
        action.action_content = actionContent;
        action.book_id = bookMasterData.book_id;
        action.chapter_id = selectedChapterID;
        action.price = price;
        accountData.actionData.Add(action);
    }
    #endregion

    //====================================================================================================
    #region Progress
    /// <summary>
    /// Saves the row to continue from, remembers the chapter for the next launch and sends the
    /// progress to the server, whose copy replaces the local one on the next launch.
    /// </summary>
    public void SaveCurrentProgress(int bookID, int chapterID, int desID)
    {
        GamePlayerPrefs.savePlayerData(GAME_DATA_CHAPTER_CURRECT_ROW_KEY, desID.ToString(), bookID, chapterID);
        PlayerPrefs.SetString(GAME_DATA_CURRENT_BOOK_KEY, bookID.ToString());
        PlayerPrefs.SetString(GAME_DATA_CURRENT_CHAPTER_KEY, chapterID.ToString());
        API_UpdateBookStatus.Call(bookID, chapterID, desID, null);
    }

    public void MarkForResume()
    {
        PlayerPrefs.SetString(GAME_DATA_NEED_RESUME_KEY, "true");
    }

    public void UnmarkForResume()
    {
        PlayerPrefs.SetString(GAME_DATA_NEED_RESUME_KEY, "false");
    }

    public bool NeedToResume()
    {
        return PlayerPrefs.GetString(GAME_DATA_NEED_RESUME_KEY, "false").Equals("true");
    }

    /// <summary>
    /// Sends the progress of the last played chapter once, before the server's copy is loaded.
    /// The callback runs once, after the server accepted it; a failure offers a retry.
    /// </summary>
    public void SyncCurrentProgressToServer(Action<API_UpdateBookStatus.Response> callback)
    {
        int bookID = -1;
        int chapterID = -1;
        int desID = 0;
        int.TryParse(PlayerPrefs.GetString(GAME_DATA_CURRENT_BOOK_KEY, "-1"), out bookID);
        int.TryParse(PlayerPrefs.GetString(GAME_DATA_CURRENT_CHAPTER_KEY, "-1"), out chapterID);
        int.TryParse(GamePlayerPrefs.loadPlayerData(GAME_DATA_CHAPTER_CURRECT_ROW_KEY, bookID, chapterID), out desID);

        if (bookID < 0 || chapterID < 0)
        {
            API_UpdateBookStatus.Response nothingToSend = new API_UpdateBookStatus.Response();
            nothingToSend.result_code = "200";
            PlayerPrefs.SetString(GAME_DATA_SEND_ROW_DATA_TO_SERVER_KEY, "true");
            callback(nothingToSend);
            return;
        }

        API_UpdateBookStatus.Call(bookID, chapterID, desID, (result) =>
        {
            API_UpdateBookStatus.Response response = null;
            try
            {
                response = JsonUtility.FromJson<API_UpdateBookStatus.Response>(result);
            }
            catch (Exception)
            {
            }
            if (response != null && response.result_code.Equals("200"))
            {
                PlayerPrefs.SetString(GAME_DATA_SEND_ROW_DATA_TO_SERVER_KEY, "true");
                callback(response);
            }
            else
            {
                GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().createWarningDialog(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), result, () =>
                {
                    SyncCurrentProgressToServer(callback);
                });
            }
        });
    }

    /// <summary>
    /// Restarts a chapter from its first row. The row is set to "0", not cleared, so the chapter
    /// still counts as started and is not charged again.
    /// </summary>
    public void resetChapterData(int bookID, int chapterID)
    {
        GamePlayerPrefs.savePlayerData(GAME_DATA_CHAPTER_CURRECT_ROW_KEY, "0", bookID, chapterID);
        GamePlayerPrefs.savePlayerData(ACTION_LOAD_ROW_BY_KEY, string.Empty, bookID, chapterID);
    }

    /// <summary>
    /// Restarts every started chapter of the current book and clears its completion marks.
    /// </summary>
    public void resetBookData()
    {
        int bookID = bookMasterData.book_id;
        for (int chapterID = 1; chapterID <= bookMasterData.total_chapter; chapterID++)
        {
            string row = GamePlayerPrefs.loadPlayerData(GAME_DATA_CHAPTER_CURRECT_ROW_KEY, bookID, chapterID);
            if (!string.IsNullOrEmpty(row) && row != "-1")
            {
                resetChapterData(bookID, chapterID);
            }
        }
        if (accountData != null)
        {
            accountData.bookStatusData.RemoveAll(x => x.book_id == bookID);
        }
    }
    #endregion
}
