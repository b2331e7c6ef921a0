/*
 * A message box whose title, content and background are laid out for a left or right speaker. Show
 * fills both texts, then sizes the background from the content's preferred height and opens it.
 * Hide and ClearContent close the texts and the background. OnEnable clears the box each time it
 * is activated, so a box reactivated with SetActive(true) starts empty.
 */
using System;
using UnityEngine;

public class IMMessageBox : MessageBox
{

    [SerializeField]
    private MessageBoxText contentText;
    [SerializeField]
    private MessageBoxText titleText;
    [SerializeField]
    private GenericMessageBoxBackground background;

    /// <summary>
    /// The title's position as set in the editor, used as the left layout; the right layout mirrors
    /// its x.
    /// </summary>
    private Vector3 titleTextPosition;

    public Vector3 contentTextPosition_Left;
    public Vector3 contentTextPosition_Right;

    public int MinimumHeight = 68;

    public bool IsLeft = true;

    void Awake()
    {
        titleTextPosition = titleText.transform.localPosition;
    }

    public void SetDirection(bool left) {
        Vector3 titlePos = titleTextPosition;
        // Always mirrors from the stored position, so a title at x 40 is placed at -40 for the
        // right side, and repeated calls do not flip it back and forth.
        titlePos.x *= left ? 1 : -1;
        titleText.transform.localPosition = titlePos;

        contentText.transform.localPosition = left ? contentTextPosition_Left : contentTextPosition_Right;

        background.SetDirection(left);
        IsLeft = left;
    }

    public override void Show(string content, string title, Action callback = null)
    {
        if (titleText != null) titleText.ShowText(title, null);
        contentText.ShowText(content, callback);
        // Read after the content text is set. Example: a PreferedHeight of 100 and a MinimumHeight
        // of 68 give a height of 120 + 68 = 188.
        background.boxHeight = (int) (contentText.PreferedHeight * 1.2f + MinimumHeight);
        background.ShowBox();
    }

    public override void Hide()
    {
        titleText.HideText();
        contentText.HideText();
        background.HideBox();
    }

    public override void ClearContent()
    {
        titleText.HideText();
        contentText.HideText();
        background.HideBox();
    }

    /// <summary>
    /// An empty or null title hides the title object entirely instead of showing blank text.
    /// </summary>
    public void SetTitle(string title) {
        if(string.IsNullOrEmpty(title)) {
            titleText.gameObject.SetActive(false);
        } else {
            titleText.gameObject.SetActive(true);
            titleText.ShowText(title, null);   
        }
    }

    void OnEnable()
    {
        ClearContent();
    }
}
