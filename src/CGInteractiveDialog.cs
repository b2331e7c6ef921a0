/*
 * Shows an action's text and a set of image choice buttons, each built from a preloaded prefab
 * named after its object id. Each new action first hides the previous dialog, shrinks and destroys
 * the buttons already on screen, pops the text in again and then lays out the new choices from the
 * preset tables or from custom positions. Buttons grow in one after another and become clickable
 * only when their own animation ends. HideDialog animates the text and buttons away, and
 * GetRequiredResource lists the prefabs and backgrounds that must be loaded beforehand.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CGInteractiveDialog : Dialog {
    /// <summary>
    /// Sent as each button's action type and used with the button's content string to look up
    /// whether the choice was already paid.
    /// </summary>
    private const string imageChoiceAPIActionType = "image_choice";

    [SerializeField]
    private CanvasGroup gemChoiceSubmitCanvas;

    [SerializeField]
    private TMP_Text gemLabel;

    [SerializeField]
    private MessageBoxText contentText;

    public float animationDuration = 0.4f;

    public Vector3 buttonScale = new Vector3(0.7f, 0.7f, 1f);
    /// <summary>
    /// Offset added only to table positions; custom positions are used as given.
    /// </summary>
    public Vector2 ChoicePositionCenter = new Vector2(0, 200);

    /// <summary>
    /// Buttons currently on screen; emptied as soon as their shrink-and-destroy tweens are started.
    /// </summary>
    private List<ImageChoiceButton> onScreenChoiceButton = new List<ImageChoiceButton>();
    ImageChoiceButton selectedButton = null;

    // array is start with first choice (index = 1) not default (index = 0) so must -1 before used
    private Vector2[][] DefaultChoicePosition = {
        new Vector2[] { // 1 field
            new Vector2(-20,-100)
        },
        new Vector2[] { // 2 fields
            new Vector2(150,0),
            new Vector2(-230,-150)
        },
        new Vector2[] { // 3 
            new Vector2(181,100),
            new Vector2(-160,-80),
            new Vector2(184,-294)
        },
        new Vector2[] { // 4 
            new Vector2(53,100),
            new Vector2(-259,29),
            new Vector2(-120,-309),
            new Vector2(184,-184)
        },
        new Vector2[] { // 5 
            new Vector2(30,250),
            new Vector2(-230,0),
            new Vector2(170,0),
            new Vector2(-190,-300),
            new Vector2(110,-300)
        }
    };

    /// <summary>
    /// The text stays hidden until the first action shows it.
    /// </summary>
    private void Start() {
        contentText.HideText();
    }
	
    /// <summary>
    /// The IsActive check stops a second hide from starting the exit animations again.
    /// </summary>
    public override void HideDialog() {
        if (!IsActive) {
            return;
        }

        hideElement();
        IsActive = false;

    }

    public override void DoDialogAction(DialogActionType dialogAction) {

        if (DialogController.Instance != null) {
            Dialog previousDialog = DialogController.Instance.PreviousDialog;
            if (previousDialog != null && previousDialog != this) {
                DialogController.Instance.PreviousDialog.HideDialog();
            }
        }
        contentText.ShowText(dialogAction.content, null);

        if (onScreenChoiceButton.Count > 0) {
            // The destroy callbacks capture each item, so clearing the list right after does not
            // stop the objects from being destroyed.
            ImageChoiceButton[] imageChoices = onScreenChoiceButton.ToArray();
            foreach (ImageChoiceButton item in imageChoices) {
                item.GetComponent<Button>().interactable = false;

                // Any running pop-in tween is stopped first so the shrink does not fight it.
                item.transform.DOKill();
                item.transform.DOScale(Vector3.zero, animationDuration).SetEase(Ease.OutBack).OnComplete(() => {
                    Destroy(item.gameObject);
                });
            }

            onScreenChoiceButton.Clear();
        }

        

        if (selectedButton != null) {
            selectedButton = null;
        }


        // The text pops in once per action, and a later HideDialog animates it out even when the
        // action has no choices. A shrink still running from HideDialog is stopped, so it cannot
        // clear the new text.
        contentText.transform.DOKill();
        contentText.transform.localScale = Vector3.zero;
        contentText.transform.DOScale(Vector3.one, animationDuration).SetEase(Ease.OutBack);
        IsActive = true;

        // An action without choices shows only its text.
        if (dialogAction.image_choice.Count <= 0) {
            return;
        }

        for (int i = 0; i < dialogAction.image_choice.Count; i++) {
            ImageChoice choice = dialogAction.image_choice[i];

            // The choice is built from the preloaded "image_choice_" prefab; a choice whose prefab is
            // not loaded is skipped, but its index still takes its layout slot.
            GameObject prefab = ChapterResourcesLoader.Instance.GetResource(ChapterResourceType.ButtonPrefab, "image_choice_" + choice.choice_obj_id) as GameObject;
            if (prefab == null) {
                continue;
            }
            GameObject choiceObject = Instantiate<GameObject>(prefab);
            ImageChoiceButton button = choiceObject.GetComponent<ImageChoiceButton>();
            if (button == null) {
                button = choiceObject.AddComponent<ImageChoiceButton>();
            }
            choiceObject.SetActive(true);
            // The parent is set before localPosition is assigned further down, so the world
            // position kept here is replaced.
            choiceObject.transform.SetParent(transform);

            Vector2 position;
            // Example with 3 table-placed choices: index 1 takes DefaultChoicePosition[2][1] =
            // (-160, -80), plus the center (0, 200), giving (-160, 120).
            if (dialogAction.image_choice.Count <= DefaultChoicePosition.GetLength(0)  && !choice.useCustomPosition) {
                position = DefaultChoicePosition[dialogAction.image_choice.Count - 1][i] + ChoicePositionCenter;
            } else {
                position = new Vector2(choice.positionX, choice.positionY);
            }
            button.OriginalScale = new Vector3(0.7f, 0.7f, 1f);
            button.NextDesID = choice.choice_next_desc_id;
            button.DependentKey = choice.choice_dependent_key;
            button.DependentValue = choice.choice_dependent_value;
            button.RequiredGem = choice.gem;
            button.ChoiceBookID = DialogController.Instance.BookID;
            button.ChoiceChapterID = DialogController.Instance.ChapterID;
            button.APIActionType = imageChoiceAPIActionType;
            // Example: current description id 12 and choice_id 3 give "row_12_choice_3".
            button.APIActionContent = "row_" + DialogController.Instance.GetCurrectDesID() + "_choice_" + choice.choice_id;

            // In the editor without GameData the choice counts as unpaid; otherwise the
            // paid-action record for this type and content decides.
            button.PaidedChoice = GameData.instance == null && Application.isEditor ? false : GameData.instance.getPaidActionByKey(imageChoiceAPIActionType, button.APIActionContent);

            Button UIButton = button.GetComponent<Button>();
            // Only a Button added here gets a listener forwarding to button.OnClick; a Button
            // already on the prefab keeps its own wiring.
            if (UIButton == null) {
                UIButton = button.gameObject.AddComponent<Button>();
                UIButton.onClick.AddListener(delegate {
                    button.OnClick();
                });
            }

            onScreenChoiceButton.Add(button);

            button.transform.DOKill();
            // The button starts at zero scale and stays unclickable until its pop-in finishes.
            UIButton.interactable = false;
            button.transform.localPosition = position;
            button.transform.localScale = Vector3.zero;
            // Each index waits i × 0.4 × 0.5 seconds, so three choices start at 0, 0.2 and 0.4
            // seconds.
            button.transform.DOScale(button.OriginalScale, animationDuration).SetDelay(i * animationDuration * 0.5f).SetEase(Ease.OutBack).OnComplete(() => {
                UIButton.interactable = true;
            });
        }
    }

    /// <summary>
    /// The text shrinks and is then hidden; buttons shrink and are destroyed, the same way
    /// DoDialogAction clears them.
    /// </summary>
    private void hideElement() {
        contentText.transform.DOScale(Vector3.zero, animationDuration).SetEase(Ease.OutBack).OnComplete(()=> {
            contentText.HideText();
        });

        if (onScreenChoiceButton.Count > 0) {
            ImageChoiceButton[] imageChoices = onScreenChoiceButton.ToArray();
            foreach (ImageChoiceButton item in imageChoices) {
                item.GetComponent<Button>().interactable = false;

                item.transform.DOKill();
                item.transform.DOScale(Vector3.zero, animationDuration).SetEase(Ease.OutBack).OnComplete(() => {
                    Destroy(item.gameObject);
                });
            }

            onScreenChoiceButton.Clear();
        }

        

        if (selectedButton != null) {
            selectedButton = null;
        }
    }

    /// <summary>
    /// The choices' button prefabs and, as in the background dialog, each background once; empty or
    /// null names are dropped so no resource is requested without a name.
    /// </summary>
    public override List<ChapterResource> GetRequiredResource(List<ActionList> dialogs) {
        List<ChapterResource> resourceList = new List<ChapterResource>();
        List<string> uniqueBackground = new List<string>();
        for (int i = 0; i < dialogs.Count; i++) {
            // Only the first dialog entry of each action is read, and prefab entries are not
            // deduplicated: two actions using object 7 add image_choice_7 twice.
            foreach (ImageChoice choice in dialogs[i].action.dialog[0].image_choice) {
                resourceList.Add(new ChapterResource(ChapterResourceType.ButtonPrefab, "image_choice_" + choice.choice_obj_id));
            }
            string bgName = dialogs[i].action.background.bg_image;
            if (uniqueBackground.Contains(bgName)) {
                continue;
            }
            uniqueBackground.Add(bgName);
        }

        for (int i = 0; i < uniqueBackground.Count; i++) {
            resourceList.Add(new ChapterResource(ChapterResourceType.BackgroundImage, uniqueBackground[i]));
        }

        // Prefab names always carry the prefix, so this only removes backgrounds without a name.
        resourceList.RemoveAll(x => string.IsNullOrEmpty(x.Name));

        return resourceList;
    }
}
