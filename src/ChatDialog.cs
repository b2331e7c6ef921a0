/*
 * Passes hiding, dialog actions and resource lookups straight to the Dialog held in chatSystem,
 * returning its resource list unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChatDialog : Dialog {

    /// <summary>
    /// Every override dereferences this, so it must be set first.
    /// </summary>
    public Dialog chatSystem;

    public override void HideDialog() {
        chatSystem.HideDialog();
    }
    
    //Handles the particular dialog action defined
    public override void DoDialogAction(DialogActionType dialogAction) {
        chatSystem.DoDialogAction(dialogAction);
    }

    public override List<ChapterResource> GetRequiredResource(List<ActionList> dialogs) {
        return chatSystem.GetRequiredResource(dialogs);
    }
}
