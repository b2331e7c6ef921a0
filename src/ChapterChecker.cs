/*
 * Logs which character prefabs and background images a chapter script refers to.
 * ValidationRequiredResources clears the three showcase transforms and splits the actions by the
 * type_id of each action's first dialog entry. It then passes the player group, the NPC group and
 * the full action list to three checkers, and each checker logs its distinct ids in first-seen
 * order.
 */
using System.Collections.Generic;
using UnityEngine;

//To Simplify Background Image and Character Import

[ExecuteInEditMode]
public class ChapterChecker : MonoBehaviour {
    public Transform myCharShowCaseTransform;
    public Transform NPCCharShowCaseTransform;
    public Transform BGShowCaseTransform;

    public void ValidationRequiredResources(ChapterScript script)
    {
        // A null script returns before the showcases are cleared, so whatever they held before
        // stays.
        if (script == null) { return; }

        int bookID = script.Script.book_id;
        int chapterID = script.Script.chapter_id;

        ResetShowCases();
        List<ActionList> actionList = script.Script.actionList;
        // Every action needs at least one dialog entry, because actions are grouped by dialog[0]
        // alone. An action whose type_id matches none of the three types falls into no group.
        List<ActionList> playerDialogActions = actionList.FindAll (x=>x.action.dialog[0].type_id == (int)Utils.DIALOG_TYPE.PLAYER);
        List<ActionList> npcDialogActions = actionList.FindAll (x=>x.action.dialog[0].type_id == (int)Utils.DIALOG_TYPE.OTHER);
        // Narrator dialogs are only counted and logged; no checker runs on them.
        List<ActionList> narratorDialogActions = actionList.FindAll (x=>x.action.dialog[0].type_id == (int)Utils.DIALOG_TYPE.ASIDE);

        Debug.Log("PlayerDialog count (left_dialog) : " + playerDialogActions.Count);
        Debug.Log("NPCDialog (right_dialog) count : " + npcDialogActions.Count);
        Debug.Log("NarratorDialog Count (aside_dialog) : " + narratorDialogActions.Count);

        checkPlayerDialogs(playerDialogActions, bookID, myCharShowCaseTransform);     
        checkNPCDialogs(npcDialogActions, bookID, NPCCharShowCaseTransform);
        // Backgrounds are gathered from every action, not from one dialog group.
        checkBGTexture(actionList, bookID, BGShowCaseTransform);
    }

    private void ResetShowCases()
    {
        // Delete all Previous Elements kept in each ShowCaseTransforms.
        foreach(Transform child in myCharShowCaseTransform)
        {
            // Destroy removes objects at the end of the frame, so the child list being iterated
            // does not shrink during the loop.
            Destroy(child.gameObject);
        }
        foreach(Transform child in NPCCharShowCaseTransform)
        {
            Destroy(child.gameObject);
        }
        foreach(Transform child in BGShowCaseTransform)
        {
            Destroy(child.gameObject);
        }
    }

    private bool checkPlayerDialogs(List<ActionList> playerDialog, int book_id, Transform showcasesTransform)
    {
        bool isAllExisting = true;
        Debug.Log("Checking Player Dialogs...");
        Debug.Log("Checking Player Character Prefabs...");

        Debug.Log("Required myChar_ Prefab :");
        List<int> requiredPlayerPrefeb = new List<int>(); 

        // Example: char_ids 3, 5, 3 log myChar_3 and then myChar_5, once each.
        for(int i = 0; i < playerDialog.Count; i++)
        {
            int charID = playerDialog[i].action.dialog[0].char_id;
            if(requiredPlayerPrefeb.Contains(charID))
            {
                continue;
            }

            requiredPlayerPrefeb.Add(charID);
            Debug.Log("myChar_" + charID);
        }

        Debug.Log("Searching Prefabs...");

        Debug.Log("Checking done!");
        return isAllExisting;
    }

    private bool checkNPCDialogs(List<ActionList> npcDialog, int book_id, Transform showcasesTransform)
    {
        bool isAllExisting = true;
        Debug.Log("Checking NPC Dialogs...");
        Debug.Log("Checking NPC Character Prefabs...");

        Debug.Log("Required char_ Prefab :");
        List<int> requiredNPCPrefeb = new List<int>(); 

        for(int i = 0; i < npcDialog.Count; i++)
        {
            // NPC ids are logged with the char_ prefix. Example: char_ids 8, 8, 2 give char_8 and
            // then char_2.
            int charID = npcDialog[i].action.dialog[0].char_id;
            if(requiredNPCPrefeb.Contains(charID))
            {
                continue;
            }

            requiredNPCPrefeb.Add(charID);
            Debug.Log("char_" + charID);
        }

        Debug.Log("Searching Prefabs...");

        Debug.Log("Checking done!");
        return isAllExisting;
    }

    private bool checkBGTexture(List<ActionList> actionList, int book_id, Transform showcasesTransform)
    {
        bool isAllExisting = true;
        Debug.Log("Checking BG Textures...");

        Debug.Log("Required BG Textures :");
        List<string> requiredTexture = new List<string>(); 

        for(int i = 0; i < actionList.Count; i++)
        {
            // An action that never set a background keeps BackgroundActionType's default bg_image
            // string, so that string is listed like a real name.
            string bgID = actionList[i].action.background.bg_image;
            if(requiredTexture.Contains(bgID))
            {
                continue;
            }

            requiredTexture.Add(bgID);
            Debug.Log(bgID);
        }

        Debug.Log("Searching bgIDList...");
        return isAllExisting;
    }
}
