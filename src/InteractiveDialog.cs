/*
 * Places tappable choice markers over an image from dialog action data. DoDialogAction hides the
 * previous dialog and any old markers. It then spawns one ButtonPrefab per image choice at a world
 * position derived from image pixel coordinates, fills in its choice data and scales it in. Update
 * raycasts the first touch or a left click into 2D physics and clicks an interactable marker.
 * HideDialog shrinks and destroys the markers and disables the component. GetRequiredResource
 * lists the distinct background images.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class InteractiveDialog : Dialog
{
    public GameObject ButtonPrefab;
    private const string InteractiveChoiceAPIActionType = "interactive_choice";
    private Touch touch;  
    public float animationDuration = 0.2f;
    /// <summary>
    /// Markers currently on screen; hideElement empties it as soon as their shrink tweens start.
    /// </summary>
    private List<InteractiveChoiceButton> onScreenChoiceButton = new List<InteractiveChoiceButton>();
    private void Update()
    {
        if (!IsActive)
        {
            return;
        }
        if (Input.touchCount > 0)
        {
            touch = Input.GetTouch(0);
            // Only the first frame of a touch counts, so a held finger clicks once.
            if (touch.phase == TouchPhase.Began)
            {
                Vector3 wp = Camera.main.ScreenToWorldPoint(touch.position);
                // A zero-direction 2D raycast returns the collider that contains the world point.
                RaycastHit2D hit = Physics2D.Raycast(wp, Vector2.zero);
                if (hit.collider != null)
                {
                    InteractiveChoiceButton button = hit.collider.GetComponent<InteractiveChoiceButton>();
                    if (button != null)
                    {
                        Debug.Log("I'm hitting " + hit.collider.name);
                        // Markers stay non-interactable while they scale in or out.
                        if (button.interactable)
                        {
                            button.OnClick();
                        }
                    }
                }
            }
        }
        // A touch device also reports each tap as a mouse click, so the mouse is read only when
        // there is no touch; otherwise one tap would click the marker twice.
        else if (Input.GetMouseButtonDown(0))
        {
            Vector3 wp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            RaycastHit2D hit = Physics2D.Raycast(wp, Vector2.zero);
            if (hit.collider != null)
            {
                InteractiveChoiceButton button = hit.collider.GetComponent<InteractiveChoiceButton>();
                if (button != null)
                {
                    Debug.Log("I'm hitting " + hit.collider.name);
                    if (button.interactable)
                    {
                        button.OnClick();
                    }
                }
            }
        }
    }

    public override void DoDialogAction(DialogActionType dialogAction)
    {
        if (DialogController.Instance != null)
        {
            Dialog prevDialog = DialogController.Instance.PreviousDialog;
            // The previous dialog is hidden only when it is a different one, so this dialog never
            // calls HideDialog on itself here.
            if (prevDialog != null && prevDialog != this)
            {
                DialogController.Instance.PreviousDialog.HideDialog();
            }
        }

        // Clears markers left from an earlier call before new ones are placed.
        hideElement();
        List<ImageChoice> imageChoices = dialogAction.image_choice;

        foreach (var choice in imageChoices)
        {
            //伸縮比例
            float stretchScale = 100;
            //示意圖寬度
            uint imageWidth = 1024;
            //示意圖高度
            uint imageHeight = 1024;

            Vector3 target = new Vector3(imageHeight, imageWidth, 0);
            Vector3 pos = new Vector3(choice.positionX, choice.positionY, -1);
            // Converts image pixels to world units around the image centre: a choice at (612, 312)
            // becomes ((612-512)/100, (312-512)/100, -1/100) = (1, -2, -0.01).
            pos = (pos - target / 2) / stretchScale;

            GameObject o = Instantiate(ButtonPrefab);
            o.transform.position = pos;

            InteractiveChoiceButton button = o.GetComponent<InteractiveChoiceButton>();
            // A prefab without the component gets one added, so every marker can be clicked.
            if (button == null)
            {
                button = o.AddComponent<InteractiveChoiceButton>();
            }

            o.name = choice.choice_next_desc_id.ToString();
            button.NextDesID = choice.choice_next_desc_id;
            
            
            button.DependentKey = choice.choice_dependent_key;
            button.DependentValue = choice.choice_dependent_value;
            button.RequiredGem = choice.gem;
            
            button.ChoiceBookID = DialogController.Instance.BookID;
            button.ChoiceChapterID = DialogController.Instance.ChapterID;
            button.APIActionType = InteractiveChoiceAPIActionType;
            // Example: current description 7 and choice 2 give "row_7_choice_2".
            button.APIActionContent = "row_" + DialogController.Instance.GetCurrectDesID() + "_choice_" + choice.choice_id;
            // In the editor with no GameData instance the choice is treated as unpaid; otherwise
            // GameData looks up the paid state by action type and this content key.
            button.PaidedChoice = GameData.instance == null && Application.isEditor ? false : GameData.instance.getPaidActionByKey(InteractiveChoiceAPIActionType, button.APIActionContent);

            onScreenChoiceButton.Add(button);

            // Stops any running tween on the marker, then grows it from zero to its prefab scale;
            // clicks are allowed only once that tween completes.
            button.transform.DOKill();
            button.interactable=false;
            var buttonTransform = button.transform;
            var originalScale = buttonTransform.localScale;
            buttonTransform.localScale = Vector3.zero;
            buttonTransform.DOScale(originalScale, animationDuration).SetEase(Ease.OutExpo).OnComplete(() =>
            {
                button.interactable=true;
            });

        }

        // Enabling the component lets Update poll for clicks again.
        enabled = true;
        IsActive = true;
    }

    public override List<ChapterResource> GetRequiredResource(List<ActionList> dialogs)
    {
        List<ChapterResource> retResource = new List<ChapterResource>();
        List<string> required = new List<string>();
        // Keeps the first occurrence of each background path in dialog order, so paths a, b, a
        // yield two resources, a then b.
        for (int i = 0; i < dialogs.Count; i++)
        {
            var item = dialogs[i];
            string assetPath = item.action.background.bg_image;

            if (required.Contains(assetPath))
            {
                continue;
            }
            required.Add(assetPath);
        }

        for (int i = 0; i < required.Count; i++)
        {
            retResource.Add(new ChapterResource(ChapterResourceType.BackgroundImage, required[i]));
        }

        return retResource;
    }

    public override void HideDialog()
    {
        hideElement();
        IsActive = false;
        enabled = false;
    }

    private void hideElement()
    {
        if (onScreenChoiceButton.Count>0)
        {
            var buttonTobeClear= onScreenChoiceButton.ToArray();
            foreach (var item in buttonTobeClear)
            {
                item.interactable = false;
                item.transform.DOKill();
                item.transform.DOScale(Vector3.zero, animationDuration).SetEase(Ease.OutExpo).OnComplete(() =>
                {
                    Destroy(item.gameObject);
                });
            }
            // Cleared before the shrink tweens finish, so a following DoDialogAction starts with
            // an empty list while the old markers are still shrinking.
            onScreenChoiceButton.Clear();
        }
        
    }
}
