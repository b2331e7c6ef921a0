/*
 * Shows a set of picture choices over a faded background and hands the chosen one to its button.
 * DoDialogAction fades in the background on first show and pops in the text. It clears the
 * previous buttons and builds one for each choice, either from the player's dressed-up character
 * or from a chapter button prefab. Each button is placed at a preset slot or at the choice's own
 * coordinates. Selecting a button reveals the submit button and the gem cost. ConfirmChoice passes
 * the pick to the button's OnClick, and hideElement tears everything down again.
 * GetRequiredResource names the same resources the two loaders look up.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ImageChoiceDialog : Dialog {
    /// <summary>
    /// Joined with choice_obj_id to name a Character resource; loadPlayerCharacterAsImageChoice and
    /// GetRequiredResource build the same name, so both must keep using this prefix.
    /// </summary>
    private const string prefabPrefix_PlayerCharacter = "myChar_";
    private const string prefabPrefix_NPCCharacter = "char_";
    
    /// <summary>
    /// Stamped on every choice button as its action type, and paired with the button's content
    /// string as the key for the paid-action lookup.
    /// </summary>
    private const string imageChoiceAPIActionType = "image_choice";
    
    [SerializeField]
    private CanvasGroup dialogBackground;
    /// <summary>
    /// Row n-1 holds the offsets for a set of n choices, one per choice index, and each offset is
    /// added to ChoicePositionCenter. For example, the second of two choices lands at (-230,-150) +
    /// (0,200) = (-230,50). There are five rows, so only sets of one to five choices use these
    /// presets.
    /// </summary>
    private Vector2[][] DefaultChoicePosition = new Vector2[][] {
        new Vector2[] {
            new Vector2(-20,-100)
        },
        new Vector2[] {
            new Vector2(150,0),
            new Vector2(-230,-150)
        },
        new Vector2[] {
            new Vector2(181,100),
            new Vector2(-160,-80),
            new Vector2(184,-294)
        },
        new Vector2[] {
            new Vector2(53,100),
            new Vector2(-259,29),
            new Vector2(-120,-309),
            new Vector2(184,-184)
        },
        new Vector2[] {
            new Vector2(30,250),
            new Vector2(-230,0),
            new Vector2(170,0),
            new Vector2(-190,-300),
            new Vector2(110,-300)
        }
    };
    /// <summary>
    /// Length of every fade and scale tween here, and the unit of the stagger between button
    /// pop-ins.
    /// </summary>
    public float animationDuration = 0.4f;
    public Vector3 buttonScale = new Vector3(0.7f, 0.7f, 1);

    [SerializeField]
    private Button submitButton;
    [SerializeField]
    private CanvasGroup gemChoiceSubmitCanvas;
    [SerializeField]
    private TMP_Text gemLabel;
    /// <summary>
    /// Added only to preset positions; choices placed by their own positionX/positionY ignore it.
    /// </summary>
    public Vector2 ChoicePositionCenter = new Vector2(0, 200);

    [SerializeField]
    private MessageBoxText contentText;
    
    /// <summary>
    /// Buttons now on screen, in creation order. It is emptied as soon as their shrink-and-destroy
    /// tweens start, so new buttons can be added while the old ones are still animating out.
    /// </summary>
    private List<ImageChoiceButton> onScreenChoiceButton = new List<ImageChoiceButton>();
    /// <summary>
    /// Choice picked but not yet confirmed; null means nothing is pending. SelectButton compares
    /// against it to decide whether the gem panel fades or snaps.
    /// </summary>
    private ImageChoiceButton selectedButton;

    /// <summary>
    /// Background, submit button and text stay hidden until the first action shows them.
    /// </summary>
    private void Start()
    {
        dialogBackground.gameObject.SetActive(false);
        submitButton.gameObject.SetActive(false);
        contentText.HideText();
    }

    /// <summary>
    /// Does nothing when already hidden. IsActive drops to false at once, while the fade-out tweens
    /// are still running.
    /// </summary>
    public override void HideDialog()
    {
        if (IsActive == false) {
            return;
        }

        hideElement();
        IsActive = false;
    }

    /// <summary>
    /// Builds the screen for one action and leaves IsActive true. Each call replaces any choices
    /// and pending selection left over from the previous call.
    /// </summary>
    public override void DoDialogAction(DialogActionType dialogAction)
    {
        // Closes whichever other dialog was showing before this one takes over.
        if (DialogController.Instance != null) {
            Dialog previousDialog = DialogController.Instance.PreviousDialog;

            if (previousDialog != null && previousDialog != this) {
                DialogController.Instance.PreviousDialog.HideDialog();
            }
        }
        
        // The background fades in only on first show. Later actions swap the choices over the
        // background already showing. A fade-out still running from HideDialog is stopped, so it
        // cannot switch the background off again.
        if (IsActive == false) {
            dialogBackground.DOKill();
            dialogBackground.gameObject.SetActive(true);
            dialogBackground.alpha = 0;
            dialogBackground.DOFade(1, animationDuration);
        }
        
        contentText.ShowText(dialogAction.content);
        
        // Each old button is made non-clickable first, so it cannot be chosen while it shrinks. It
        // is destroyed only when its shrink ends.
        if (onScreenChoiceButton.Count > 0) { // remove all the buttons on the screen
            ImageChoiceButton[] buttonArray = onScreenChoiceButton.ToArray();
            foreach (var choiceButton in buttonArray) {
                choiceButton.GetComponent<Button>().interactable = false;
                choiceButton.transform.DOKill();
                choiceButton.transform.DOScale(Vector3.zero, animationDuration).SetEase(Ease.OutExpo)
                    .OnComplete(() => {
                        Destroy(choiceButton.gameObject);
                    });
            }
            
            onScreenChoiceButton.Clear();
        }
        
        // A pending pick from the previous set is dropped, and the submit button shrinks away with
        // it.
        if(selectedButton != null) {
            selectedButton = null;
            submitButton.transform.DOScale(Vector3.zero, animationDuration).SetEase(Ease.OutExpo)
                .OnComplete(() => {
                    submitButton.gameObject.SetActive(false);
                });
        }

        // The text pops in once per action, with or without choices; a shrink still running from
        // HideDialog is stopped, so it cannot clear the new text.
        this.contentText.transform.DOKill();
        this.contentText.transform.localScale = Vector3.zero;
        this.contentText.transform.DOScale(Vector3.one, animationDuration).SetEase(Ease.OutExpo);
        this.IsActive = true;

        // The old choices are already cleared, so an action with no choices shows only the text.
        if (dialogAction.image_choice.Count <= 0) {
            return;
        }

        for(int i = 0; i < dialogAction.image_choice.Count; i ++) {
            ImageChoice choiceData = dialogAction.image_choice[i];
            ImageChoiceButton choiceButton = null;
            
            // The player's character is used only when both the choice and the action flag it;
            // every other case loads a prefab.
            if(choiceData.is_player && dialogAction.is_my_char) {
                choiceButton = loadPlayerCharacterAsImageChoice(choiceData);
            } else {
                choiceButton = loadPrefabAsImageChoice(choiceData);
            }

            // A choice whose resource is missing is skipped, but i still advances. The remaining
            // buttons therefore keep their own preset slots, and the preset row is still chosen by
            // the full choice count.
            if (choiceButton == null) {
                continue;
            }
            
            Vector2 choicePosition;
            // GetLength(0) of the jagged array is its row count, 5. With 1 to 5 choices a preset
            // is used; with 6 or more, each choice's own coordinates are used.
            if(dialogAction.image_choice.Count <= this.DefaultChoicePosition.GetLength(0)) {
                choicePosition = this.DefaultChoicePosition[dialogAction.image_choice.Count - 1][i] + ChoicePositionCenter;
            } else {
                choicePosition = new Vector2(choiceData.positionX, choiceData.positionY);
            }
            
            // Every choice scales to 0.7 × 0.7 on appear; Highlight and Dim on the button may rely
            // on this value.
            choiceButton.OriginalScale = new Vector3(0.7f, 0.7f, 1);
            choiceButton.NextDesID = choiceData.choice_next_desc_id;
            choiceButton.DependentKey = choiceData.choice_dependent_key;
            choiceButton.DependentValue = choiceData.choice_dependent_value;
            choiceButton.RequiredGem = choiceData.gem;
            choiceButton.ChoiceBookID = DialogController.Instance.BookID;
            choiceButton.ChoiceChapterID = DialogController.Instance.ChapterID;
            choiceButton.APIActionType = ImageChoiceDialog.imageChoiceAPIActionType;
            // Identifies this choice for payment. For example, if GetCurrectDesID() gives 12 and
            // choice_id is 3, the content is "row_12_choice_3".
            choiceButton.APIActionContent = "row_" + DialogController.Instance.GetCurrectDesID() + "_choice_" + choiceData.choice_id;
            // The conditional binds after &&. In the editor with no GameData the choice counts as
            // unpaid; otherwise GameData reports whether this type and content pair was already
            // paid.
            choiceButton.PaidedChoice = GameData.instance == null && Application.isEditor ? false :
                GameData.instance.getPaidActionByKey(ImageChoiceDialog.imageChoiceAPIActionType, choiceButton.APIActionContent);

            Button UIButton = choiceButton.GetComponent<Button>();

            // The click-to-SelectButton listener is wired only when the Button is added here. A
            // Button that already exists on the prefab keeps whatever onClick it was built with.
            if (UIButton == null)
            {
                UIButton = choiceButton.gameObject.AddComponent<Button>();
                UIButton.onClick.AddListener(() => { this.SelectButton(choiceButton); });
            }

            onScreenChoiceButton.Add(choiceButton);

            choiceButton.transform.DOKill();
            // Clicks stay off until the pop-in tween completes.
            UIButton.interactable = false;
            choiceButton.transform.localPosition = choicePosition;
            choiceButton.transform.localScale = Vector3.zero;
            
            // Pop-ins are staggered by half a duration per index. With 0.4 s, the third button (i
            // = 2) starts at 0.4 s and ends at 0.8 s.
            choiceButton.transform.DOScale(choiceButton.OriginalScale, animationDuration).SetDelay(i * animationDuration * 0.5f)
                .SetEase(Ease.OutExpo).OnComplete(()=> {
                    UIButton.interactable = true;
                });
        }
    }

    /// <summary>
    /// Clones the ButtonPrefab resource named "image_choice_" plus the choice's object id and
    /// parents it under this dialog. Returns null if that resource is absent. An ImageChoiceButton
    /// is added if the prefab lacks one.
    /// </summary>
    private ImageChoiceButton loadPrefabAsImageChoice(ImageChoice choiceData)
    {
        string prefabName = "image_choice_" + choiceData.choice_obj_id;
        GameObject prefab = ChapterResourcesLoader.Instance.GetResource(ChapterResourceType.ButtonPrefab, prefabName) as GameObject;
        
        if(prefab == null) {
            return null;
        }
        
        GameObject charClone = Instantiate<GameObject>(prefab);
        ImageChoiceButton imageButton = charClone.GetComponent<ImageChoiceButton>();
        
        if(imageButton == null) {
            imageButton = charClone.AddComponent<ImageChoiceButton>();
        }
        
        charClone.SetActive(true);
        charClone.transform.SetParent(this.transform);
        
        CharacterHandler characterHandler = imageButton.GetComponent<CharacterHandler>();
        if (characterHandler != null) {
            // Gem-priced choices get background image 3, and free ones get 0, when the clone has a
            // CharacterHandler.
            if (choiceData.gem > 0) {
                characterHandler.ChangeBackGroundImage(3);
            } else {
                characterHandler.ChangeBackGroundImage(0);
            }
        }
        return imageButton;
    }
    
    /// <summary>
    /// Clones the player's character prefab and dresses it to preview the choice. Returns null if
    /// the prefab or its CharacterHandler is missing.
    /// </summary>
    private ImageChoiceButton loadPlayerCharacterAsImageChoice(ImageChoice choiceData)
    {
        string prefabName = ImageChoiceDialog.prefabPrefix_PlayerCharacter + choiceData.choice_obj_id;
        
        GameObject prefab = ChapterResourcesLoader.Instance.GetResource(ChapterResourceType.Character, prefabName) as GameObject;
        if(prefab == null) {
            return null;
        }
        CharacterHandler playerChar = prefab.GetComponent<CharacterHandler>();
        
        if(playerChar == null) {
            return null;
        }
        
        CharacterHandler charClone = Instantiate<CharacterHandler>(playerChar);
        
        Transform charTransform = charClone.transform;
        charTransform.SetParent(this.transform);
        charTransform.gameObject.SetActive(true);
        
        CharacterDressUp charDress = charClone.GetComponent<CharacterDressUp>();
        if(charDress != null) {
            int bookID = DialogController.Instance.BookID;
            int chapterID = DialogController.Instance.ChapterID;

            // The player's saved face and clothes for this book and chapter are applied first. The
            // branch below then overrides only the part this choice is about, so the preview shows
            // the current look with one item changed.
            charDress.LoadPlayerChosenCharacterPart(CharacterDressUp.CustomCharacterPartType.emotion, bookID, chapterID);
            charDress.LoadPlayerChosenDress(CharacterDressUp.DressUpPartType.SelectedOutfit, bookID, chapterID);
            charDress.LoadPlayerChosenDress(CharacterDressUp.DressUpPartType.Hair, bookID, chapterID);
            charDress.LoadPlayerChosenDress(CharacterDressUp.DressUpPartType.HairBack, bookID, chapterID);
            charDress.LoadPlayerChosenDress(CharacterDressUp.DressUpPartType.HeadDress, bookID, chapterID);
            charDress.LoadPlayerChosenDress(CharacterDressUp.DressUpPartType.Necklace, bookID, chapterID);
            
            // A hair choice loads both the front piece and the piece named with a "_back" suffix.
            // Outfit and event-outfit choices both replace SelectedOutfit.
            if(choiceData.choice_dependent_key == GameData.CHOOSE_CHAR_FACE_KEY) {
                charDress.LoadCharacterPart(CharacterDressUp.CustomCharacterPartType.emotion, choiceData.choice_dependent_value);
            } else if(choiceData.choice_dependent_key == GameData.CHOOSE_CHAR_HAIR_KEY) {
                charDress.LoadDress(CharacterDressUp.DressUpPartType.Hair, choiceData.choice_dependent_value);
                charDress.LoadDress(CharacterDressUp.DressUpPartType.HairBack, choiceData.choice_dependent_value + "_back");
            } else if(choiceData.choice_dependent_key == GameData.CHOOSE_CHAR_OUTFIT_KEY) {
                charDress.LoadDress(CharacterDressUp.DressUpPartType.SelectedOutfit, choiceData.choice_dependent_value);
            } else if(choiceData.choice_dependent_key == GameData.CHOOSE_CHAR_NECKLACE_KEY) {
                charDress.LoadDress(CharacterDressUp.DressUpPartType.Necklace, choiceData.choice_dependent_value);
            } else if(choiceData.choice_dependent_key == GameData.CHOOSE_CHAR_HEADDRESS_KEY) {
                charDress.LoadDress(CharacterDressUp.DressUpPartType.HeadDress, choiceData.choice_dependent_value);
            } else if(choiceData.choice_dependent_key == GameData.CHOOSE_CHAR_EVENT_OUTFIT_KEY) {
                charDress.LoadDress(CharacterDressUp.DressUpPartType.SelectedOutfit, choiceData.choice_dependent_value);
            }
        }

        // Gem-priced choices use background image 2 and emotion 1; free ones use 0 for both.
        if (choiceData.gem > 0) {
            charClone.ChangeBackGroundImage(2);
            charClone.ChangeEmotion(1);
        }
        else {
            charClone.ChangeBackGroundImage(0);
            charClone.ChangeEmotion(0);
        }

        // A new ImageChoiceButton is added to the clone on every call, without checking for an
        // existing one.
        return charClone.gameObject.AddComponent<ImageChoiceButton>();
    }
    
    /// <summary>
    /// Runs when a choice is tapped. It updates the highlight, the submit button and the gem panel,
    /// then records the tapped button as the pending pick.
    /// </summary>
    public void SelectButton(ImageChoiceButton choiceButton)
    {
        // The submit button appears on the first pick and only becomes clickable after its
        // scale-in ends. Later picks leave it as it is.
        if (this.submitButton.gameObject.activeSelf == false) {
            this.submitButton.gameObject.SetActive(true);
            this.submitButton.transform.localScale = Vector3.zero;
            this.submitButton.transform.DOScale(Vector3.one, animationDuration)
                .OnComplete(() => {
                    this.submitButton.interactable = true;
                });
        }

        // Tapping the already-selected choice changes nothing more.
        if (this.selectedButton == choiceButton) {
            return;
        }

        foreach (var button in this.onScreenChoiceButton) {
            if (button != choiceButton) {
                button.Dim();
            }
        }

        choiceButton.Highlight();

        // The label shows 0 for a choice already paid for, and its listed gem cost otherwise.
        if (choiceButton.RequiredGem > 0)
        {
            int requireGemAmount = choiceButton.PaidedChoice ? 0 : choiceButton.RequiredGem;
            this.gemLabel.text = requireGemAmount.ToString();

            // The panel fades in only when moving from a free pick to a gem pick. On a first pick,
            // or from one gem pick to another, it is set straight to full.
            if (this.selectedButton != null && this.selectedButton.RequiredGem <= 0)
            {
                this.gemChoiceSubmitCanvas.DOKill();
                this.gemChoiceSubmitCanvas.alpha = 0;
                this.gemChoiceSubmitCanvas.DOFade(1, 0.2f);
            }
            else
            {
                this.gemChoiceSubmitCanvas.alpha = 1;
            }
        }
        else
        {
            // Mirrors the case above: it fades out only when leaving a gem pick, and is otherwise
            // set straight to hidden.
            if (this.selectedButton != null && this.selectedButton.RequiredGem > 0)
            {
                this.gemChoiceSubmitCanvas.DOKill();
                this.gemChoiceSubmitCanvas.alpha = 1;
                this.gemChoiceSubmitCanvas.DOFade(0, 0.2f);
            }
            else
            {
                this.gemChoiceSubmitCanvas.alpha = 0;
            }
        }

        this.selectedButton = choiceButton;
    }

    /// <summary>
    /// Does nothing with no pending pick. Otherwise the button's OnClick carries out the choice.
    /// The submit button is made non-clickable before it shrinks, so it cannot fire twice.
    /// </summary>
    public void ConfirmChoice() {
        if (this.selectedButton == null) {
            return;
        }

        this.selectedButton.OnClick();
        this.selectedButton = null;
        this.submitButton.interactable = false;
        this.submitButton.transform.DOScale(Vector3.zero, animationDuration).SetEase(Ease.OutExpo)
            .OnComplete(() => {
                this.submitButton.gameObject.SetActive(false);
            });
    }

    /// <summary>
    /// Runs the same button and submit teardown as DoDialogAction, and also fades out the
    /// background and shrinks the text. The text is cleared only once its shrink ends.
    /// </summary>
    private void hideElement()
    {
        this.dialogBackground.DOFade(0, animationDuration).OnComplete(() => {
            this.dialogBackground.gameObject.SetActive(false);
        });
        
        this.contentText.transform.DOScale(Vector3.zero, animationDuration).SetEase(Ease.OutExpo)
            .OnComplete(() => {
                this.contentText.HideText();
            });
        
        if(onScreenChoiceButton.Count > 0) {
            ImageChoiceButton[] buttonArray = onScreenChoiceButton.ToArray();
            foreach (var choiceButton in buttonArray) {
                choiceButton.GetComponent<Button>().interactable = false;
                choiceButton.transform.DOKill();
                choiceButton.transform.DOScale(Vector3.zero, animationDuration).SetEase(Ease.OutExpo)
                    .OnComplete(() => {
                            Destroy(choiceButton.gameObject);
                    });
            }
            
            onScreenChoiceButton.Clear();
        }

        if(this.selectedButton != null) {
            this.selectedButton = null;

            this.submitButton.transform.DOScale(Vector3.zero, animationDuration).SetEase(Ease.OutExpo)
                .OnComplete(() => {
                    this.submitButton.gameObject.SetActive(false);
                });
        }
    }

    /// <summary>
    /// Lists the resources the loaders above will ask for. It uses only the first dialog entry of
    /// each action, and actions without choices add nothing, not even their background.
    /// </summary>
    public override List<ChapterResource> GetRequiredResource (List<ActionList> dialogs)
    {
        List<ChapterResource> requiredResourceList = new List<ChapterResource>();
        int bookID = DialogController.Instance.BookID;
        int chapterID = DialogController.Instance.ChapterID;

        List<string> playerCharNameList = new List<string>();
        List<string> bgImageList = new List<string>();
        List<string> myCharImageIDList = new List<string>();
        List<string> myCharClothIDList = new List<string>();

        bool hasPlayerCharChoice = false;
        for (int i = 0; i < dialogs.Count; i++)
        {
            List<ImageChoice> choiceList = dialogs[i].action.dialog[0].image_choice;
            
            if (choiceList.Count > 0)
            {
                foreach (var choice in choiceList)
                {
                    // Follows the same test as DoDialogAction. A player choice needs the character
                    // prefab, named once each, plus the part or dress its dependent key selects,
                    // including the "_back" hair piece. Any other choice needs its ButtonPrefab.
                    if(dialogs[i].action.dialog[0].is_my_char && choice.is_player) {
                        hasPlayerCharChoice = true;
                        string playerCharPrefix = ImageChoiceDialog.prefabPrefix_PlayerCharacter;
                        string playerCharName = playerCharPrefix + choice.choice_obj_id;
                        
                        if(playerCharNameList.Contains(playerCharName) == false) {
                            playerCharNameList.Add(playerCharName);
                        }
                        
                        if(choice.choice_dependent_key == GameData.CHOOSE_CHAR_FACE_KEY) { // face
                            requiredResourceList.Add(new ChapterResource(ChapterResourceType.CharacterPart, choice.choice_dependent_value));
                        } else if(choice.choice_dependent_key == GameData.CHOOSE_CHAR_HAIR_KEY) { // hair
                            requiredResourceList.Add(new ChapterResource(ChapterResourceType.Dress, choice.choice_dependent_value));
                            requiredResourceList.Add(new ChapterResource(ChapterResourceType.Dress, choice.choice_dependent_value + "_back"));
                        } else if(choice.choice_dependent_key == GameData.CHOOSE_CHAR_OUTFIT_KEY) { // out fit
                            requiredResourceList.Add(new ChapterResource(ChapterResourceType.Dress, choice.choice_dependent_value));
                        } else if(choice.choice_dependent_key == GameData.CHOOSE_CHAR_NECKLACE_KEY) { // necklace
                            requiredResourceList.Add(new ChapterResource(ChapterResourceType.Dress, choice.choice_dependent_value));
                        } else if(choice.choice_dependent_key == GameData.CHOOSE_CHAR_HEADDRESS_KEY) { // head dress
                            requiredResourceList.Add(new ChapterResource(ChapterResourceType.Dress, choice.choice_dependent_value));
                        } else if(choice.choice_dependent_key == GameData.CHOOSE_CHAR_EVENT_OUTFIT_KEY) { // event outfit
                            requiredResourceList.Add(new ChapterResource(ChapterResourceType.Dress, choice.choice_dependent_value));
                        }
                    } else {
                        requiredResourceList.Add(new ChapterResource(ChapterResourceType.ButtonPrefab, "image_choice_" + choice.choice_obj_id));
                    }
                }

                // The background of each action that has choices is added once, however many
                // actions share it.
                string bgImageName = dialogs[i].action.background.bg_image;
                if (bgImageList.Contains(bgImageName))
                {
                    continue;
                }
                bgImageList.Add(bgImageName);
            }
        }

        /*
         add my char UI resources
         */
        if(hasPlayerCharChoice) {
            // The player's saved parts are added once when any player choice exists, since every
            // player preview is dressed in them first.
            requiredResourceList.Add(new ChapterResource(ChapterResourceType.CharacterPart, CharacterDressUp.GetPlayerChosenID(CharacterDressUp.CustomCharacterPartType.emotion, bookID, chapterID)));
            requiredResourceList.Add(new ChapterResource(ChapterResourceType.Dress, CharacterDressUp.GetPlayerChosenID(CharacterDressUp.DressUpPartType.SelectedOutfit, bookID, chapterID)));
            requiredResourceList.Add(new ChapterResource(ChapterResourceType.Dress, CharacterDressUp.GetPlayerChosenID(CharacterDressUp.DressUpPartType.Hair, bookID, chapterID)));
            requiredResourceList.Add(new ChapterResource(ChapterResourceType.Dress, CharacterDressUp.GetPlayerChosenID(CharacterDressUp.DressUpPartType.HairBack, bookID, chapterID)));
            requiredResourceList.Add(new ChapterResource(ChapterResourceType.Dress, CharacterDressUp.GetPlayerChosenID(CharacterDressUp.DressUpPartType.HeadDress, bookID, chapterID)));
            requiredResourceList.Add(new ChapterResource(ChapterResourceType.Dress, CharacterDressUp.GetPlayerChosenID(CharacterDressUp.DressUpPartType.Necklace, bookID, chapterID)));
        }
        
        for (int i = 0; i < playerCharNameList.Count; i++)
        {
            requiredResourceList.Add(new ChapterResource(ChapterResourceType.Character, playerCharNameList[i]));
        }

        for (int i=0; i<bgImageList.Count;i++)
        {
            requiredResourceList.Add(new ChapterResource(ChapterResourceType.BackgroundImage, bgImageList[i]));
        }

        // Entries with a null or empty name are dropped, for example a choice with an empty
        // dependent value or an action with an empty bg_image.
        requiredResourceList.RemoveAll(delegate (ChapterResource x) {
            return string.IsNullOrEmpty(x.Name);
        });
        
        return requiredResourceList;
    }
}
