/*
 * Holds a chapter as an editable asset. MasterData carries the book and chapter ids and the
 * ordered action list. ChapterScript looks up entries in that list by row index or by des_id.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ActionList
{
    // Dialog
    [SerializeField] public int des_id;
    [SerializeField] public StoryAction action;   
    [SerializeField] public int next_des_id = 1;

    /// <summary>
    /// Always builds a StoryAction, which itself holds one default dialog entry.
    /// </summary>
    public ActionList()
    {
        action = new StoryAction();
    }
}

[CreateAssetMenu(fileName = "ChapterScript", menuName = "love-life/ChapterScript", order = 0)]
public class ChapterScript : ScriptableObject
{
    // DO NOT ! - SET YOUR MASTER DATA IN Unity Editor
    public MasterData Script;

    // get ActionList of rowIndex.
    public ActionList GetActionAtIndex(int rowIndex)
    {
        // Out-of-range rows, negative ones included, return null instead of throwing.
        if(rowIndex <Script.actionList.Count && rowIndex >= 0)
        {
            return Script.actionList[rowIndex];
        }

        return null;
    }

    public ActionList GetActionWithDesID(int desID)
    {
        // Returns the first action with that des_id, or null if there is none.
        return Script.actionList.Find(x=>x.des_id.Equals(desID));
    }

    public int GetActionIndexbyDesID(int desID)
    {
        // Returns -1 when no action has that des_id.
        return Script.actionList.FindIndex(x=>x.des_id.Equals(desID));
    }

    public List<ActionList> GetConnectedActionsWithCondition(System.Predicate<ActionList> condition, int startRowIndex)
    {
        // The result holds only the action at startRowIndex, or is null when that row is out of
        // range.
        ActionList current = GetActionAtIndex(startRowIndex);

        if(current == null)
        {
            return null;
        }

        List<ActionList> result = new List<ActionList>();
        result.Add(current);

        return result;
    }
}

[System.Serializable]
public class MasterData
{
    [SerializeField] public int book_id;
    [SerializeField] public int chapter_id;
    [SerializeField] public float min_duration;
    [SerializeField] public List<ActionList> actionList;
}
