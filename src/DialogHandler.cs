/*
 * Drives one side of an on-screen dialog, left or right, chosen from the object's name. Each
 * frame, Update reads the first dialog entry of the current script action and moves it through
 * stages recorded in shared flags and two status integers. Once the Animator's ShowDialog state
 * ends, the speaker's emotion and any shake effect are applied and initMessageBoxData resets the
 * box. Later frames grow the description background with a tween, type the text through
 * TextHandler and, for entries with text choices, pop in choice buttons. allAnimationComplete
 * lowers GamePlayController's isPlayingTextAnimation only after the text and any choices both
 * report done. The close methods fade the box out and, on the right side, clear portraits when the
 * dismiss state ends, while playImageChoiceAnim and handleMyCharImageChoice build picture choices,
 * dressing the player's character from saved appearance keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// One component per dialog side; the side picked in Start prefixes every child path it looks up.
/// </summary>
public class DialogHandler : MonoBehaviour
    {
        /// <summary>
        /// Every handler assigns this in Start, so when several exist it refers to whichever ran
        /// Start last.
        /// </summary>
        public static DialogHandler instance = null;

        /// <summary>
        /// Animator on this object; the names of its layer-0 states (ShowDialog, DismissDialog,
        /// WaitASecondDismissDialog) decide which stage Update runs.
        /// </summary>
        Animator dialogAnim;

        /// <summary>
        /// Set true by initMessageBoxData; while true, Update skips the emotion and setup stage and
        /// runs the box and text stage instead.
        /// </summary>
        public bool isFinishEmotion = false;

        /// <summary>
        /// Raised by playDialogAnimation and lowered only by initMessageBoxData, so the grow tween
        /// starts at most once per entry.
        /// </summary>
        public bool isPlayingDialogBoxAnimation = false;

        /// <summary>
        /// Raised by the close methods and cleared by initMessageBoxData; while set, Update fades
        /// the box out and does not run the text stage.
        /// </summary>
        public bool isCloseDialog = false;

        /// <summary>
        /// Armed by initMessageBoxData and consumed the first time a dismiss state finishes on the
        /// right side, so portraits are destroyed once per entry.
        /// </summary>
        public bool isRemoveChar = false;

        /// <summary>
        /// The "&lt;side&gt;MessageBox" child found in Start; it stays null when that child is
        /// missing or the name contains neither side.
        /// </summary>
        GameObject messageBoxObj = null;
        
        /// <summary>
        /// "left" or "right" taken from the object's name; it stays empty when the name contains
        /// neither.
        /// </summary>
        string dialogObjName = string.Empty;

        /// <summary>
        /// Prefix of the speaker's object name inside the character group, joined with char_id; for
        /// example, the right side with char_id 7 looks for "rightCharacterGroup/char_7".
        /// </summary>
        string charName = string.Empty;

        /// <summary>
        /// allAnimationComplete also sets this to 99 once everything is finished; initDialogStatus
        /// and initMessageBoxData put it back to -1.
        /// </summary>
        public int messageBoxAnimStatus = -1;

        //-1=empty, 0=is playing, 1=animation completed

        int choiceDialogStatus = -1;
        //-1=empty, 0=has choice, 1=is playing, 2= animation completed

        float textSpeed = 60f;

        /// <summary>
        /// Evaluated on every access, so it always follows the action index ScriptFileController
        /// reports at that moment; only the first entry of that action's dialog list is used.
        /// </summary>
        DialogActionType currentDialog
        {
            get
            {
                return ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0];
            }
        }

        void Start()
        {
            instance = this;

            dialogAnim = gameObject.GetComponent<Animator>();

            // "left" is tested first, so a name containing both words is handled as the left side.
            if (gameObject.name.Contains("left"))
            {
                dialogObjName = "left";
                charName = "myChar_";
            }
            else if (gameObject.name.Contains("right"))
            {
                dialogObjName = "right";
                charName = "char_";
            }

            if (gameObject.transform.Find(dialogObjName + "MessageBox") != null)
            {
                messageBoxObj = gameObject.transform.Find(dialogObjName + "MessageBox").gameObject;
            }

            // Each GamePlayController.Click runs initDialogStatus, which clears the 99 completion
            // markers.
            GamePlayController.Click += initDialogStatus;
        }

        void Update()
        {
            // Nothing runs until script data with at least one action exists, because
            // currentDialog indexes straight into that list.
            if (ScriptFileController.getInstance().masterData == null || ScriptFileController.getInstance().masterData.actionList == null ||
                ScriptFileController.getInstance().masterData.actionList.Count <= 0)
                return;

            // The staged dialog only runs when this entry's speaker portrait exists under this
            // side's character group.
            if (gameObject.transform.Find(dialogObjName + "CharacterGroup/" + charName + currentDialog.char_id) != null)
            {
                // First stage: once ShowDialog has played to its end, apply the emotion, the
                // effect and the box reset; initMessageBoxData sets isFinishEmotion, so this runs
                // once per entry.
                if (dialogAnim.GetCurrentAnimatorStateInfo(0).IsName("ShowDialog") && AnimatorIsFinished() && isFinishEmotion == false)
                {
                    GameObject character = gameObject.transform.Find(dialogObjName + "CharacterGroup/" + charName + currentDialog.char_id).gameObject;

                    character.GetComponent<CharacterHandler>().changeEmotion(true);

                    GamePlayController.getInstance().isPlayingTextAnimation = true;

                    dialogEffect(); //对话特效

                    initMessageBoxData();
                }
                else if (isFinishEmotion == true && isCloseDialog == false && choiceDialogStatus != 99 && isPlayingDialogBoxAnimation == false)
                {
                    if (messageBoxObj.GetComponent<CanvasGroup>().alpha <= 0)
                    {
                        playDialogAnimation();
                    }
                    else
                    {
                        dialogDesTextAnimation();
                    }
                }
                else if (AnimatorIsFinished() == false)
                {
                    animationIsPlaying();
                }
            }
            else
            {
                // Without a portrait, only a SHOW_TITLE entry does anything: its content is
                // written to this object's titleMessage text, if that child exists.
                if (currentDialog.type_id == (int)eDialogType.SHOW_TITLE && gameObject.transform.Find("titleMessage")!=null)
                {
                    gameObject.transform.Find("titleMessage").GetComponent<TMP_Text>().text = "" + currentDialog.content;
                }
                
            }

            // Starting from full alpha, the box reaches 0 after five frames of this fade.
            if (isCloseDialog == true && messageBoxObj!=null)
            {
                messageBoxObj.GetComponent<CanvasGroup>().alpha -= 0.2f;
            }

            // Right side only: once a dismiss state has played out, every child of
            // rightCharacterGroup is destroyed, and isRemoveChar is cleared first so this happens
            // once.
            if (dialogAnim.GetCurrentAnimatorStateInfo(0).IsName("DismissDialog") || dialogAnim.GetCurrentAnimatorStateInfo(0).IsName("WaitASecondDismissDialog"))
            {
                if (AnimatorIsFinished() && isRemoveChar == true && dialogObjName.Equals("right"))
                {
                    isRemoveChar = false;
                    //清除對話時的人物圖片
                    GameObject charGroup = gameObject.transform.Find("rightCharacterGroup").gameObject;

                    if (charGroup != null)
                    {
                        foreach (Transform child in charGroup.transform)
                        {
                            Destroy(child.gameObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Putting both trackers back to -1 lifts the 99 marker that blocks Update's second stage.
        /// </summary>
        public void initDialogStatus()
        {
            choiceDialogStatus = -1;
            messageBoxAnimStatus = -1;
        }

        /// <summary>
        /// 对话特效
        /// </summary>
        public void dialogEffect()
        {
            // Only SHAKE has an effect: DOTween shakes the character group's position for 0.5 s
            // with strength 10, vibrato 20 and randomness 90, without snapping or fade-out. Any
            // other id leaves the group still.
            switch (currentDialog.dialog_effect_id)
            {
                case (int)eDialogEffectType.SHAKE:
                   gameObject.transform.Find(dialogObjName + "CharacterGroup/").DOShakePosition(0.5f, 10, 20, 90, false, false); ;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// init message box data
        /// </summary>
        public void initMessageBoxData()
        {
            // The box is hidden here so that Update's second stage sees alpha 0 and starts the
            // grow tween rather than the fade-in.
            messageBoxObj.GetComponent<CanvasGroup>().alpha = 0;

            // A character dialog shows a non-empty title as is and replaces an empty one with the
            // saved player name; every other type shows the title unchanged, even when it is
            // empty.
            if (currentDialog.type_id == (int)eDialogType.CHARACTER_DIALOG)
            {
                //如果是左方對話+沒標題，秀我的名稱
                if (currentDialog.title.Length > 0)
                {
                    gameObject.transform.Find(dialogObjName + "MessageBox/titleMessage").GetComponent<TMP_Text>().text = currentDialog.title;
                }
                else
                {
                    gameObject.transform.Find(dialogObjName + "MessageBox/titleMessage").GetComponent<TMP_Text>().text = "" + GamePlayerPrefs.loadPlayerData(GameData.GET_PLAYER_NAME_KEY);
                }
            }
            else
            {
                gameObject.transform.Find(dialogObjName + "MessageBox/titleMessage").GetComponent<TMP_Text>().text = currentDialog.title;
            }

            var descriptionMessage = gameObject.transform.Find(dialogObjName + "MessageBox/descriptionMessage").gameObject;

            // TextHandler is reset before the full content goes into the text component;
            // dialogBoxAnimation later sizes the background from this text's line count.
            gameObject.transform.Find(dialogObjName + "MessageBox/descriptionMessage").GetComponent<TextHandler>().initTextData();
            descriptionMessage.GetComponent<TMP_Text>().text = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].content;

            // These resets arm the next stages: Update moves to the box stage, the tween may start
            // again, any fade-out stops and the right-side portrait clear is armed for the next
            // dismiss.
            isFinishEmotion = true;
            isPlayingDialogBoxAnimation = false;

            isCloseDialog = false;
            isRemoveChar = true;

            messageBoxAnimStatus = -1;

            // The background height collapses to 0 while its width is kept, so the grow tween
            // starts from nothing.
            gameObject.transform.Find(dialogObjName + "MessageBox/descriptionBG").GetComponent<RectTransform>().sizeDelta = new Vector2(gameObject.transform.Find(dialogObjName + "MessageBox/descriptionBG").GetComponent<RectTransform>().rect.width, 0);

            // Any choiceType other than -1 marks the entry as having choices (0), so when typing
            // ends control passes to choiceTypeAnimationHandler instead of finishing.
            if (currentDialog.choiceType != -1)
            {
                choiceDialogStatus = 0;
            }
            else
            {
                choiceDialogStatus = -1;
            }
        }

        public void playDialogAnimation()
        {
            // The flag is raised before the coroutine starts so that Update does not start a
            // second one on the next frame.
            isPlayingDialogBoxAnimation = true;
            StartCoroutine(dialogBoxAnimation((isDone) =>
            {
                // dialogBoxAnimation only ever reports true; the false branch only prints.
                if (isDone)
                {
                    dialogDesTextAnimation();
                }
                else
                {
                    print("false");
                }
            }));
        }

        /// <summary>
        /// Grows the background to fit the text. The target is lineCount × 45 with a minimum of
        /// three lines, tweened to 145% over 0.3 s, then settled at 140% over 0.2 s. For example,
        /// five lines give 225, which overshoots to 326.25 and ends at 315; one or two lines count
        /// as three, giving 195.75 and then 189.
        /// </summary>
        public IEnumerator dialogBoxAnimation(Action<bool> isDone)
        {
            if (gameObject == null || gameObject.transform.Find(dialogObjName + "MessageBox/descriptionBG") == null || gameObject.transform.Find(dialogObjName + "MessageBox/descriptionBG").GetComponent<RectTransform>()==null)
            {
                yield return null;
            }
            
            GameObject desMessageObj = gameObject.transform.Find(dialogObjName + "MessageBox/descriptionMessage").gameObject;
            
            RectTransform desBG = gameObject.transform.Find(dialogObjName + "MessageBox/descriptionBG").GetComponent<RectTransform>();
            
            int lineCount = desMessageObj.GetComponent<TMP_Text>().textInfo.lineCount;
            
            yield return new WaitForSeconds(0.1f);
            
            if (lineCount <= 3)
            {
                lineCount = 3;
            }

            int size = lineCount * 45;
            // The box is shown at full alpha as the tween starts, so dialogDesTextAnimation skips
            // its fade-in when the callback calls it.
            messageBoxObj.GetComponent<CanvasGroup>().alpha = messageBoxObj.GetComponent<CanvasGroup>().alpha = 1;
            desBG.DOSizeDelta(new Vector2(desBG.rect.width, size * 1.45f), 0.3f).OnComplete(() =>
            {
                desBG.DOSizeDelta(new Vector2(desBG.rect.width, size * 1.4f), 0.2f).OnComplete(() =>
                {
                    // The callback fires only when the settle tween ends, so typing starts after
                    // the background reaches its final size.
                    isDone(true);
                });
            });

            yield return new WaitForSeconds(0.0f);
        }

        /// <summary>
        /// Update calls this every frame, and playDialogAnimation's callback calls it once. Below
        /// full alpha, each call adds 0.1, which takes about ten frames from 0. Once the box is
        /// visible and the status is -1, animationIsPlaying sets the status to 0, which blocks a
        /// second start, and TextHandler types the content at textSpeed.
        /// </summary>
        public void dialogDesTextAnimation()
        {
            if (isFinishEmotion == true && messageBoxObj.GetComponent<CanvasGroup>().alpha < 1)
            {
                messageBoxObj.GetComponent<CanvasGroup>().alpha += 0.1f;
            }
            else if (messageBoxAnimStatus == -1)
            {
                animationIsPlaying();

                StartCoroutine(gameObject.transform.Find(dialogObjName + "MessageBox/descriptionMessage").GetComponent<TextHandler>().messageAnimationText(ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].content, textSpeed, (isDone) =>
                 {
                     if (isDone)
                     {
                         // When typing ends, an entry with pending choices (0) moves on to the
                         // buttons; with no choices (-1) or choices already done (2) it completes;
                         // while choices are still popping in (1), nothing happens.
                         if (choiceDialogStatus == 0)
                         {
                             choiceTypeAnimationHandler();
                         }
                         else if (choiceDialogStatus == -1 || choiceDialogStatus == 2)
                         {
                             textAnimationComplete();
                         }
                     }
                     else
                     {
                         print("false");
                     }
                 }));

            }
        }

        /// <summary>
        /// Only a CHARACTER_DIALOG entry with TEXT_TYPE choices gets buttons; for other entries
        /// choiceDialogStatus stays 0. The count is capped at GameData.maxChoiceCount: with six
        /// choices and a cap of four, only four buttons are made.
        /// </summary>
        void choiceTypeAnimationHandler()
        {
            GamePlayController.getInstance().isPlayingTextAnimation = true;

            if (ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].type_id == (int)eDialogType.CHARACTER_DIALOG &&
                ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].choiceType == (int)eChoiceType.TEXT_TYPE)
            {
                int choiceCount = currentDialog.text_choice.Count;

                choiceCount = choiceCount >= GameData.maxChoiceCount ? GameData.maxChoiceCount : choiceCount;

                // Status 1 marks choices as playing, so the typing callback no longer completes
                // the dialog on its own.
                choiceDialogStatus = 1;
                StartCoroutine(textChoiceAnimation(choiceCount));
            }
        }

        public void animationIsPlaying()
        {
            // Status 0 means typing has started, which stops dialogDesTextAnimation from starting
            // it again.
            messageBoxAnimStatus = 0;
            GamePlayController.getInstance().isPlayingTextAnimation = true;
        }

        public void textAnimationComplete()
        {
            // Typing is done; the dialog finishes only if choices are absent or already done.
            messageBoxAnimStatus = 1;
            allAnimationComplete();
        }

        /// <summary>
        /// The dialog is declared finished only here, and only when typing is done (1) and choices
        /// are absent (-1) or done (2). Whichever of textAnimationComplete or
        /// completeChoiceAnimation reports last closes it. For example, if typing ends while
        /// choices are at 1, nothing happens; later the last button sets 2 and the dialog finishes.
        /// Setting both to 99 stops Update's second stage.
        /// </summary>
        void allAnimationComplete()
        {
            if (messageBoxAnimStatus == 1)
            {
                if ((choiceDialogStatus == -1) || (choiceDialogStatus == 2))
                {
                    GamePlayController.getInstance().isPlayingTextAnimation = false;

                    messageBoxAnimStatus = 99;
                    choiceDialogStatus = 99;
                }
            }
        }

        public void startDialogAnimation()
        {
            if (gameObject.transform.Find(dialogObjName + "MessageBox/descriptionBG") != null)
            {
                gameObject.transform.Find(dialogObjName + "MessageBox/descriptionBG").GetComponent<RectTransform>().sizeDelta = new Vector2(gameObject.transform.Find(dialogObjName + "MessageBox/descriptionBG").GetComponent<RectTransform>().rect.width, 0);
            }

            // Rebind returns the Animator to its default state, so the show sequence can play
            // again from the start with a collapsed background.
            gameObject.GetComponent<Animator>().Rebind();
        }

        public void closeAnimation()
        {
            // The flag is raised before the null check, so Update's fade-out starts even if Start
            // has not fetched the Animator yet.
            isCloseDialog = true;

            if (dialogAnim == null) { return; }

            dialogAnim.Play("DismissDialog");
        }

        public void waitASecondCloseAnimation()
        {
            // Same as closeAnimation with a different dismiss state, but with no Animator null
            // check, so it needs Start to have run.
            isCloseDialog = true;
            dialogAnim.Play("WaitASecondDismissDialog");
        }

        public bool AnimatorIsPlaying()
        {
            // normalizedTime counts completed passes through layer 0's current state, so a value
            // below 1 means the first pass is still running.
            return dialogAnim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1;
        }

        public bool AnimatorIsFinished()
        {
            // A state counts as finished at 99% of its length, so the test does not depend on a
            // frame landing exactly at the end.
            return dialogAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.99f ? true : false;
        }

        public void initChoiceAnimation(int index)
        {

        }

        public void completeChoiceAnimation()
        {
            // Called when the last text-choice button has settled; it marks choices done and
            // checks for completion.
            choiceDialogStatus = 2;
            allAnimationComplete();
        }

        /// <summary>
        /// Builds the text-choice buttons one at a time, 0.3 s apart, from the choiceBox prefab in
        /// Resources. Each button sits 100 units lower per index (i = 2 is 200 below the prefab's
        /// y) and is parented with worldPositionStays false, so these coordinates become local to
        /// the object tagged leftMessageBox. An index whose choice_box_&lt;i&gt; already exists is
        /// skipped without waiting. After the loop, typing is reported complete as well.
        /// </summary>
        public IEnumerator textChoiceAnimation(int choiceCount)
        {
            for (int i = 0; i < choiceCount; i++)
            {
                if (GameObject.Find("choice_box_" + i) == null)
                {
                    GameObject choiceBoxPrefab = (GameObject)Resources.Load("Prefabs/Dialog/choiceBox");

                    GameObject choiceObj = Instantiate(choiceBoxPrefab, new Vector2(choiceBoxPrefab.transform.position.x, choiceBoxPrefab.transform.position.y + (i * -100)), Quaternion.identity);
                    // The click handler passes this name to clickChoiceButton, so it must stay
                    // "choice_box_<i>".
                    choiceObj.name = "choice_box_" + i;
                    choiceObj.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        GameObject.Find("Canvas").GetComponent<GamePlayController>().clickChoiceButton(choiceObj.name);
                    });

                    choiceObj.transform.SetParent(GameObject.FindGameObjectWithTag("leftMessageBox").transform, false);

                    TextMeshProUGUI choiceText = choiceObj.transform.Find("content").GetComponent<TextMeshProUGUI>();

                    choiceText.UpdateFontAsset();
                    choiceText.text = currentDialog.text_choice[i].choice_content;

                    // A priced choice shows its gem cost, or 0 when GameData has recorded it as
                    // paid under "row_<description id>_choice_<i>"; a free choice hides the gem
                    // layout and widens the text with a right offset of 18.
                    if (currentDialog.text_choice[i].gem > 0)
                    {
                        if (GameData.getInstance().getPaidActionByKey("text_choice", "row_" + ScriptFileController.getInstance().getCurrentDesID() + "_choice_" + i) == true)
                        {
                            choiceObj.transform.Find("gemLayout/gem").GetComponent<Text>().text = "" + "0";
                        }
                        else
                        {
                            choiceObj.transform.Find("gemLayout/gem").GetComponent<Text>().text = "" + currentDialog.text_choice[i].gem;
                        }
                    }
                    else
                    {
                        choiceObj.transform.Find("content").GetComponent<RectTransform>().offsetMax = new Vector2(18, 0);

                        choiceObj.transform.Find("gemLayout").GetComponent<CanvasGroup>().alpha = 0;
                    }

                    // Each button starts at zero scale, grows to 110% over 0.3 s and settles at
                    // 100% over 0.2 s.
                    choiceObj.transform.localScale = new Vector2(0, 0);

                    // Only the last button's settle tween calls completeChoiceAnimation, so
                    // choices count as done when the final button is in place.
                    if (i == choiceCount - 1)
                    {
                        
                        choiceObj.transform.DOScale(new Vector2(1.1f, 1.1f), 0.3f).OnComplete(() =>
                        {
                            choiceObj.transform.DOScale(new Vector2(1f, 1f), 0.2f).OnComplete(() =>
                            {
                                completeChoiceAnimation();
                            });
                        });
                    }
                    else
                    {
                        
                        choiceObj.transform.DOScale(new Vector2(1.1f, 1.1f), 0.3f).OnComplete(() =>
                        {
                            choiceObj.transform.DOScale(new Vector2(1f, 1f), 0.2f);
                        });
                    }
                    yield return new WaitForSeconds(0.3f);
                }

            }

            textAnimationComplete();
        }

        /// <summary>
        /// Lays out and fills the picture choices inside imageDialog. choiceCount selects a fixed
        /// arrangement of the prepared image_choice_box_ objects for one to five choices, and three
        /// choices also shrink the pictures to 70%; any other count leaves positions as they are.
        /// The loop and the Animator state both follow the entry's image_choice list, not
        /// choiceCount.
        /// </summary>
        public void playImageChoiceAnim(int choiceCount)
        {
            float imageChoiceBoxSize = 1f;

            if (choiceCount == 1)
            {
                GameObject.Find("image_choice_box_0").transform.localPosition = new Vector2(-20, -100);
            }
            else if (choiceCount == 2)
            {
                GameObject.Find("image_choice_box_0").transform.localPosition = new Vector2(150, 0);
                GameObject.Find("image_choice_box_1").transform.localPosition = new Vector2(-230, -150);
            }
            else if (choiceCount == 3)
            {
                GameObject.Find("image_choice_box_0").transform.localPosition = new Vector2(181, 100);
                GameObject.Find("image_choice_box_1").transform.localPosition = new Vector2(-160, -80);
                GameObject.Find("image_choice_box_2").transform.localPosition = new Vector2(184, -294);

                imageChoiceBoxSize = 0.7f;
            }
            else if (choiceCount == 4)
            {
                GameObject.Find("image_choice_box_0").transform.localPosition = new Vector2(53, 100);
                GameObject.Find("image_choice_box_1").transform.localPosition = new Vector2(-259, 29);
                GameObject.Find("image_choice_box_2").transform.localPosition = new Vector2(-120, -309);
                GameObject.Find("image_choice_box_3").transform.localPosition = new Vector2(184, -184);
            }
            else if (choiceCount == 5)
            {
                GameObject.Find("image_choice_box_0").transform.localPosition = new Vector2(30, 250);
                GameObject.Find("image_choice_box_1").transform.localPosition = new Vector2(-230, 0);
                GameObject.Find("image_choice_box_2").transform.localPosition = new Vector2(170, 0);
                GameObject.Find("image_choice_box_3").transform.localPosition = new Vector2(-190, -300);
                GameObject.Find("image_choice_box_4").transform.localPosition = new Vector2(110, -300);
            }

            GameObject imageDialogObj = GameObject.Find("imageDialog");

            imageDialogObj.transform.localScale = new Vector2(1, 1);

            // The confirm button's price display starts hidden and empty until a priced picture is
            // clicked.
            imageDialogObj.transform.Find("imageChoiceConfirmButton/priceBG").gameObject.SetActive(false); //default priceBG = false
            imageDialogObj.transform.Find("imageChoiceConfirmButton/priceText").gameObject.GetComponent<TMP_Text>().text = "";

            // The loop stops at maxImageChoiceCount, the number of prepared "image_choice_box_"
            // objects; choices beyond it have no box to parent into.
            for (int i = 0; i < ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].image_choice.Count; i++)
            {
                // An index whose picture already exists is skipped.
                if (GameObject.Find("image_choice_char_" + i) == null)
                {
                    int choiceMaxCount = currentDialog.image_choice.Count;

                    choiceMaxCount = choiceMaxCount >= GameData.maxImageChoiceCount ? GameData.maxImageChoiceCount : choiceMaxCount;
                    if (i >= choiceMaxCount)
                    {
                        break;
                    }

                    int charID = currentDialog.image_choice[i].choice_obj_id;

                    GameObject charObjPrefab;
                    // The player's character uses the prefab "myChar_<id>" and other characters
                    // use "image_choice_<id>", both from the book's loaded bundle.
                    if (currentDialog.is_my_char)
                    {
                        charObjPrefab = (GameObject)AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset("myChar_" + charID, typeof(GameObject));
                    }
                    else
                    {
                        charObjPrefab = (GameObject)AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset("image_choice_" + charID);
                    }
                    
                    GameObject charObj = Instantiate(charObjPrefab, charObjPrefab.transform.localPosition, Quaternion.identity);
                    GameObject.Find("image_choice_box_" + i).transform.localScale = new Vector2(1, 1);
                    
                    charObj.transform.localScale = new Vector2(imageChoiceBoxSize, imageChoiceBoxSize);

                    // worldPositionStays false keeps the prefab's layout relative to the box.
                    charObj.transform.SetParent(GameObject.Find("image_choice_box_" + i).transform, false);
                    // The name must be set before handleMyCharImageChoice runs, because that
                    // method finds the object by this name; the click handler also parses it.
                    charObj.name = "image_choice_char_" + i;

                    charObj.AddComponent<Button>().onClick.AddListener(() =>
                    {
                        GameObject.Find("Canvas").GetComponent<GamePlayController>().clickImageChoiceButton(charObj.name);

                        // The index is read from the object's name, not from i, because every
                        // closure in this for loop shares i and would see its final value;
                        // "image_choice_char_3" yields 3.
                        string[] tempStringArray = charObj.name.Split(char.Parse("_"));

                        int choiceArrIndex = int.Parse(tempStringArray[tempStringArray.Length - 1]);

                        int choiceGem = currentDialog.image_choice[choiceArrIndex].gem;

                        // confirm button
                        if (choiceGem > 0)
                        {
                            // A priced choice gets text offset 115 to leave room for the price,
                            // which shows 0 if already paid; a free choice gets 200 and a hidden,
                            // empty price.
                            GameObject.Find("imageChoiceConfirmButton").transform.Find("Text").GetComponent<RectTransform>().offsetMax = new Vector2(115, -4);
                            
                            GameObject.Find("imageDialog").transform.Find("imageChoiceConfirmButton/priceBG").gameObject.SetActive(true);
                            if (GameData.getInstance().getPaidActionByKey("image_choice", "row_" + ScriptFileController.getInstance().getCurrentDesID() + "_choice_" + choiceArrIndex) == true)
                            {
                                GameObject.Find("imageDialog").transform.Find("imageChoiceConfirmButton/priceText").gameObject.GetComponent<TMP_Text>().text = "" + "0";
                            }
                            else
                            {
                                GameObject.Find("imageDialog").transform.Find("imageChoiceConfirmButton/priceText").gameObject.GetComponent<TMP_Text>().text = "" + choiceGem;
                            }
                        }
                        else
                        {
                            GameObject.Find("imageChoiceConfirmButton").transform.Find("Text").GetComponent<RectTransform>().offsetMax = new Vector2(200, -4);
                            GameObject.Find("imageDialog").transform.Find("imageChoiceConfirmButton/priceBG").gameObject.SetActive(false);
                            GameObject.Find("imageDialog").transform.Find("imageChoiceConfirmButton/priceText").gameObject.GetComponent<TMP_Text>().text = "";
                        }
                    });

                    if (currentDialog.is_my_char)
                    {
                        // Player-character pictures are dressed after naming and before the gem
                        // background is set.
                        handleMyCharImageChoice(charObj, i);
                    }

                    int gemCount = currentDialog.image_choice[i].gem;

                    // A priced choice shows char_bg_2 for the player's character; other characters
                    // swap char_bg for gem_bg when char_bg exists.
                    if (gemCount > 0)
                    {
                        if (currentDialog.is_my_char)
                        {
                            charObj.transform.Find("characterGroup/char_background/char_bg_2").gameObject.SetActive(true); //設定鑽石底圖
                        }
                        else if (charObj.transform.Find("char_bg")!=null)
                        {
                            charObj.transform.Find("char_bg").gameObject.SetActive(false);
                            charObj.transform.Find("gem_bg").gameObject.SetActive(true);
                        }
                    }
                }
            }

            Animator imageChoiceAnim = GameObject.Find("imageDialog").GetComponent<Animator>();
            // The state name uses the full image_choice count, for example "ImageChoice_3".
            imageChoiceAnim.Play("ImageChoice_" + ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].image_choice.Count);

            // A single choice is selected at once through the controller, without running the
            // button's price update.
            if (choiceCount == 1)
            {
                GamePlayController.getInstance().clickImageChoiceButton("image_choice_char_0");
            }
        }

        /// <summary>
        /// 處理我的圖片選項
        /// </summary>
        public GameObject handleMyCharImageChoice(GameObject myChoiceObj, int index)
        {
            if (myChoiceObj == null) { return null; }

            string faceBundleName = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_FACE_KEY);
            if (faceBundleName.Equals(string.Empty) || faceBundleName.Equals("0"))
            {
                faceBundleName = "charFace_1"; 
            }

            string insideHairBundleName = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_HAIR_KEY);
            if (insideHairBundleName.Equals(string.Empty) || insideHairBundleName.Equals("0"))
            {
                insideHairBundleName = "my_hair_1"; 
            }

            // The event outfit is preferred, then the regular outfit, then a fixed default.
            string outfitBundleName = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_EVENT_OUTFIT_KEY);
            if (outfitBundleName.Equals(string.Empty) || outfitBundleName.Equals("0"))
            {
                outfitBundleName = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_OUTFIT_KEY);
                if (outfitBundleName.Equals(string.Empty) || outfitBundleName.Equals("0"))
                {
                    outfitBundleName = "my_outfit_0101";
                }
            }

            // Necklace and headdress have no default; when nothing loads, that part's Image is
            // disabled.
            string necklaceBundleName = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_NECKLACE_KEY);
            string headDressBundleName = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_HEADDRESS_KEY);

            GameObject faceObj = null, faceObjPrefab = null;

            GameObject outsideHairObj = myChoiceObj.transform.Find("characterGroup/hairFrontLayout/hair").gameObject;
            GameObject insideHairObj = myChoiceObj.transform.Find("characterGroup/hairBackLayer/hair").gameObject;
            GameObject headDressObj = myChoiceObj.transform.Find("characterGroup/headdress/headdressObj").gameObject;
            GameObject necklaceObj = myChoiceObj.transform.Find("characterGroup/necklace/necklaceObj").gameObject;
            GameObject bodyObj = myChoiceObj.transform.Find("characterGroup/bodyMask/body").gameObject;
            GameObject outfitObj = myChoiceObj.transform.Find("characterGroup/outfitMask/body").gameObject;
            GameObject oldFaceObj = myChoiceObj.transform.Find("characterGroup/emotion").gameObject;

            // Destroy takes effect at the end of the frame; renaming first stops the old face from
            // sharing the name "emotion" with the new face added below.
            oldFaceObj.name = "oldFace";
            Destroy(oldFaceObj);
            // The body sprite index is the last '_' segment of the face name, so "charFace_1"
            // gives "my_body_1"; a face set by the choice takes the index from its value instead.
            var tempStringArray = faceBundleName.Split(char.Parse("_"));
            int bodyIndex = int.Parse(tempStringArray[tempStringArray.Length-1]);

            if (currentDialog.image_choice[index].choice_dependent_key.Equals(GameData.CHOOSE_CHAR_FACE_KEY))
            {
                faceObjPrefab = (GameObject)AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(currentDialog.image_choice[index].choice_dependent_value, typeof(GameObject));

                var tempStringArray2 = currentDialog.image_choice[index].choice_dependent_value.Split(char.Parse("_"));

                bodyIndex = int.Parse(tempStringArray2[tempStringArray2.Length - 1]);
            }
            else
            {
                    faceObjPrefab = (GameObject)AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(faceBundleName, typeof(GameObject));
            }
            bodyObj.GetComponent<Image>().sprite = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset("my_body_"+ bodyIndex, typeof(Sprite)) as Sprite;

            faceObj = Instantiate(faceObjPrefab, faceObjPrefab.transform.position, Quaternion.identity);
            // The object is looked up as image_choice_char_<index>, which works because the caller
            // names it first; worldPositionStays false keeps the face's local layout.
            faceObj.transform.SetParent(GameObject.Find("image_choice_char_" + index).transform.Find("characterGroup").transform,false);
            faceObj.name = "emotion";

            // The front hair uses the name as given and the back hair uses name + "_back"; a
            // missing back sprite disables the back image. When hair is not the choice's part,
            // insideHairBundleName supplies both.
            if (currentDialog.image_choice[index].choice_dependent_key.Equals(GameData.CHOOSE_CHAR_HAIR_KEY))
            {
                outsideHairObj.GetComponent<Image>().sprite = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(currentDialog.image_choice[index].choice_dependent_value, typeof(Sprite)) as Sprite;

                Sprite insideHairImage = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(currentDialog.image_choice[index].choice_dependent_value + "_back", typeof(Sprite)) as Sprite;
                if (insideHairImage != null)
                {
                    insideHairObj.GetComponent<Image>().sprite = insideHairImage;
                }
                else
                {
                    insideHairObj.GetComponent<Image>().enabled = false;
                }
            }
            else
            {
                outsideHairObj.GetComponent<Image>().sprite = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(insideHairBundleName, typeof(Sprite)) as Sprite;

                Sprite insideHairImage = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(insideHairBundleName + "_back", typeof(Sprite)) as Sprite;
                if (insideHairImage != null)
                {
                    insideHairObj.GetComponent<Image>().sprite = insideHairImage;
                }
                else
                {
                    insideHairObj.GetComponent<Image>().enabled = false;
                }
            }

            // The face was added as the last child, and moving the front-hair layout after it
            // draws the hair over the face, because later UI siblings render on top.
            outsideHairObj.transform.parent.gameObject.transform.SetAsLastSibling();

            // An outfit or event-outfit choice uses its own value; otherwise the saved outfit is
            // used.
            if (currentDialog.image_choice[index].choice_dependent_key.Equals(GameData.CHOOSE_CHAR_OUTFIT_KEY) ||
                currentDialog.image_choice[index].choice_dependent_key.Equals(GameData.CHOOSE_CHAR_EVENT_OUTFIT_KEY))
            {
                outfitObj.GetComponent<Image>().sprite = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(currentDialog.image_choice[index].choice_dependent_value, typeof(Sprite)) as Sprite;
            }
            else
            {
                Sprite outfitImage = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(outfitBundleName, typeof(Sprite)) as Sprite;
                if (outfitImage != null)
                {
                    outfitObj.GetComponent<Image>().sprite = outfitImage;
                }
                else
                {
                    // When the saved outfit sprite does not load, this fixed path is tried
                    // instead.
                    outfitObj.GetComponent<Image>().sprite = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset("Images/MyChar/Outfits/my_outfit_0101", typeof(Sprite)) as Sprite;
                }
            }
            
            Sprite imgObj = null;
            // The necklace comes from the choice if the choice names it, otherwise from the saved
            // value if one exists; with no sprite, the Image is disabled.
            if (currentDialog.image_choice[index].choice_dependent_key.Equals(GameData.CHOOSE_CHAR_NECKLACE_KEY))
            {
                imgObj = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(currentDialog.image_choice[index].choice_dependent_value, typeof(Sprite)) as Sprite;
            }
            else if (!string.IsNullOrEmpty(necklaceBundleName))
            {
                imgObj = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(necklaceBundleName, typeof(Sprite)) as Sprite;
            }

            if (imgObj != null)
            {
                necklaceObj.GetComponent<Image>().sprite = imgObj;
            }
            else
            {
                necklaceObj.GetComponent<Image>().enabled = false;
            }

            Sprite headDressObjTemp = null;
            // The headdress follows the same rule as the necklace.
            if (currentDialog.image_choice[index].choice_dependent_key.Equals(GameData.CHOOSE_CHAR_HEADDRESS_KEY))
            {
                headDressObjTemp = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(currentDialog.image_choice[index].choice_dependent_value, typeof(Sprite)) as Sprite;
            }
            else if (!string.IsNullOrEmpty(headDressBundleName))
            {
                headDressObjTemp = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(headDressBundleName, typeof(Sprite)) as Sprite;
            }

            if (headDressObjTemp != null)
            {
                headDressObj.GetComponent<Image>().sprite = headDressObjTemp;
            }
            else
            {
                headDressObj.GetComponent<Image>().enabled = false;
            }

            return myChoiceObj;
        }
    }
