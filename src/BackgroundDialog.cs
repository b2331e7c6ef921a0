/*
 * Handles a background step that the player advances by tapping, or that advances itself after a
 * timer. DoDialogAction hides the previous dialog, marks this one active and opens a tap window
 * 1.5 seconds later. OnClick and the autoNextLine coroutine both close that window before asking
 * DialogController for the next action, so only one of them advances. GetRequiredResource collects
 * each distinct background image name for preloading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BackgroundDialog : Dialog {

    protected Coroutine autoNextLineCoroutine;

    [ReadOnly]
    [SerializeField]
    private float allowTapTime;
    
	private void Start () {
        IsActive = false;
        DisableTap();
	}

    public override void HideDialog() {
        if (!IsActive) {
            return;
        }

        IsActive = false;
    }

    public override void DoDialogAction(DialogActionType dialogAction) {
        DisableTap();

        if (DialogController.Instance != null) {
            Dialog previousDialog = DialogController.Instance.PreviousDialog;
            if (previousDialog != null && previousDialog != this) {
                DialogController.Instance.PreviousDialog.HideDialog();
            }
        }

        //1.5s delay for allow tap --> for prevent multiple tap
        EnableTap(1.5f);
        IsActive = true;

        // A timer of zero or less leaves advancing to the tap alone.
        if (dialogAction.timer > 0) {
            autoNextLineCoroutine = StartCoroutine(autoNextLine(dialogAction.timer));
        }
    }

    IEnumerator autoNextLine(float time) {
        yield return new WaitForSeconds(time);

        DisableTap();
        if (DialogController.Instance != null) {
            DialogController.Instance.NextAction();
        }
    }

    public void OnClick() {
        // Example: an action at Time.time 10 sets 11.5; a tap at 11.2 is ignored, and a tap at
        // 11.6 advances.
        if (allowTapTime <= 0) {
            return;
        }

        if (Time.time < allowTapTime) {
            return;
        }

        DisableTap();

        // A tap stops the pending auto-advance so NextAction is not called twice for one step.
        if (autoNextLineCoroutine != null) {
            StopCoroutine(autoNextLineCoroutine);
        }

        if (DialogController.Instance != null) {
            DialogController.Instance.NextAction();
        }
    }

    private void DisableTap() {
        allowTapTime = -1;
    }

    private void EnableTap(float duration) {
        allowTapTime = Time.time + duration;
    }

    /// <summary>
    /// Background names are kept once each in first-seen order, so A, B, A gives A, B; null or
    /// empty names are not filtered here.
    /// </summary>
    public override List<ChapterResource> GetRequiredResource(List<ActionList> dialogs) {
        List<ChapterResource> resourceList = new List<ChapterResource>();
        List<string> uniqueBackground = new List<string>();
        for (int i = 0; i < dialogs.Count; i++) {
            string bgName = dialogs[i].action.background.bg_image;
            if (uniqueBackground.Contains(bgName)) {
                continue;
            }
            uniqueBackground.Add(bgName);
        }

        for (int i = 0; i < uniqueBackground.Count; i++) {
            resourceList.Add(new ChapterResource(ChapterResourceType.BackgroundImage, uniqueBackground[i]));
        }

        return resourceList;
    }
}
