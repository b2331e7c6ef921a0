/*
 * Shows a visual-novel style chat one line at a time. DoDialogAction slides the speaking character
 * and a pooled message box onto the screen, or reuses the ones already shown, and spawns choice
 * buttons that pop in one after another and all become clickable together. Before each line,
 * hideUnusedElement animates away every character and box whose key differs from the new line's
 * and destroys all choice buttons. Taps are gated by allowTapTime: DisableTap closes them, and
 * EnableTap opens them shortly after a box finishes its text or after the last timed choice
 * expires. OnClick, or the autoNextLine coroutine for timed lines, then asks DialogController for
 * the next action. GetRequiredResource lists the characters, backgrounds and dress IDs a chapter
 * needs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// A Dialog whose on-screen state lives in three collections: characters keyed by prefab name,
/// boxes keyed by title, and the live choice buttons.
/// </summary>
public class ChatDialogSystem : Dialog
{
    /// <summary>
    /// The holder's world position is where a box moves to, and its localScale is the size the box
    /// grows to. Player lines use the left holder.
    /// </summary>
    public RectTransform MessageBoxHolderTrasnform_Right;
    public RectTransform MessageBoxHolderTrasnform_Left;
    /// <summary>
    /// World positions where an entering character stops. The player goes on the left, everyone
    /// else on the right.
    /// </summary>
    public RectTransform CharacterPositionTransform_Left;
    public RectTransform CharacterPositionTransform_Right;
    /// <summary>
    /// Parent of every choice button. It is moved under the current box each time a box shows text.
    /// </summary>
    public RectTransform TextButtonParentTransform;

    /// <summary>
    /// Joined with char_id by getCharacterPrefabName. The result is both the resource name to load
    /// and the key in onScreenCharacter.
    /// </summary>
    protected const string prefabPrefix_PlayerCharacter = "myChar_"; // Prefab that can be dressed
    protected const string prefabPrefix_NPCCharacter = "char_"; // Prefab that cannot be dressed (NPC, etc.)
    /// <summary>
    /// Sent as each button's APIActionType, and used with APIActionContent as the key for the
    /// paid-choice lookup in GameData.
    /// </summary>
    protected const string textChoiceAPIActionType = "text_choice";

    /// <summary>
    /// Local positions where characters and boxes start when they enter and return to when they
    /// leave.
    /// </summary>
    [SerializeField]
    protected Vector3 animateStartPosition_Left,
        animateStartPosition_Right;

    /// <summary>
    /// animationLength is the enter and leave tween time. textChoiceAnimationLength is each
    /// button's pop-in time, and half of it is the stagger between buttons.
    /// </summary>
    [SerializeField]
    protected float animationLength, textChoiceAnimationLength;

    // Choice
    public TextChoiceButton TextChoiceButton, TextChoiceButton_Gem, TextChoiceButton_Percentage, TextChoiceButton_Gem_Percentage;

    // Message Box
    public MessageBoxPool BoxPool;

    // Dialog State
    protected DialogActionType currentDialogAction;
    /// <summary>
    /// Kept so a tap, the next line or HideDialog can stop the pending automatic advance.
    /// </summary>
    protected Coroutine autoNextLineCoroutine;

    /// <summary>
    /// -1 means taps are closed. Any other value is the Time.time after which OnClick accepts a
    /// tap.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    private float allowTapTime;

    // Init
    protected Dictionary<string, MessageBox> onScreenMessageBox = new Dictionary<string, MessageBox>();
    /// <summary>
    /// The key is the name built by getCharacterPrefabName. An entry is removed as soon as its
    /// leave animation starts, not when it ends.
    /// </summary>
    protected Dictionary<string, CharacterHandler> onScreenCharacter = new Dictionary<string, CharacterHandler>();
    /// <summary>
    /// Buttons still shown. Delayed callbacks check membership here to learn whether their button
    /// was dismissed in the meantime.
    /// </summary>
    protected List<TextChoiceButton> onScreenChoiceButton = new List<TextChoiceButton>();

    /// <summary>
    /// Text Button movement postion offset added to the specified MessageBox one
    /// </summary>
    public Vector3 TextButtonPositionOffset = new Vector3(0f, 85f, 0f);
    /// <summary>
    /// Extra wait after the last button's staggered start before all buttons become interactable
    /// together.
    /// </summary>
    public float textChoiceEnableTime = 0.3f;

    /// <summary>
    /// Taps stay closed until the first line has shown its text.
    /// </summary>
    private void Start()
    {
        DisableTap();
    }

    /// <summary>
    /// An index out of range gives null instead of throwing.
    /// </summary>
    public TextChoiceButton GetOnScreenChoiceButton(int index)
    {
        if (onScreenChoiceButton != null && index < onScreenChoiceButton.Count && index >= 0)
            return onScreenChoiceButton[index];
        return null;
    }

    /// <summary>
    /// hideUnusedElement with its default arguments removes every character and box whose key is
    /// not "all", and every choice button.
    /// </summary>
    public override void HideDialog()
    {
        if (autoNextLineCoroutine != null)
            StopCoroutine(autoNextLineCoroutine);
        hideUnusedElement();
        DisableTap();
        // With no current action, pending Show callbacks skip their EnableTap.
        currentDialogAction = null;
    }

    public override void DoDialogAction(DialogActionType dialogAction)
    {
        if (DialogController.Instance != null)
        {
            // Hides the dialog that ran before, unless it is this one or a ChatDialog.
            Dialog previousDialog = DialogController.Instance.PreviousDialog;
            if (previousDialog != null && previousDialog != this && !(previousDialog is ChatDialog))
                DialogController.Instance.PreviousDialog.HideDialog();
        }

        // A timed line left by a choice stops its timer, so it cannot advance the story again.
        if (autoNextLineCoroutine != null)
            StopCoroutine(autoNextLineCoroutine);

        // Must be set before getDialogTitle is called, because that method reads this field rather
        // than its own argument.
        currentDialogAction = dialogAction;

        // Closed here and reopened only by a finished box text or by the last timed choice
        // expiring.
        DisableTap();

        bool isPlayerSpeaking = (currentDialogAction.type_id == (int) Dialog.Type.PlayerDialog);
        string characterPrefabName = getCharacterPrefabName(currentDialogAction);
        string dialogContent = currentDialogAction.content;
        string dialogTitile = getDialogTitle(currentDialogAction);

        // Keeps only the box with this title and the character with this prefab name. Two lines in
        // a row from the same speaker keep both on screen, and the text is appended to the same
        // box.
        hideUnusedElement(dialogTitile, characterPrefabName);

        #region Character

        // A character not yet on screen is loaded from ChapterResourcesLoader and animated in. One
        // already shown only plays its end emotion and effect.
        if (!string.IsNullOrEmpty(characterPrefabName) && !onScreenCharacter.ContainsKey(characterPrefabName))
        {
            GameObject loadedCharacterGO = ChapterResourcesLoader.Instance.GetResource(ChapterResourceType.Character, characterPrefabName) as GameObject;
            if (loadedCharacterGO == null)
            {
                Debug.LogError("Character not found!");
            }
            else
            {
                CharacterHandler newCharacter = loadedCharacterGO.GetComponent<CharacterHandler>();

                // Registered before the tween, so a following line with the same name takes the
                // reuse branch even while this one is still entering.
                onScreenCharacter.Add(characterPrefabName, newCharacter);

                Transform characterTransform = newCharacter.transform;
                characterTransform.SetParent(transform, false);
                
                // rotationScale is the final scale. Non-player characters end at (-1, 1, 1), so
                // they are mirrored horizontally.
                Vector3 animationStartPosition, endPosition, rotationScale = Vector3.one;

                if (isPlayerSpeaking)
                {
                    animationStartPosition = animateStartPosition_Left;
                    endPosition = CharacterPositionTransform_Left.position;
                }
                else
                {
                    animationStartPosition = animateStartPosition_Right;
                    endPosition = CharacterPositionTransform_Right.position;
                    rotationScale.x *= -1;
                }

                // Starts shrunk to zero at the local start position. DOMove below then moves it to
                // a world-space end position.
                characterTransform.localPosition = animationStartPosition;
                characterTransform.localScale = Vector3.zero;
                characterTransform.rotation = Quaternion.identity;

                newCharacter.gameObject.SetActive(true);

                // init emotion
                newCharacter.ChangeEmotion(currentDialogAction.start_emotion_id);
                // The start emotion and background show while entering. characterDoAction switches
                // to the end ones once the scale tween completes.
                newCharacter.ChangeBackGroundImage(currentDialogAction.start_char_bg_id);

                // load player custom dress up
                CharacterDressUp characterDressUpHandler = newCharacter.GetComponent<CharacterDressUp>();
                // Only prefabs with a CharacterDressUp component get the player's saved appearance
                // loaded onto them.
                if (characterDressUpHandler != null)
                {
                    int bookID = DialogController.Instance.BookID;
                    int chapterID = DialogController.Instance.ChapterID;

                    characterDressUpHandler.LoadPlayerChosenCharacterPart(part: CharacterDressUp.CustomCharacterPartType.emotion, bookID: bookID, chapterID: chapterID);
                    characterDressUpHandler.LoadPlayerChosenDress(part: CharacterDressUp.DressUpPartType.SelectedOutfit, bookID: bookID, chapterID: chapterID); // selected normal outfit or event override outfit
                    characterDressUpHandler.LoadPlayerChosenDress(part: CharacterDressUp.DressUpPartType.Hair, bookID: bookID, chapterID: chapterID);
                    characterDressUpHandler.LoadPlayerChosenDress(part: CharacterDressUp.DressUpPartType.HairBack, bookID: bookID, chapterID: chapterID);
                    characterDressUpHandler.LoadPlayerChosenDress(part: CharacterDressUp.DressUpPartType.HeadDress, bookID: bookID, chapterID: chapterID);
                    characterDressUpHandler.LoadPlayerChosenDress(part: CharacterDressUp.DressUpPartType.Necklace, bookID: bookID, chapterID: chapterID);
                }

                // animate
                characterTransform.DOKill();

                // The DOKill just above drops any tween still running on this transform, such as a
                // leave tween from hideUnusedElement, so it cannot shrink or deactivate the
                // character afterwards.
                characterTransform.DOMove(endPosition, animationLength)
                                  .SetEase(Ease.OutCubic);

                // The completion callback uses the dialogAction argument captured here, not
                // whatever line is current when the tween ends.
                characterTransform.DOScale(rotationScale, animationLength)
                                  .SetEase(Ease.OutCubic)
                                  .OnComplete(()=>{
                                      characterDoAction(newCharacter, dialogAction);
                                  });
            }
        }
        else if (!string.IsNullOrEmpty(characterPrefabName) && onScreenCharacter.ContainsKey(characterPrefabName))
        {
            // do action
            characterDoAction(onScreenCharacter[characterPrefabName], dialogAction);
        }

        #endregion

        #region MessageBox

        // With empty content no box is created or updated, and nothing in this region opens taps.
        if (!string.IsNullOrEmpty(dialogContent))
        {
            MessageBox messageBox;
            Transform messageboxTransform;
            Vector3 endPosition;

            // Boxes are keyed by title. A new title gets a pooled box, and a repeated title adds
            // text to the box already shown.
            if (!onScreenMessageBox.ContainsKey(dialogTitile)) // New Box
            {
                // If the pool gives null, no box appears for this line.
                messageBox = BoxPool.GetMessageBox();
                if (messageBox != null)
                {
                    messageboxTransform = messageBox.transform;

                    // Registered at once, so the next line with the same title reuses this box
                    // even mid-animation.
                    onScreenMessageBox.Add(dialogTitile, messageBox);

                    messageboxTransform.SetParent(transform, false);

                    messageboxTransform.localScale = Vector3.zero;
                    messageboxTransform.rotation = Quaternion.identity;

                    messageBox.gameObject.SetActive(true);

                    // Only GenericMessageBox supports direction, title and Height. Other boxes
                    // skip these steps and the height offset.
                    if (messageBox is GenericMessageBox)
                    {
                        ((GenericMessageBox)messageBox).SetDirection(isPlayerSpeaking);
                        ((GenericMessageBox)messageBox).SetTitle(dialogTitile);
                    }

                    // The box grows from zero to the holder's localScale while moving from the
                    // start position to the holder.
                    Vector3 animationStartPosition, scale;

                    if (isPlayerSpeaking)
                    {
                        animationStartPosition = animateStartPosition_Left;

                        endPosition = MessageBoxHolderTrasnform_Left.transform.position;

                        scale = MessageBoxHolderTrasnform_Left.transform.localScale;
                    }
                    else
                    {
                        animationStartPosition = animateStartPosition_Right;

                        endPosition = MessageBoxHolderTrasnform_Right.transform.position;

                        scale = MessageBoxHolderTrasnform_Right.transform.localScale;
                    }

                    messageboxTransform.localPosition = animationStartPosition;

                    // Each pooled box is expected to carry a CanvasGroup. It stays invisible until
                    // the move ends, then fades in over 0.2 s.
                    CanvasGroup messageboxCanvasGroup = messageboxTransform.GetComponent<CanvasGroup>();
                    messageboxCanvasGroup.DOKill();
                    messageboxCanvasGroup.alpha = 0f;

                    //animate
                    messageboxTransform.DOKill();
                    messageboxTransform.DOScale(scale, animationLength)
                                       .SetEase(Ease.OutCubic);

                    messageboxTransform.DOMove(endPosition, animationLength)
                                       .SetEase(Ease.OutCubic)
                                       .OnComplete(() => {
                                            messageboxCanvasGroup.DOFade(1f, 0.2f);

                                            // The callback checks the line current when the text
                                            // finishes, which may be a later one. It opens taps
                                            // 0.5 s later only when that line has no choices.
                                            messageBox.Show(dialogContent, dialogTitile, ()=>{
                                                if (currentDialogAction != null 
                                                    && currentDialogAction.text_choice.Count <= 0)
                                                    EnableTap(0.5f);
                                            });

                                            // Places the button parent at the box, raises it by
                                            // TextButtonPositionOffset, then lowers it by the box
                                            // height. Example: with the default 85 and Height 200,
                                            // it ends 115 local units below the box's position.
                                            TextButtonParentTransform.position = endPosition;

                                            TextButtonParentTransform.localPosition += TextButtonPositionOffset;

                                            if (messageBox is GenericMessageBox)
                                            {
                                                Vector3 boxHeightOffset = new Vector3(0f, -((GenericMessageBox)messageBox).Height, 0f);
                                                TextButtonParentTransform.localPosition += boxHeightOffset;
                                            }
                                        });

                    // Draws the box above its siblings.
                    messageboxTransform.SetAsLastSibling();
                }
            }
            else // para add on
            {
                // A reused box is not moved or rescaled. It only shows the new text, and the
                // button parent is placed again from its current position.
                messageBox = onScreenMessageBox[dialogTitile];
                messageboxTransform = messageBox.transform;

                messageBox.Show(dialogContent, dialogTitile, ()=>{
                    if (currentDialogAction != null && currentDialogAction.text_choice.Count <= 0)
                        EnableTap(0.5f);
                });

                TextButtonParentTransform.position = messageBox.transform.position;

                TextButtonParentTransform.localPosition += TextButtonPositionOffset;

                if (messageBox is GenericMessageBox)
                {
                    Vector3 boxHeightOffset = new Vector3(0f, -((GenericMessageBox)messageBox).Height, 0f);
                    TextButtonParentTransform.localPosition += boxHeightOffset;
                }

                messageboxTransform.SetAsLastSibling();
            }
        }
        
        #endregion

        #region Create Choice Buttons

        // A line with choices never opens taps through its box. Only the expiry of its last timed
        // choice does.
        if (currentDialogAction.text_choice.Count > 0)
        {
            // setup Percentage

            float[] choiceRanges = new float[currentDialogAction.text_choice.Count + 1];

            // choiceRanges[i+1] is the running total up to and including choice i. A negative
            // percentage marks a choice that doesn't show a percentage. It, and a weight of 0, adds
            // nothing to the total, so its slot repeats the previous value. A noisy weight never
            // drops below 0.
            choiceRanges[0] = 0f;

            for (int i = 0; i < currentDialogAction.text_choice.Count; i ++)
            {
                TextChoice choice = currentDialogAction.text_choice[i];

                if (choice.percentage > 0f)
                    choiceRanges[i + 1] = choiceRanges[i] + System.Math.Max(0f, choice.percentage + Random.Range(-2f, 2f));
                else
                    choiceRanges[i + 1] = choiceRanges[i];
            }

            // The vote percentages are turned into running totals. Each positive one gets up to ±2
            // of random jitter, so the totals rarely end exactly at 100. If they don't, every running
            // total is scaled down by its share of the overshoot and rounded to one decimal place.
            // Example: with 50 and 52, the totals are 50 and 102, and they become 49 and 100. A
            // total of 0 is left as it is, so every share shows 0.
            if(choiceRanges[currentDialogAction.text_choice.Count] > 0f && choiceRanges[currentDialogAction.text_choice.Count] != 100f)
            {
                float currentMax = choiceRanges[currentDialogAction.text_choice.Count];
                float dif = currentMax - 100f;
                for (int j = 0; j < currentDialogAction.text_choice.Count; j ++)
                {
                    // Subtracting dif * t / currentMax from a total t is the same as t * 100 /
                    // currentMax. The last total becomes exactly 100 before rounding.
                    choiceRanges[j + 1] -= dif * choiceRanges[j + 1] / currentMax;
                    choiceRanges[j + 1] = (float)System.Math.Round(choiceRanges[j + 1], 1);
                }
            }

            // Each shown share is the gap between neighbouring totals. Example: totals 0, 49, 100
            // give 49 and 51. Choices with a negative percentage keep it, so they stay without a
            // percentage display.
            for (int i = 0; i < currentDialogAction.text_choice.Count; i ++)
            {
                TextChoice choice = currentDialogAction.text_choice[i];

                if (choice.percentage >= 0f)
                    choice.percentage = choiceRanges[i + 1] - choiceRanges[i];
            }

            // This is the start delay of the last button plus textChoiceEnableTime. Example:
            // animationLength 0.5, textChoiceAnimationLength 0.4, three choices and 0.3 give
            // delays 1.0, 1.2 and 1.4 and longestdelay 1.7.
            float longestdelay = animationLength * 2 + (currentDialogAction.text_choice.Count - 1) * textChoiceAnimationLength * 0.5f + textChoiceEnableTime;

            for (int i = 0; i < currentDialogAction.text_choice.Count; i ++)
            {
                TextChoice choice = currentDialogAction.text_choice[i];
                
                TextChoiceButton button = setupTextChoiceButton(choice);

                Button UIButton = button.GetComponent<Button>();
                // Buttons start invisible and not clickable, so nothing can be chosen while they
                // pop in.
                UIButton.interactable = false;

                button.transform.localScale = Vector3.zero;

                // Twice animationLength leaves room for the character and box to finish entering.
                // Each later button then starts half a pop-in time after the one before.
                float delay = animationLength * 2 + (i * textChoiceAnimationLength * 0.5f);
                
                button.transform.DOScale(Vector3.one, textChoiceAnimationLength)
                            .SetDelay(delay)
                            .SetEase(Ease.OutBack)
                            .OnComplete (() => {

                                // Waiting longestdelay minus its own delay lines every button up.
                                // In the example above, all three become clickable 2.1 s after the
                                // line starts.
                                DOVirtual.DelayedCall(longestdelay - delay, () => {

                                    // A button hidden meanwhile (the dialog moved on) stays off.
                                    if (!onScreenChoiceButton.Contains(button))
                                        return;
                                    UIButton.interactable = true;

                                    // setup timer
                                    if (choice.timer > 0) 
                                    {
                                        // A timed choice shows a draining fill, is moved to its
                                        // grandparent keeping its world position, and shrinks away
                                        // after choice.timer seconds.
                                        button.SetTimerDisplay(choice.timer);
                                        button.transform.SetParent(button.transform.parent.parent, true);

                                        button.transform.DOScale(Vector3.zero, 0.2f)
                                                .SetEase(Ease.OutCubic)
                                                .SetDelay(choice.timer)
                                                .OnComplete( () => {
                                                    onScreenChoiceButton.Remove(button);

                                                    // Taps open only once no buttons remain, so an
                                                    // untimed choice still on screen keeps them closed.
                                                    if (onScreenChoiceButton.Count <= 0)
                                                        EnableTap(0.5f);

                                                    Destroy(button.gameObject);
                                                });
                                    }
                                });
                            });
            }
        }

        #endregion

        // If the line has a timer, it advances by itself. A tap (through OnClick), the next line
        // or hiding the dialog cancels this coroutine.
        if (currentDialogAction.timer > 0)
            autoNextLineCoroutine = StartCoroutine(autoNextLine(currentDialogAction.timer));
    }

    #region Private Members

    /// <summary>
    /// Picks one of four prefabs. A percentage of 0 or more selects a percentage variant, and a gem
    /// cost above 0 selects a gem variant. Example: percentage -1 and gem 5 give
    /// TextChoiceButton_Gem.
    /// </summary>
    private TextChoiceButton setupTextChoiceButton(TextChoice choice)
    {
        TextChoiceButton prefab;

        if (choice.percentage >= 0f)
        {
            prefab = (choice.gem <= 0) ? TextChoiceButton_Percentage : TextChoiceButton_Gem_Percentage;
        }
        else
        {
            prefab = (choice.gem <= 0) ? TextChoiceButton : TextChoiceButton_Gem;
        }

        var button = Instantiate(prefab, Vector3.zero, Quaternion.identity, TextButtonParentTransform);
        
        button.NextDesID = choice.choice_next_desc_id;
        button.DependentKey = choice.choice_dependent_key;
        button.DependentValue = choice.choice_dependent_value;
        button.contentText.text = choice.choice_content;
        button.RequiredGem = choice.gem;

        button.ChoiceBookID =  DialogController.Instance.BookID;
        button.ChoiceChapterID = DialogController.Instance.ChapterID;
        button.APIActionType = textChoiceAPIActionType;
        // Example: description row 12 and choice 3 give "row_12_choice_3". This string is also the
        // paid-action key checked below.
        button.APIActionContent = "row_" + DialogController.Instance.GetCurrectDesID() + "_choice_" + choice.choice_id;
        // Without GameData.instance, the choice counts as not paid.
        button.PaidedChoice = GameData.instance == null ? false : GameData.instance.getPaidActionByKey(textChoiceAPIActionType, button.APIActionContent);

        // The Percentage setter only writes its label for values of 0 or more.
        button.Percentage = choice.percentage;

        // Once registered, hideUnusedElement dismisses the button and the delayed enable check
        // finds it.
        onScreenChoiceButton.Add(button);

        return button;
    }

    /// <summary>
    /// For setting the MessageBox title on screen
    /// </summary>
    private string getDialogTitle(DialogActionType dialogAction)
    {
        // Reads currentDialogAction rather than dialogAction. Both callers pass that same object,
        // so the result stays the same.
        bool isPlayerSpeaking = (currentDialogAction.type_id == (int) Dialog.Type.PlayerDialog);

        string dialogTitle = dialogAction.title;

        // Only player lines with an empty title fall back to the player name saved for this book
        // and chapter. Other lines keep their own title, even if it is empty.
        if (isPlayerSpeaking && string.IsNullOrEmpty(dialogTitle) && DialogController.Instance != null)
        {
            int bookID = DialogController.Instance.BookID;
            int chapterID = DialogController.Instance.ChapterID;
            dialogTitle = GamePlayerPrefs.loadPlayerData(GameData.GET_PLAYER_NAME_KEY, bookID, chapterID);
        }

        return dialogTitle;
    }

    /// <summary>
    /// For selecting the prefab that matched the current char_id & type_id
    /// </summary>
    private string getCharacterPrefabName(DialogActionType dialogAction)
    {
        // Lines with no character return null, so DoDialogAction shows no character.
        // GetRequiredResource later drops this null.
        if(dialogAction.char_id <= 0)
            return null;
        
        bool isPlayerSpeaking = (dialogAction.type_id == (int) Dialog.Type.PlayerDialog);

        string characterPrefabName = isPlayerSpeaking ? prefabPrefix_PlayerCharacter : prefabPrefix_NPCCharacter;
        // Example: char_id 3 gives "myChar_3" for a player line and "char_3" for any other.
        characterPrefabName = characterPrefabName + dialogAction.char_id;

        return characterPrefabName;
    }

    /// <summary>
    /// Change the specified character emotion and do dialog effect
    /// </summary>
    private void characterDoAction(CharacterHandler character, DialogActionType dialogAction)
    {
        // Runs after a character's entry tween, or at once for a character already on screen.
        character.ChangeEmotion(dialogAction.end_emotion_id);
        character.ChangeBackGroundImage(dialogAction.end_char_bg_id);

        // Do Character Dialog Effect
        int dialogEffect = dialogAction.dialog_effect_id;

        switch (dialogEffect)
        {
            // Effect 1 is the only one handled; other ids do nothing. Shake: 0.5 s, strength 10,
            // vibrato 20, randomness 90, no snapping, no fade-out.
            case 1: // shake
                character.transform.DOShakePosition(0.5f, 10f, 20, 90f, false, false);
                break;
        }
    }

    private IEnumerator autoNextLine(float time)
    {
        yield return new WaitForSeconds(time);

        // Closes taps first, so a tap landing while the next line starts cannot advance twice.
        DisableTap();

        if (DialogController.Instance != null)
            DialogController.Instance.NextAction();
    }

    #endregion

    /// <summary>
    /// Hides what not required to show on next dialog and destroys invisiable elements
    /// </summary>
    private void hideUnusedElement(string messageBoxID = "all", string characterID = "all")
    {
        /// Characters
        var removedCharacters = onScreenCharacter
                                .Where(character => character.Key != characterID)
                                .ToArray();

        // The ToArray snapshot lets entries be removed from the dictionary inside the loop without
        // breaking the enumeration.
        foreach (var character in removedCharacters)
        {
            Transform characterTransform = character.Value.transform;

            Vector3 animationEndPosition = animateStartPosition_Left;
            
            // A character left of the parent's centre goes back to the left start position, and
            // any other to the right.
            if (characterTransform.localPosition.x > 0f)
                animationEndPosition = animateStartPosition_Right;

            //animate
            characterTransform.DOKill();

            characterTransform.DOScale(Vector3.zero, animationLength)
                           .SetEase(Ease.OutCubic);

            characterTransform.DOLocalMove(animationEndPosition, animationLength)
                              .SetEase(Ease.OutCubic)
                              .OnComplete(() => {
                                  // Characters are only deactivated after leaving, not destroyed.
                                  characterTransform.gameObject.SetActive(false);
                              });

            // Removed before the tween ends, so a following line with this name loads it as a new
            // entry.
            onScreenCharacter.Remove(character.Key);
        }

        /// MessageBox
        var removedMessageBoxs = onScreenMessageBox
                                 .Where(messageBox => messageBox.Key != messageBoxID)
                                 .ToArray();
        
        foreach (var item in removedMessageBoxs)
        {
            Transform boxTransform = item.Value.transform;
            Vector3 animationEndPosition = animateStartPosition_Left;
            // Boxes that are not GenericMessageBox always leave to the left.
            if (item.Value is GenericMessageBox)
            {
                if (!((GenericMessageBox) item.Value).IsLeft)
                    animationEndPosition = animateStartPosition_Right;
            }
            //animate
            boxTransform.DOKill();

            boxTransform.DOScale(Vector3.zero, animationLength)
                        .SetEase(Ease.OutCubic);

            boxTransform.DOLocalMove(animationEndPosition, animationLength)
                        .SetEase(Ease.OutCubic)
                        .OnComplete(() => {
                            boxTransform.gameObject.SetActive(false);
                            // The box is returned to the pool only after its leave tween finishes.
                            BoxPool.ReturnMessageBox(item.Value);
                        });

            onScreenMessageBox.Remove(item.Key);
        }

        /// TextChoice
        foreach (var item in onScreenChoiceButton)
        {
            // Disabled at once, so the button cannot be clicked while it shrinks.
            item.GetComponent<Button>().interactable = false;
            // Kills the pop-in or timed shrink tween. Their completion callbacks then never run,
            // which is why the delayed enable checks list membership.
            item.transform.DOKill();

            // Moved up one level keeping its world position, then destroyed once it has shrunk.
            item.transform.SetParent(item.transform.parent.parent, true);
            item.transform.DOScale(Vector3.zero, 0.2f)
                            .SetEase(Ease.OutCubic)
                            .OnComplete( () => {
                                Destroy(item.gameObject);
                            });
        }


        // Cleared after the loop, because the loop enumerates this same list.
        onScreenChoiceButton.Clear();
    }

    public void OnClick()
    {
        // Rejects taps while closed (-1) or before the time set by EnableTap.
        if (allowTapTime <= 0f || Time.time < allowTapTime)
            return;

        // One accepted tap closes taps again until the next line reopens them.
        DisableTap();

        if (autoNextLineCoroutine != null)
            StopCoroutine(autoNextLineCoroutine);
        
        if (DialogController.Instance != null)
            DialogController.Instance.NextAction();
    }

    #region Tap

    private void DisableTap()
    {
        allowTapTime = -1;
    }

    private void EnableTap(float duration)
    {
        // Example: Time.time 10 and duration 0.5 accept taps from 10.5 on.
        allowTapTime = Time.time + duration;
    }

    #endregion

    /// <summary>
    /// Needs DialogController.Instance and at least one entry in each action's dialog list. Only
    /// the first dialog of each action is examined.
    /// </summary>
    public override List<ChapterResource> GetRequiredResource(List<ActionList> dialogs)
    {
        List<ChapterResource> requiredResource = new List<ChapterResource>();

        int bookID = DialogController.Instance.BookID;
        int chapterID = DialogController.Instance.ChapterID;

        List<string> requiredCharacter = new List<string>();
        List<string> requiredBackgroundImage = new List<string>();

        List<string> requiredCharPartID = new List<string>();
        List<string> requiredDressID = new List<string>();

        for (int i = 0; i < dialogs.Count; i++)
        {
            DialogActionType actionType = dialogs[i].action.dialog[0];

            string characterPrefabName = getCharacterPrefabName(actionType);

            // Contains keeps each prefab name and background once. A null name from a line with no
            // character can be added once and is removed at the end.
            if (!requiredCharacter.Contains(characterPrefabName))
                requiredCharacter.Add(characterPrefabName);

            string backgroundID = dialogs[i].action.background.bg_image;

            if (!requiredBackgroundImage.Contains(backgroundID))
                requiredBackgroundImage.Add(backgroundID);
        }

        #region Add to List

        // Character
        for (int i = 0; i < requiredCharacter.Count; i ++)
        {
            // Every character and background found above becomes one ChapterResource entry.
            requiredResource.Add(new ChapterResource(ChapterResourceType.Character, requiredCharacter[i]));
        }

        // BG
        for (int i = 0; i < requiredBackgroundImage.Count; i ++)
        {
            requiredResource.Add(new ChapterResource(ChapterResourceType.BackgroundImage, requiredBackgroundImage[i]));
        }

        // Emotion CharacterPart
        requiredResource.Add(new ChapterResource(ChapterResourceType.CharacterPart, CharacterDressUp.GetPlayerChosenID(CharacterDressUp.CustomCharacterPartType.emotion, bookID, chapterID)));
        
        // Dress
        requiredResource.Add(new ChapterResource(ChapterResourceType.Dress, CharacterDressUp.GetPlayerChosenID(CharacterDressUp.DressUpPartType.NormalOutfit, bookID, chapterID)));
        // All of the player's chosen dress IDs are listed, whatever characters the chapter uses,
        // including both the normal and the event override outfit.
        requiredResource.Add(new ChapterResource(ChapterResourceType.Dress, CharacterDressUp.GetPlayerChosenID(CharacterDressUp.DressUpPartType.EventOverrideOutfit, bookID, chapterID)));
        requiredResource.Add(new ChapterResource(ChapterResourceType.Dress, CharacterDressUp.GetPlayerChosenID(CharacterDressUp.DressUpPartType.Hair, bookID, chapterID)));
        requiredResource.Add(new ChapterResource(ChapterResourceType.Dress, CharacterDressUp.GetPlayerChosenID(CharacterDressUp.DressUpPartType.HairBack, bookID, chapterID)));
        requiredResource.Add(new ChapterResource(ChapterResourceType.Dress, CharacterDressUp.GetPlayerChosenID(CharacterDressUp.DressUpPartType.HeadDress, bookID, chapterID)));
        requiredResource.Add(new ChapterResource(ChapterResourceType.Dress, CharacterDressUp.GetPlayerChosenID(CharacterDressUp.DressUpPartType.Necklace, bookID, chapterID)));
        
        #endregion

        // Entries whose Name is null or empty are dropped before the list is returned.
        requiredResource.RemoveAll(x => string.IsNullOrEmpty(x.Name));

        return requiredResource;
    }
}
