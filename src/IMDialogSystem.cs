/*
 * Shows a chat-style story dialog. Each line becomes a pooled message box that slides into a left
 * holder for player lines or a right holder otherwise, older boxes are pushed up, and any text
 * choices pop in as buttons. DoDialogAction drives one line: it hides the previous dialog and the
 * old buttons, places and animates the new box, rescales the choice percentages, schedules the
 * buttons, and can start an auto-advance coroutine. Taps are gated by allowTapTime, which is set
 * once the text finishes or the last timed choice disappears, and a tap or the timer asks
 * DialogController for the next action. onScreenMessageBox and onScreenChoiceButton track what
 * must later be hidden, destroyed or returned to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class IMDialogSystem : Dialog
{

    public RectTransform MessageBoxHolderTrasnform_Right;
    public RectTransform MessageBoxHolderTrasnform_Left;
    public RectTransform TextButtonParentTransform;
    /// <summary>
    /// Sent as the action type of every choice button, and also used as the key type when checking
    /// whether a choice has already been paid for.
    /// </summary>
    private const string textChoiceAPIActionType = "text_choice";

    /// <summary>
    /// Local positions where a new box is placed before it moves to its holder's world position.
    /// </summary>
    [SerializeField]
    private Vector3 animateStartPosition_Left, animateStartPosition_Right;
    [SerializeField]
    private float animationLength;
    [SerializeField]
    protected float textChoiceAnimationLength;

    public TextChoiceButton TextChoiceButton;
    public TextChoiceButton TextChoiceButton_Gem, TextChoiceButton_Percentage , TextChoiceButton_Gem_Percentage;
    public MessageBoxPool BoxPool;

    /// <summary>
    /// The line on screen, or null after HideDialog; it is used to ignore a repeated action and to
    /// spot a repeated speaker.
    /// </summary>
    private DialogActionType currentDialogAction;

    private List<MessageBox> onScreenMessageBox = new List<MessageBox>();
    private List<TextChoiceButton> onScreenChoiceButton = new List<TextChoiceButton>();

    private Coroutine autoNextLineCoroutine;

    /// <summary>
    /// -1 means taps are off; otherwise taps count once Time.time reaches this value.
    /// </summary>
    [SerializeField]
    [ReadOnlyAttribute]
    private float allowTapTime;

    // Use this for initialization
    void Start()
    {
        DisableTap();
    }

    /// <summary>
    /// Stops auto-advance, sends buttons and boxes off screen, clears the current line so the same
    /// action can be shown again later, and turns off taps.
    /// </summary>
    public override void HideDialog()
    {
        if (autoNextLineCoroutine != null) StopCoroutine(autoNextLineCoroutine);
        hideButtons();
        hideMessages();

        currentDialogAction = null;
        DisableTap();
        currentDialogAction = null;

        return;
    }

    public override void DoDialogAction(DialogActionType dialogAction)
    {

        // Receiving the action already on screen again does nothing, so it cannot restart its
        // animations or timers.
        if (dialogAction == currentDialogAction)
        {
            return;
        }

        // A timed line left by a choice stops its timer, so it cannot advance the story again.
        if (autoNextLineCoroutine != null) StopCoroutine(autoNextLineCoroutine);

        if (DialogController.Instance != null) {   
            var previousDialog = DialogController.Instance.PreviousDialog;      
            // Any previous dialog other than this one or a ChatDialog is hidden before the new
            // line appears.
            if (previousDialog != null && previousDialog != this && !(previousDialog is ChatDialog)) {
                DialogController.Instance.PreviousDialog.HideDialog();
            }
        }        

        // True when the new line has the same title and type as the line before; the title is then
        // blanked below so a run of lines from one speaker does not repeat the name.
        bool isSameTitle = currentDialogAction != null && dialogAction.title == currentDialogAction.title && dialogAction.type_id == currentDialogAction.type_id;
        currentDialogAction = dialogAction;
        // Taps stay off until the new text has finished showing.
        allowTapTime = -1;

        bool isPlayerDialog = currentDialogAction.type_id  == (int) Dialog.Type.PlayerDialog;

        string title = getDialogTitle(currentDialogAction);
        string content = currentDialogAction.content;

        hideButtons();
        // Called before the new box is added to the list, so only older boxes move up 300 units;
        // see pushMessageboxUp for how they are recycled.
        pushMessageboxUp(300);


        MessageBox messagebox = BoxPool.GetMessageBox();

        Transform boxTransform = messagebox.transform;

        onScreenMessageBox.Add(messagebox);
        // A pooled box may carry a parent, scale or rotation from its last use, so all three are
        // reset before it is activated.
        boxTransform.SetParent(transform, false);
        boxTransform.localScale = Vector3.one;
        boxTransform.rotation = Quaternion.identity;
        messagebox.gameObject.SetActive(true);

        if (messagebox is GenericMessageBox)
        {
            ((GenericMessageBox) messagebox).SetTitle(title);
        }
            
        Vector3 startPos, endPos, newScale;
        if (isPlayerDialog)
        {
            startPos = animateStartPosition_Left;
            endPos = (MessageBoxHolderTrasnform_Left).transform.position;
            newScale = (MessageBoxHolderTrasnform_Left).transform.localScale;
        }
        else
        {
            startPos = animateStartPosition_Right;
            endPos = (MessageBoxHolderTrasnform_Right).transform.position;
            newScale = (MessageBoxHolderTrasnform_Right).transform.localScale;
        }

        // The start position is local to this dialog, while the target is the holder's world
        // position, which is why DOMove is used below.
        boxTransform.localPosition = startPos;

        // A box reused from the pool may still be fading, so its fade is killed and its alpha
        // restored to full.
        var canvasGroup = boxTransform.GetComponent<CanvasGroup>();
        canvasGroup.DOKill();
        canvasGroup.alpha = 1;
        
        // SetTitle above has already run with the full title; only the text given to Show is
        // blanked.
        if (isSameTitle)
        {
            title = string.Empty;
        }

        // Runs when the content has finished showing. Taps are allowed 0.5 s later, but only for a
        // line without choices; with choices, taps return when the last timed button is removed.
        messagebox.Show(content, title, () => {
            if (currentDialogAction != null && currentDialogAction.text_choice.Count <= 0)
            {
                EnableTap(0.5f);
            }
        });

        boxTransform.DOKill();
        boxTransform.DOMove(endPos, animationLength).SetEase(Ease.OutCubic);        
        // Moves the box last among its siblings so it draws on top of older boxes.
        boxTransform.SetAsLastSibling();

        if (currentDialogAction.text_choice.Count > 0)
        {

            // Cumulative bounds: entry i+1 is the running total of weights up to choice i, with up
            // to ±2 random noise on each positive weight; a noisy weight never drops below 0.
            float[] percentageOfProbality = new float[currentDialogAction.text_choice.Count + 1];
            // The first bound is 0, so choice i's share is bound i+1 minus bound i.
            percentageOfProbality [0] = 0;
            for (int i = 0; i < currentDialogAction.text_choice.Count; i++)
            {
                TextChoice choice = currentDialogAction.text_choice[i];
                if (choice.percentage > 0)
                    percentageOfProbality [i + 1] = percentageOfProbality [i] + Math.Max(0f, choice.percentage + UnityEngine.Random.Range(-2f, 2f));
                else
                    percentageOfProbality [i + 1] = percentageOfProbality [i];
            }
            // Scales the totals so the last bound is 100. Example: weights 30 and 50 give totals
            // 30 and 80, and scaling makes them 37.5 and 100, rounded to one decimal. A total of 0
            // is left as it is, so every share shows 0.
            if (percentageOfProbality[currentDialogAction.text_choice.Count] > 0 && percentageOfProbality[currentDialogAction.text_choice.Count] != 100) {
                float range = percentageOfProbality[currentDialogAction.text_choice.Count];
                float diff = range - 100;
                for (int i = 0; i < currentDialogAction.text_choice.Count; i++)
                {
                    percentageOfProbality [i + 1] = percentageOfProbality [i + 1] - diff * percentageOfProbality [i + 1] / (range);
                    percentageOfProbality [i + 1] = (float) Math.Round(percentageOfProbality [i + 1] , 1);
                }
            }
            for (int i = 0; i < currentDialogAction.text_choice.Count; i++)
            {
                TextChoice choice = currentDialogAction.text_choice[i];
                // Choices with a negative percentage keep their value and get a button without a
                // percentage. Example: weights 30, -1, 50 give bounds 30, 30, 80, which scale to
                // 37.5, 37.5, 100, so the shares become 37.5, -1 (unchanged) and 62.5.
                if (choice.percentage >= 0)
                {
                    choice.percentage = percentageOfProbality [i + 1] - percentageOfProbality [i];
                }
            }
           

            // All buttons become tappable at the same moment, longestdelay plus one pop-in length.
            // Example: animationLength 0.3, textChoiceAnimationLength 0.4 and three choices give
            // delays 0.6, 0.8 and 1.0 and a longestdelay of 1.2, so each button waits until 1.6 s.
            var longestdelay = animationLength * 2 + currentDialogAction.text_choice.Count * textChoiceAnimationLength * 0.5f;
            for (int i = 0; i < currentDialogAction.text_choice.Count; i++)
            {
                TextChoice choice = currentDialogAction.text_choice[i];

                var button = setupTextChoiceButton(choice);
                Button UIButton = button.GetComponent<Button>();
                // Buttons stay inert until every one of them has popped in.
                UIButton.interactable = false;

                // Each button starts at zero scale and pops in one after another, half a pop-in
                // length apart.
                button.transform.localScale = Vector3.zero;

                var delay = animationLength * 2 + i * textChoiceAnimationLength * 0.5f;

                button.transform
                      .DOScale(Vector3.one, textChoiceAnimationLength)
                      .SetDelay(delay)
                      .SetEase(Ease.OutBack)
                      .OnComplete(() => {
                    // enable choice button after full delay
                    DOVirtual.DelayedCall(longestdelay - delay, () =>
                    {
                        // A button hidden meanwhile (the dialog moved on) stays off.
                        if (!onScreenChoiceButton.Contains(button)) return;
                        UIButton.interactable = true;
                        // A timed choice shows a countdown. It is moved one level up in the
                        // hierarchy while keeping its world position, then shrinks and is
                        // destroyed once its timer ends.
                        if (choice.timer > 0)
                        {
                        
                            // start timer
                            button.SetTimerDisplay(choice.timer);
                            button.transform.SetParent(button.transform.parent.parent, true);
                            button.transform.DOScale(Vector3.zero, 0.2f)
                                  .SetEase(Ease.OutCubic)
                                  .SetDelay(choice.timer)
                                  .OnComplete(() => {
                                      // The expired button leaves the tracked list; when none
                                      // remain, a tap can advance the story.
                                      onScreenChoiceButton.Remove(button);

                                      // If this is the last button to be destroyed, allow tapping
                                      if (onScreenChoiceButton.Count <= 0)
                                      {
                                          EnableTap(0.5f);
                                      }
                                      Destroy(button.gameObject);
                                  });
                        } 

                    }, true);
                });
            }

        }

        if (currentDialogAction.timer > 0)
        {
            // The line advances by itself after the timer; a tap, the next line or hiding the
            // dialog stops this coroutine.
            autoNextLineCoroutine = StartCoroutine(autoNextLine(currentDialogAction.timer));
        }
    }

    /// <summary>
    /// Picks one of four prefabs: a percentage of zero or more selects a percentage variant, and a
    /// gem cost above zero selects a gem variant. Example: gem 5 with percentage -1 uses
    /// TextChoiceButton_Gem. The button gets the choice's target, dependency, cost and book and
    /// chapter ids. Its API content reads "row_&lt;current desc id&gt;_choice_&lt;choice id&gt;",
    /// so desc id 12 and choice 3 give "row_12_choice_3". It is added to onScreenChoiceButton so
    /// the hide and timer logic can find it.
    /// </summary>
    private TextChoiceButton setupTextChoiceButton(TextChoice choice)
    {
        TextChoiceButton prefabButton;

        if (choice.percentage >= 0) {
            prefabButton = choice.gem > 0 ? TextChoiceButton_Gem_Percentage : TextChoiceButton_Percentage;
        } else {
            prefabButton = choice.gem > 0 ? TextChoiceButton_Gem : TextChoiceButton;
        }
            
        TextChoiceButton spawnedButton = Instantiate(prefabButton, Vector3.zero, Quaternion.identity, TextButtonParentTransform);
        spawnedButton.NextDesID = choice.choice_next_desc_id;
        spawnedButton.DependentKey = choice.choice_dependent_key;
        spawnedButton.DependentValue = choice.choice_dependent_value;

        spawnedButton.contentText.text = choice.choice_content;
        spawnedButton.RequiredGem = choice.gem;
        spawnedButton.ChoiceBookID = DialogController.Instance.BookID;
        spawnedButton.ChoiceChapterID = DialogController.Instance.ChapterID;

        spawnedButton.APIActionType = textChoiceAPIActionType;
        spawnedButton.APIActionContent = "row_" + DialogController.Instance.GetCurrectDesID() + "_choice_" + choice.choice_id;
        // With no GameData instance, the choice counts as not paid.
        spawnedButton.PaidedChoice = GameData.instance == null ? false : GameData.instance.getPaidActionByKey(textChoiceAPIActionType, spawnedButton.APIActionContent);

        spawnedButton.Percentage = choice.percentage;

        onScreenChoiceButton.Add(spawnedButton);

        return spawnedButton;
    }

    /// <summary>
    /// For a player line with an empty title, the saved player name for the current book and
    /// chapter is used; any other title is returned unchanged. The player check reads
    /// currentDialogAction, which the caller has already set to dialogAction.
    /// </summary>
    private string getDialogTitle(DialogActionType dialogAction)
    {        
        // get player name is title is player dialog
        bool isPlayerDialog = currentDialogAction.type_id == (int) Dialog.Type.PlayerDialog;
        string title = dialogAction.title;

        if (isPlayerDialog && string.IsNullOrEmpty(title))
        {
            if (DialogController.Instance != null) {          
                int bookID = DialogController.Instance.BookID;
                int chapterID = DialogController.Instance.ChapterID;
                title = GamePlayerPrefs.loadPlayerData(GameData.GET_PLAYER_NAME_KEY, bookID, chapterID);
            }
        }

        return title;
    }

    /// <summary>
    /// Waits the line's timer, then turns taps off so a late tap cannot skip a second line, and
    /// moves to the next action.
    /// </summary>
    private IEnumerator autoNextLine(float time)
    {
        yield return new WaitForSeconds(time);

        DisableTap();

        if (DialogController.Instance != null) {          
            DialogController.Instance.NextAction();
        }
    }

    /// <summary>
    /// Loops over a copy because the completion callbacks remove boxes from the list. A box whose
    /// new local y goes above 1000 is turned off and returned to the pool; for example, a box at
    /// 800 pushed by 300 ends at 1100 and is recycled.
    /// </summary>
    private void pushMessageboxUp(int distance)
    {
        var allBoxes = this.onScreenMessageBox.ToArray();
        foreach (var item in allBoxes)
        {
            Transform boxTransform = item.transform;
            Vector3 endPosition = boxTransform.localPosition;
            endPosition.y += distance;

            boxTransform.DOKill();
            boxTransform.DOLocalMove(endPosition, animationLength)
                        .SetEase(Ease.OutCubic)
                        .OnComplete(()=>{
                            if (endPosition.y > 1000f)
                            {
                                boxTransform.gameObject.SetActive(false);
                                BoxPool.ReturnMessageBox(item);
                                onScreenMessageBox.Remove(item);
                            }
                        });      
        }
    }

    /// <summary>
    /// Slides each box sideways off screen: a left box goes to x 800, a right box to x -800, and a
    /// box that is not a GenericMessageBox goes to 800. Boxes leave the list at once, but each one
    /// goes back to the pool only when its slide has finished.
    /// </summary>
    private void hideMessages()
    {

        var allBoxes = this.onScreenMessageBox.ToArray();
        foreach (var item in allBoxes)
        {
            Transform boxTransform = item.transform;
            float toPositionX = 800f;
            if (item is GenericMessageBox) {
                if (((GenericMessageBox) item).IsLeft) {
                    toPositionX = 800f;
                } else {
                    toPositionX = -800f;
                }
            }
                
            boxTransform.DOKill();
            boxTransform.DOLocalMoveX(toPositionX, animationLength)
                        .SetEase(Ease.OutCubic)
                        .OnComplete(()=>{
                            boxTransform.gameObject.SetActive(false);
                            BoxPool.ReturnMessageBox(item);
                        });              
            onScreenMessageBox.Remove(item);
        }
    }

    /// <summary>
    /// Killing tweens first also cancels a timed button's shrink, so its completion callback never
    /// runs. Clearing the list makes any pending enable callback see these buttons as gone and
    /// leave them off.
    /// </summary>
    private void hideButtons()
    {
        foreach (var item in onScreenChoiceButton)
        {
            // Turn off interaction
            item.GetComponent<Button>().interactable = false;

            item.transform.DOKill();
            // The button moves one level up in the hierarchy and keeps its world position while it
            // shrinks and is destroyed.
            item.transform.SetParent(item.transform.parent.parent, true);
            item.transform.DOScale(Vector3.zero, 0.2f)
                .SetEase(Ease.OutCubic)
                .OnComplete(() => {
                    Destroy(item.gameObject);
                });        
        }
        
        onScreenChoiceButton.Clear();
    }

    /// <summary>
    /// Ignored while taps are off (-1) or before allowTapTime. Turning taps off first means one tap
    /// advances only one line, and the auto-advance timer is stopped so it cannot advance a second
    /// time.
    /// </summary>
    public void OnClick() {
        if (allowTapTime <= 0 || Time.time < allowTapTime) {
            return;
        }
            
        DisableTap();

        if (autoNextLineCoroutine != null) StopCoroutine(autoNextLineCoroutine);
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
    /// Collects each distinct background image name in order of first appearance; backgrounds x, y,
    /// x give two resources, x then y.
    /// </summary>
    public override List<ChapterResource> GetRequiredResource(List<ActionList> dialogs)
    {
        List<ChapterResource> requiredResources = new List<ChapterResource>();
        List<string> backgroundImage_AssetList = new List<string>();
        for (int i = 0; i < dialogs.Count; i++)
        {
            string bg_image = dialogs[i].action.background.bg_image;
            if (backgroundImage_AssetList.Contains(bg_image))
            {
                continue;
            }
            backgroundImage_AssetList.Add(bg_image);
        }
        for (int i = 0; i < backgroundImage_AssetList.Count; i++)
        {
            requiredResources.Add(new ChapterResource(ChapterResourceType.BackgroundImage, backgroundImage_AssetList[i]));
        }
        return requiredResources;
    }
}
