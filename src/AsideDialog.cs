/*
 * Shows a narration box that scales in with a DOTween animation, types the action's title and
 * content, then moves the dialog flow on after a tap or an optional timer. Taps are gated by
 * allowTapTime. DisableTap sets it below zero. EnableTap runs from MessageBox.Show's completion
 * callback and opens taps half a second later. Both the tap path and the timer path end in
 * DialogController.Instance.NextAction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class AsideDialog : Dialog
{
    public GenericMessageBox MessageBox;

    public float animationDuration;

    protected Coroutine autoNextLineCoroutine;

    /// <summary>
    /// Time.time value after which OnClick accepts a tap; zero or below means taps are switched
    /// off.
    /// </summary>
    [SerializeField, ReadOnly] private float allowTapTime = 0f;

    // Use this for initialization
    protected void Start()
    {
        IsActive = false;
        MessageBox.gameObject.SetActive(false);

        DisableTap();
    }

    public override void HideDialog()
    {
        // Nothing to animate when already hidden, and returning early keeps a second call from
        // restarting the shrink tween.
        if (!IsActive)
        {
            return;
        }

        // DOKill(false) stops a running scale tween without snapping it to its end, so the shrink
        // starts from the current scale.
        MessageBox.transform.DOKill(false);
        MessageBox.transform.DOScale(Vector3.zero, animationDuration).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            MessageBox.gameObject.SetActive(false);

        });

        // IsActive flips at once, not when the tween ends, so a DoDialogAction during the shrink
        // takes the grow-in branch.
        IsActive = false;
    }

    public override void DoDialogAction(DialogActionType dialogAction)
    {
        // Taps stay off until the new text has finished showing, so a tap during the animation
        // cannot skip the line.
        DisableTap();

        //Hide last displayed dialog
        if (DialogController.Instance != null)
        {
            Dialog previousDialog = DialogController.Instance.PreviousDialog;
            // The check against this keeps back-to-back aside lines from hiding the box that is
            // about to be reused.
            if (previousDialog != null && previousDialog != this)
            {
                DialogController.Instance.PreviousDialog.HideDialog();
            }
        }

        // If the box is already open, it is reused and only the text is replaced; otherwise it is
        // reset to zero scale, grown, and the text is shown once growing finishes.
        if (IsActive && MessageBox.isActiveAndEnabled)
        {
            MessageBox.Show(dialogAction.content, dialogAction.title, () =>
            {
                EnableTap(0.5f);
            });
            
        }
        else
        {
            MessageBox.ClearContent();
            MessageBox.gameObject.SetActive(true);

            MessageBox.transform.localScale = Vector3.zero;

            MessageBox.transform.DOKill(false);
            MessageBox.transform.DOScale(Vector3.one, animationDuration).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                MessageBox.Show(dialogAction.content, dialogAction.title, () =>
                {
                    EnableTap(0.5f);
                });
            });


            IsActive = true;
        }

        // A positive timer advances on its own; zero or less waits for a tap. The handle is kept
        // so OnClick can stop the timer when the player taps first.
        if (dialogAction.timer > 0)
        {
            autoNextLineCoroutine = StartCoroutine(autoNextLine(dialogAction.timer));
        }
    }

    IEnumerator autoNextLine(float time)
    {
        yield return new WaitForSeconds(time);

        // Taps go off before advancing so a tap arriving with the timer cannot call NextAction a
        // second time.
        DisableTap();

        if (DialogController.Instance != null)
            DialogController.Instance.NextAction();
    }

    public void OnClick()
    {
        // Example: EnableTap(0.5f) at Time.time 10 sets allowTapTime to 10.5; a tap at 10.2 is
        // ignored and a tap at 10.6 advances.
        if (allowTapTime <= 0) return;
        if (Time.time < allowTapTime) return;

        DisableTap();

        if (autoNextLineCoroutine != null)
            StopCoroutine(autoNextLineCoroutine);

        if (DialogController.Instance != null)
        {
            DialogController.Instance.NextAction();
        }
    }

    private void DisableTap()
    {
        allowTapTime = -1f;
    }

    private void EnableTap(float duration)
    {
        allowTapTime = Time.time + duration;
    }

    /// <summary>
    /// Collects each distinct background image name in first-seen order and wraps each as a
    /// BackgroundImage resource; backgrounds A, B, A give two resources, A then B.
    /// </summary>
    public override List<ChapterResource> GetRequiredResource(List<ActionList> dialogs)
    {
        List<ChapterResource> resources = new List<ChapterResource>();

        List<string> requiredBackgrounds = new List<string>();
        for (int i = 0; i < dialogs.Count; i++)
        {
            string bgName = dialogs[i].action.background.bg_image;
            if (requiredBackgrounds.Contains(bgName)) continue;

            requiredBackgrounds.Add(bgName);
        }
        for (int end = requiredBackgrounds.Count, i = 0; i < end; i++)
        {
            resources.Add(new ChapterResource(ChapterResourceType.BackgroundImage, requiredBackgrounds[i]));
        }

        return resources;
    }

}
