/*
 * Drives one dialog box through its show sequence: the box's role (left, right, aside,
 * relationship or complete) comes from its GameObject name, and the role selects which message-box
 * objects it finds by path. Update advances dialogAnimationStatus from 0 to 4: it waits for the
 * Animator clip to start and then finish, grows the background (aside only), then types out the
 * current dialog's content. initCommonDialog resets that sequence for each new line, and
 * startDialogAnimation restarts the clip. All text comes from dialog[0] of the action at
 * ScriptFileController's current index.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class CommonDialogHandler : MonoBehaviour
{
    private Animator dialogAnim;
    /// <summary>
    /// Step of the show sequence: -1 before Start, 0 waiting for the clip, 1 clip playing, 2 clip
    /// done, 3 ready to type, 4 typing started. Nothing here moves it past 4; initCommonDialog sets
    /// it back to 0.
    /// </summary>
    private int dialogAnimationStatus = -1;
    /// <summary>
    /// Stays empty when no role matches, and then initCommonDialog returns early.
    /// </summary>
    private string dialogObjName = string.Empty;

    [SerializeField]
    [ReadOnly]
    private TextHandler desMessage;
    [ReadOnly]
    [SerializeField]
    private RectTransform desBG;

    private float textSpeed = 60f;
    bool showDialogWithTouchEvent = false;
    /// <summary>
    /// Guards the step-2 branch so it runs once; step 3 needs it true before typing starts.
    /// </summary>
    bool isPlayingDialogAnimation = false;
    int desLineCount = 0;
    GamePlayController gameplayController;
    ScriptFileController scriptfileController;


    // Start is called before the first frame update
    void Start()
    {
        gameplayController = GamePlayController.getInstance();
        scriptfileController = ScriptFileController.getInstance();

        dialogAnim = GetComponent<Animator>();
        dialogAnimationStatus = 0;
        
        // The first match in this order wins, so a name such as "asideDialog" gives "aside" and
        // looks up "asideMessageBox/descriptionMessage".
        if (gameObject.name.Contains("left"))
        {
            dialogObjName = "left";
        }
        else if (gameObject.name.Contains("right"))
        {
            dialogObjName = "right";
        }
        else if (gameObject.name.Contains("aside"))
        {
            dialogObjName = "aside";
        }
        else if (gameObject.name.Contains("relationship"))
        {
            dialogObjName = "relationship";
        }
        else if (gameObject.name.Contains("complete"))
        {
            dialogObjName = "complete";
        }

        if (!string.IsNullOrEmpty(dialogObjName))
        {
            GameObject go = GameObject.Find(dialogObjName + "MessageBox/descriptionMessage");
            if (go != null)
            {
                desMessage = go.GetComponent<TextHandler>();
            }

            GameObject bg = GameObject.Find(dialogObjName + "MessageBox/descriptionBG");
            if (bg != null)
            {
                desBG = bg.GetComponent<RectTransform>();
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // While touch mode is set, the first two branches never fire, so the sequence does not
        // advance on its own.
        if (dialogAnim != null && AnimatorIsPlaying() && dialogAnimationStatus == 0 && showDialogWithTouchEvent == false)
        {
            dialogAnimationStatus = 1;

            gameplayController.isPlayingTextAnimation = true;

            if (desMessage != null && scriptfileController != null)
            {
                // Loads the full text but shows zero characters, so the box opens empty before
                // typing starts.
                desMessage.messageText.text = scriptfileController.masterData.actionList[scriptfileController.getActionListIndex()].action.dialog[0].content;
                desMessage.messageText.maxVisibleCharacters = 0;
            }
        }
        else if (dialogAnim != null && AnimatorIsFinished() && dialogAnimationStatus == 1 && showDialogWithTouchEvent == false)
        {
            dialogAnimationStatus = 2;
        }
        else if (dialogAnimationStatus == 2 && isPlayingDialogAnimation == false)
        {
            isPlayingDialogAnimation = true;

            //Distinguish aside from other conditions
            if (dialogObjName.Equals("aside"))
            {
                playDialogAnimation();
            }
            else
            {
                dialogAnimationStatus = 3;
            }
        }
        else if (dialogAnimationStatus == 3 && isPlayingDialogAnimation)
        {
            dialogAnimationStatus = 4;
            playTextAnimation();

        }
    }

    public void initCommonDialog()
    {
        if (dialogObjName.Equals(string.Empty))
        {
            return;
        }
        dialogAnimationStatus = 0;
        isPlayingDialogAnimation = false;

        if (desBG != null)
        {
            if (dialogObjName.Equals("aside"))
            {
                // Collapses the aside background to zero height so dialogBGAnimation can grow it
                // from nothing.
                desBG.sizeDelta = new Vector2(desBG.rect.width, 0);
            }
        }
        GameObject titleText = GameObject.Find(dialogObjName + "MessageBox/titleMessage");
        if (titleText != null && scriptfileController != null)
        {
            var actionInfo = scriptfileController.masterData.actionList[scriptfileController.getActionListIndex()];
            if (actionInfo.action.dialog[0].title != null)
            {
                titleText.GetComponent<TMPro.TMP_Text>().text = scriptfileController.masterData.actionList[scriptfileController.getActionListIndex()].action.dialog[0].title;
            }
        }
        // Runs after the title is set. It is not guarded by the null checks used above.
        desMessage.initTextData();
    }

    public void playDialogAnimation()
    {
        StartCoroutine(dialogBGAnimation((isDone) =>
        {
            if (isDone)
            {
                isPlayingDialogAnimation = true;
                dialogAnimationStatus = 3;
            }
            else
            {
                print("false");
            }
        }));
    }

    public void playTextAnimation()
    {
        if (desMessage == null)
        {
            return;
        }
        if (scriptfileController == null)
        {
            return;
        }

        StartCoroutine(desMessage.messageAnimationText(scriptfileController.masterData.actionList[scriptfileController.getActionListIndex()].action.dialog[0].content, textSpeed, (isDone) =>
        {
            if (isDone)
            {
                gameplayController.isPlayingTextAnimation = false;
                // A relationship box showing a NARRATION dialog loads the row named by next_des_id
                // after typing ends, so the script moves on without input.
                if (dialogObjName.Contains("relationship"))
                {
                    if (scriptfileController.masterData.actionList[scriptfileController.getActionListIndex()].action.dialog[0].type_id == (int)Dialog.typeID.NARRATION)
                    {
                        scriptfileController.loadRowByID(scriptfileController.masterData.actionList[scriptfileController.getActionListIndex()].next_des_id);
                    }
                }
            }
            else
            {
                print("false");
            }
        }));
    }

    public void allowTouch()
    {
        gameplayController.isPlayingTextAnimation = true;
        // Blocks Update's first two branches and keeps the gameplay flag set. The current dialog
        // type is stored as oldDialogType.
        showDialogWithTouchEvent = true;
        scriptfileController.oldDialogType = scriptfileController.masterData.actionList[scriptfileController.getActionListIndex()].action.dialog[0].type_id;
    }

    public void startDialogAnimation()
    {
        // Rebind returns the Animator to its default state, so the clip plays again and Update can
        // see it at step 0.
        gameObject.GetComponent<Animator>().Rebind();
    }

    public void closeAnimation()
    {
        if (dialogAnim == null)
        {
            return;
        }
        dialogAnim.Play("DismissDialog");
    }

    public bool AnimatorIsPlaying()
    {
        // normalizedTime on layer 0 is the played fraction of the current state, so this is true
        // until one full pass ends.
        return dialogAnim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1;
    }

    public bool AnimatorIsFinished()
    {
        // Between 0.99 and 1 both checks are true; Update's status values keep the branches apart.
        if (dialogAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.99f)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public IEnumerator dialogBGAnimation(Action<bool> isDone)
    {
        // Returns without calling isDone, so no step change follows.
        if (this.gameObject == null || desBG == null)
        {
            yield break;
        }
        desMessage.messageText.text = scriptfileController.masterData.actionList[scriptfileController.getActionListIndex()].action.dialog[0].content;
        desMessage.messageText.maxVisibleCharacters = 0;
        var meshInfo = desMessage.messageText.GetTextInfo(scriptfileController.masterData.actionList[scriptfileController.getActionListIndex()].action.dialog[0].content);

        int size = meshInfo.lineCount;
        // Height is at least three lines at 45 units each. For example, 5 lines give 225, tweened
        // to 326.25 over 0.3 s and then to 315 over 0.2 s. One or two lines give 135, which
        // becomes 195.75 and then 189.
        if (size <= 3)
        {
            size = 3;
        }
        size = size * 45;
        desBG.DOSizeDelta(new Vector2(desBG.rect.width, size * 1.45f), 0.3f).OnComplete(() =>
        {
            desBG.DOSizeDelta(new Vector2(desBG.rect.width, size * 1.4f), 0.2f).OnComplete(() =>
            {
                isDone(true);
            });
        });
        // The coroutine ends here while the tweens run on; isDone(true) comes from the second
        // tween's OnComplete.
        yield return new WaitForSeconds(0);
    }
}
