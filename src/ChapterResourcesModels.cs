/*
 * Defines the shared shape of dialog components and the resource record that the loader fills.
 * Each Dialog reports which ChapterResource entries its actions need for its RespondingDialogType.
 * A ChapterResource counts as loaded once Content is non-null.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Dialog : MonoBehaviour, IRequireResource
{
    public enum Type { PlayerDialog = 0 }

    public bool IsActive;
    public Utils.DIALOG_TYPE RespondingDialogType;
    public abstract void HideDialog();
    public abstract void DoDialogAction(DialogActionType dialogAction);
    public abstract List<ChapterResource> GetRequiredResource(List<ActionList> dialogs);
}

[System.Serializable]
public class ChapterResource
{
    public ChapterResourceType Type;
    public string Name;
    public object Content;

    public ChapterResource(ChapterResourceType type, string name)
    {
        Type = type;
        Name = name;
        Content = null;
    }

    public bool IsLoaded
    {
        get{ return Content != null; }
    }
}
