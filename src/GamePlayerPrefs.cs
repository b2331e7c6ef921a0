/*
 * Static wrappers over PlayerPrefs string storage. Book keys are prefixed with the book id, and
 * the two row keys also with the chapter id. Custom keys are stored exactly as given.
 */
using UnityEngine;
using System;

public class GamePlayerPrefs
{
    public static void savePlayerData(string key, string value, int bookID, int chapterID)
    {
        if (key.Equals(GameData.ACTION_LOAD_ROW_BY_KEY) || key.Equals(GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY))
        {
            // Example: book 3, chapter 2 and a row key K give "book_3_chapter_2_K"; other keys
            // give "book_3_K" and ignore chapterID.
            PlayerPrefs.SetString("book_" + bookID + "_chapter_" + chapterID + "_" + key, value);
        }
        else
        {
            PlayerPrefs.SetString("book_" + bookID + "_" + key, value);
        }
    }

    public static void saveCustomPlayerData(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    public static string loadPlayerData(string key, int bookID, int chapterID)
    {
        // A missing entry comes back as an empty string.
        string returnStr = string.Empty;

        if (key.Equals(GameData.ACTION_LOAD_ROW_BY_KEY) || key.Equals(GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY))
        {
            returnStr = PlayerPrefs.GetString("book_" + bookID + "_chapter_" + chapterID + "_" + key, string.Empty);
        }
        else
        {
            returnStr = PlayerPrefs.GetString("book_" + bookID + "_" + key, string.Empty);
        }

        return returnStr;
    }

    public static string loadCustomPlayerData(string key, string defaultValue)
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }
}
