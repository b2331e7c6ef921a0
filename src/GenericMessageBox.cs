/*
 * A speech box with a title, content text and a background that can face left or right. Show hands
 * the content and completion callback to the content text, then sizes the background from the
 * content's preferred height before showing it. Hide and ClearContent hide all three parts, and
 * OnEnable clears, so a reused box starts empty.
 */
using UnityEngine;
using System;

public class GenericMessageBox : MessageBox
{
    public int MinimumHeight = 68;

    [SerializeField]
    private MessageBoxText contentText;
    [SerializeField]
    private MessageBoxText titleText;
    [SerializeField]
    private GenericMessageBoxBackground background;
    private Vector3 titleTextPosition;
    public Vector3 contentTextPosition_Left;
    public Vector3 contentTextPosition_Right;

    public bool IsLeft = true;

    public float Height
    {
        // Example: a preferred height of 100 gives 100 * 1.2 + 68 = 188, which Show truncates to
        // an int.
        get { return contentText.PreferedHeight * 1.2f + MinimumHeight; }
    }

    public void Awake()
    {
        // The inspector position is read once as the left-facing one; SetDirection mirrors its x
        // for the right side.
        titleTextPosition = titleText.transform.localPosition;
    }

    public void SetDirection(bool left)
    {
        Vector3 titleTextPos = titleTextPosition;
        // Example: an x of 40 becomes -40 when facing right.
        titleTextPos.x *= left ? 1 : -1;
        titleText.transform.localPosition = titleTextPos;
        contentText.transform.localPosition = left ? contentTextPosition_Left : contentTextPosition_Right;
        background.SetDirection(left);

        IsLeft = left;
        
    }

    public override void Show(String content, String title, Action callback = null)
    {
        if (titleText != null)
        {
            titleText.ShowText(title);
        }
        // The callback goes only to the content text; AsideDialog uses it to switch tapping back
        // on.
        contentText.ShowText(content, callback);

        background.boxHeight = (int)Height;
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

    public void SetTitle(string title)
    {
        titleText.ShowText(title);
    }

    void OnEnable()
    {
        ClearContent();
    }
}
