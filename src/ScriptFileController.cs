/*
 * Loads a chapter's script into masterData, maps each action's des_id to its list position, and
 * keeps a cursor (actionListIndex) into that list. Awake sets the static instance and calls
 * loadTextFile, so rowKey is filled before initData or loadRowByID look rows up. loadRowByID moves
 * the cursor, calls FileLogicController.loadActionData and saves the row id as player data, which
 * initData later resumes from.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScriptFileController : MonoBehaviour
{
	public static ScriptFileController instance;
	public MasterData masterData;
	public int actionListIndex;
	/// <summary>
	/// Keys are "row_" plus an action's des_id and values are its position in
	/// masterData.actionList; filled by loadTextFile.
	/// </summary>
	public Dictionary<string, int> rowKey = new Dictionary<string, int>();

	public bool isDebug = true;

	// relate to load file
	public int bookID = 1;
	public string chapterName = "test";

	public int oldDialogType = -1;
	public int oldCharID = -1;

	public int rightDialogIndex = 1;

	public static ScriptFileController getInstance()
	{
		if (instance == null)
		{
			instance = new ScriptFileController();
		}
		return instance;
	}

	void Awake()
	{
		instance = this;
		loadTextFile();
	}

	void Start()
	{
	}
	
	void Update()
	{
	}

	public void initData()
	{
		// An empty or "0" saved row starts at the first action; any other value is parsed as a
		// des_id and resolved through loadRowByID.
		if (GamePlayerPrefs.loadPlayerData(GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY).Equals(string.Empty)
		    || GamePlayerPrefs.loadPlayerData(GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY).Equals("0"))
		{
			actionListIndex = 0;
		}
		else
		{
			loadRowByID(int.Parse(GamePlayerPrefs.loadPlayerData(GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY)));
		}
		oldDialogType = -1;
		oldCharID = -1;
		rightDialogIndex = 1;
	}

	/// <summary>
	/// Flips 1 to 2 and 2 to 1 and returns the new value, so the first call after initData gives 2;
	/// any other stored value is returned unchanged.
	/// </summary>
	public int assignRightDialogIndex()
	{
		if (getInstance().rightDialogIndex == 1)
		{
			getInstance().rightDialogIndex = 2;
		}
		else if (getInstance().rightDialogIndex == 2)
		{
			getInstance().rightDialogIndex = 1;
		}
		return getInstance().rightDialogIndex;
	}

	public void setActionListByIndex(int index)
	{
		if (index < getInstance().masterData.actionList.Count)
		{
			actionListIndex = index;
		}
	}
	public void addActionListIndex()
	{
		// Stops at Count - 1, so repeated calls stay on the last action.
		if (actionListIndex < getInstance().masterData.actionList.Count - 1)
		{
			actionListIndex++;
		}
	}
	public void previousActionListIndex()
	{
		if (actionListIndex > 0)
		{
			actionListIndex--;
		}
	}
	public int getActionListIndex()
	{
		return actionListIndex;
	}
	public int getCurrentDesID()
	{
		return masterData.actionList[actionListIndex].des_id;
	}

	public void loadTextFile()
	{
        // Debug mode reads the bookID and chapterName fields; otherwise both come from
        // GameData.bookMasterData, and the book and chapter are saved as last played.
        if (isDebug)
        {
            getInstance().masterData = Utils.ReadString(getInstance().masterData, bookID, chapterName, GameData.GameLanguageCode);
        }
        else
        {

            bookID = GameData.bookMasterData.book_id;
            chapterName = GameData.bookMasterData.chapter_title;
            
            PlayerPrefs.SetInt(GameData.GAME_DATA_LAST_PLAYED_BOOK_KEY, bookID);
            PlayerPrefs.SetInt(GameData.GAME_DATA_LAST_PLAYED_CHAPTER_KEY, GameData.selectedChapterID);

            getInstance().masterData = Utils.ReadString(getInstance().masterData, GameData.bookMasterData.book_id,GameData.bookMasterData.chapter_title, GameData.GameLanguageCode);
        }

		for (int i = 0; i < getInstance().masterData.actionList.Count; i++)
		{
			try
			{
				// A repeated des_id makes Add throw; the error is logged and the first index for
				// that id is kept.
				rowKey.Add("row_" + getInstance().masterData.actionList[i].des_id, i);
			}
			catch (System.Exception ex)
			{
				Debug.LogError("des_id===" + getInstance().masterData.actionList[i].des_id + "==" + ex);
			}
		}
	}

	public void loadRowByID(int id)
	{
		int newiIndex;
		// get index rom hashTable
		if (rowKey.ContainsKey("row_" + id))
		{
			newiIndex = rowKey["row_" + id];
		}
		else
		{
			// An id missing from rowKey falls back to index 1, yet the requested id is still the
			// one saved below.
			newiIndex = 1;
		}
		if (newiIndex < getInstance().masterData.actionList.Count)
		{
			// The id is saved only when the index is in range, after the cursor has been moved and
			// loadActionData called.
			getInstance().setActionListByIndex(newiIndex);
			FileLogicController.loadActionData();
			GamePlayerPrefs.savePlayerData(GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, string.Empty + id);
		}
		else
		{
			Debug.LogError("no more row");
		}
	}
}
