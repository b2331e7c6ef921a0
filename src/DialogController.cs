/*
 * Drives a chapter's scripted story one action row at a time. Rows come from the ChapterScript by
 * index or by des_id, and DoAction applies a row's key data, audio, music, camera move, scene
 * effect, background and dialog in that order. Key data can store values in player prefs or
 * redirect to another row, in which case the rest of the current row is skipped. The fade and wait
 * scene effects hide the active dialog and call NextAction when they finish, so such rows advance
 * on their own. The first instance to wake is kept as the static Instance, and dialogs are found
 * by their responding type in a dictionary built in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;
using UnityEngine.SceneManagement;

public class DialogController : MonoBehaviour
{
    private static DialogController instance;
    public ChapterScript chapterScript;
    public List<Dialog> AvailableDialogs;
    /// <summary>
    /// Filled in Awake from AvailableDialogs, so callDialog relies on Awake having run first.
    /// </summary>
    private Dictionary<Utils.DIALOG_TYPE, Dialog> dialogDictionary;

    public SpriteRenderer BackgroundImage;

    [SerializeField] private int currentActionIndex;

    public Dialog ActiveDialog = null;
    public Dialog PreviousDialog = null;

    public Camera GamePlayCamera;

    public CameraEffect Effect;

    public static DialogController Instance { get { return instance; } }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // Destroy removes only this component, and not until the end of the frame, so the rest
            // of Awake still runs for the duplicate.
            Destroy(this);
        }

        dialogDictionary = new Dictionary<Utils.DIALOG_TYPE, Dialog>();
        foreach (Dialog dialog in AvailableDialogs)
        {
            // Each dialog in AvailableDialogs needs a distinct RespondingDialogType, or Add throws
            // and Awake stops partway through the list.
            dialogDictionary.Add(dialog.RespondingDialogType, dialog);
        }
    }

    /// <summary>
    /// Returns 0 when no script is loaded, and is used to scope CHOOSE_ saves to a book.
    /// </summary>
    public int BookID
    {
        get
        {
            if (chapterScript == null || chapterScript.Script == null)
            {
                return 0;
            }
            else
            {
                return chapterScript.Script.book_id;
            }
        }
    }
    public int ChapterID
    {
        get
        {
            if (chapterScript == null || chapterScript.Script == null)
            {
                return 0;
            }
            else
            {
                return chapterScript.Script.chapter_id;
            }
        }
    }

    public int CurrentActionIndex
    {
        get { return currentActionIndex; }
        // Clamps rather than rejects the value. With 10 rows, 15 becomes 9, and -1, which
        // NextActionIndex returns when no script is loaded, becomes 0.
        set
        {
            if (value < 0)
            {
                currentActionIndex = 0;
            }
            else if (chapterScript == null || chapterScript.Script == null)
            {
                currentActionIndex = 0;
            }
            else if (value >= chapterScript.Script.actionList.Count)
            {
                currentActionIndex = chapterScript.Script.actionList.Count - 1;
            }
            else
            {
                currentActionIndex = value;
            }
        }
    }

    public int NextActionIndex
    {
        get
        {
            if (chapterScript == null || chapterScript.Script == null || chapterScript.Script.actionList.Count <= CurrentActionIndex || chapterScript.Script.actionList[CurrentActionIndex] == null)
            {
                return -1;
            }
            // Flow follows next_des_id rather than index plus one, so the order of rows in the
            // list does not decide what plays next.
            return GetActionIndexbyDesID(CurrectAction.next_des_id);
        }
    }


    public int TotalActionCount
    {
        get { return chapterScript != null && chapterScript.Script != null ? chapterScript.Script.actionList.Count : 0; }
    }

    public int GetCurrectDesID()
    {
        return CurrectAction.des_id;
    }

    public ActionList CurrectAction
    {
        get
        {
            // If the index has no row, a warning is logged and row 0 is played instead.
            ActionList currentAction = chapterScript.GetActionAtIndex(CurrentActionIndex);
            if (currentAction == null)
            {
                Debug.LogWarning("Action not exist! Returning first row");
                currentAction = chapterScript.GetActionAtIndex(0);
            }
            return currentAction;
        }
    }
    public ActionList DefaultNextAction
    {
        get
        {
            // Gives the row NextAction would move to, without changing CurrentActionIndex.
            return chapterScript.GetActionAtIndex(NextActionIndex);
        }
    }

 

    // Use this for initialization
    void Start()
    {
        if (GamePlayCamera == null)
        {
            GamePlayCamera = Camera.main;
        }
        Effect.TransitionMaterial.SetFloat("_Cutoff", 1);
    }

    public int GetActionIndexbyDesID(int id)
    {
        // Uses the same guard as NextActionIndex. A -1 result later passes through the
        // CurrentActionIndex setter and becomes 0.
        if (chapterScript == null || chapterScript.Script == null || chapterScript.Script.actionList.Count <= CurrentActionIndex || chapterScript.Script.actionList[CurrentActionIndex] == null)
        {
            return -1;
        }
        return chapterScript.GetActionIndexbyDesID(id);
    }

    public void GoToActionByID(int desID)
    {
        GoToActionByIndex(GetActionIndexbyDesID(desID));
    }

    /// <summary>
    /// Takes a string index for callers that only have text. A parsed negative value such as "-3"
    /// causes no jump.
    /// </summary>
    public void GoToActionByIndex(string indexString) {
        int actionIndex = -1;
        Int32.TryParse(indexString, out actionIndex);
        if (actionIndex >= 0) {
            GoToActionByIndex(actionIndex);
        }
    }

    public void GoToActionByIndex(int index)
    {
        // The setter clamps the index before the row is run, so an out-of-range index plays the
        // nearest valid row.
        CurrentActionIndex = index;
        DoAction(CurrectAction);
    }

    public void RedoThisAction() {
        DoAction(CurrectAction);
    }

    public void NextAction()
    {
        CurrentActionIndex = NextActionIndex;
        DoAction(CurrectAction);
    }

    /// <summary>
    /// processKeys runs first so that a redirect can stop the rest of this row from being applied.
    /// Only the first dialog entry of a row is used.
    /// </summary>
    public void DoAction(ActionList action)
    {
        // When this returns false, GoToActionByID has already run the target row from inside
        // processKeys.
        if (!processKeys(action.action.key_data)) {
            return;
        }
        loadAudio(action.action.audio);
        loadMusic(action.action.music);
        loadCameraAnimation(action.action.camera);
        loadSceneEffect(action.action.scene);
        loadBackgroundImage(action.action.background);
        callDialog(action.action.dialog[0]);
    }

    private void loadCameraAnimation(CameraActionType camera)
    {
        // Load Camera action
        if (!camera.cameraMovement)
        {
            return;
        }
        Transform trans = GamePlayCamera.transform;
        int px = camera.pixelPositionX;
        int py = camera.pixelPositionY;
        float angle = camera.cameraAngle;
        float zoomRatio = camera.zoomRate;
        float time = camera.animationDuration;
        #region calculate
        // Maps a pixel on a 1024 by 1024 image at 100 pixels per unit to camera space. For px 768,
        // py 512 and zoom 2: tx = (768 - 512) / 100 = 2.56, ty = 0, originalSize = 5.12 and size =
        // 2.56.
        float unitP = 100;
        uint width = 1024;
        uint heigh = 1024;

        float originalSize = heigh / unitP / 2;
        float tx = (px - width / 2f) / unitP;
        float ty = (py - heigh / 2) / unitP;

        Vector3 pos = new Vector3(tx, ty, trans.localPosition.z);
        float size = (originalSize / zoomRatio);
        #endregion calculate
        // Killing running tweens first stops a new move from competing with one still in progress.
        trans.DOKill();
        GamePlayCamera.DOKill();
        trans.DOLocalRotate(new Vector3(0, 0, angle), time);
        trans.DOLocalMove(pos, time);
        GamePlayCamera.DOOrthoSize(size, time);
    }


    

    private void loadSceneEffect(SceneActionType scene) {
        // Only ids 1 to 3 advance on their own. Any other id leaves the row waiting, and a
        // negative duration falls back to the default for that case.
        switch (scene.scene_effect_id) {
            case 1://SCENE_FADE_IN
                
                float defaultFadeInTime = 0.6f; // default time is 0 but this value gives smoother experience
                if (ActiveDialog != null) {
                    ActiveDialog.HideDialog();
                }
                float fadeInTime = scene.scene_effect_duration;
                fadeInTime = (fadeInTime < 0) ? defaultFadeInTime : fadeInTime;
                // NextAction runs in the fade callback, so the next row starts only once the fade
                // completes.
                Effect.FadeIn(fadeInTime, () => { NextAction(); });
                break;
            case 2://SCENE_FADE_OUT
                float defaultFadeOutTime = 0.6f; // default time is 0 but this value gives smoother experience
                if (ActiveDialog != null) {
                    ActiveDialog.HideDialog();
                }
                float fadeOutTime = scene.scene_effect_duration;
                fadeOutTime = (fadeOutTime < 0) ? defaultFadeOutTime : fadeOutTime;
                Effect.FadeOut(fadeOutTime, () => { NextAction(); });
                break;
            case 3://SCENE_WAIT
                float defaultWaitTime = 3; // default time is 3 secs for error
                if (ActiveDialog != null) {
                    ActiveDialog.HideDialog();
                }
                float waitTime = scene.scene_effect_duration;
                waitTime = (waitTime < 0) ? defaultWaitTime : waitTime;
                // WaitForSeconds uses scaled time, so a changed Time.timeScale changes the length
                // of the wait.
                DelayAction(waitTime, () => { NextAction(); });
                break;
        }
    }

    private void DelayAction(float time, Action action) {
        StartCoroutine(doDelay(time, action));
    }

    /// <summary>
    /// The coroutine belongs to this MonoBehaviour and stops if the component is disabled or
    /// destroyed before the delay ends.
    /// </summary>
    private IEnumerator doDelay(float time, Action action) {
        yield return new WaitForSeconds(time);
        action();
    }

    private void loadAudio(AudioActionType audio) {
        if (string.IsNullOrEmpty(audio.audio_name))
        {
            return;
        }
        string audioname = audio.audio_name;
        SoundEffectHandler.Instance.PlaySoundEffect(audioname);
    }
    private void loadMusic(MusicActionType music)
    {
        // The id is appended to a fixed prefix, for example music_id 3 gives "bg_music_3". It is
        // sent on every row, even when it has not changed.
        string musicname = "bg_music_" + music.music_id;
        BGMusicHandler.Instance.changeBGMusic(musicname);
    }

    /// <summary>
    /// Returns false only when a load key finds a stored non-negative integer. Every other key is
    /// applied and the row continues.
    /// </summary>
    private bool processKeys(List<KeyDataActionType> key_data) {
        bool performAction = true;
        int overrideNextAction = -1;
        foreach (KeyDataActionType keydata in key_data) {
            if (string.IsNullOrEmpty(keydata.data_key))
            {
                continue;
            }

            // Matches with Contains, so the marker can appear anywhere in data_key. The stored
            // value is read from data_value, or from data_key itself when data_value is empty.
            if (keydata.data_key.Contains( GameData.ACTION_LOAD_ROW_BY_KEY)) {
                string key = keydata.data_value;
                if (string.IsNullOrEmpty(key)) {
                    key = keydata.data_key;
                }
                // The "-1" default means a missing entry never triggers a redirect.
                string value = GamePlayerPrefs.loadCustomPlayerData(key, "-1");
                int iValue = -1;
                if (int.TryParse(value, out iValue) && iValue >= 0) {
                    // If several load keys match, the last one found wins.
                    overrideNextAction = iValue;
                    performAction = false;
                }
            } else if (keydata.data_key.StartsWith("SAVE_"))
            {
                // Replace strips every occurrence of "SAVE_", so "SAVE_SCORE" is stored under
                // "SCORE".
                string key = keydata.data_key.Replace("SAVE_", string.Empty);
                if (!string.IsNullOrEmpty(key)) {
                    GamePlayerPrefs.saveCustomPlayerData(key, keydata.data_value);
                }
            }
            else if (keydata.data_key.StartsWith("CHOOSE_"))
            {
                string key = keydata.data_key;
                if (!string.IsNullOrEmpty(key)) {
                    // CHOOSE_ keys keep their full name and are saved per book and chapter, unlike
                    // SAVE_ keys.
                    GamePlayerPrefs.savePlayerData(key, keydata.data_value, BookID, ChapterID);
                }
            }

        }
        if (performAction == false && overrideNextAction >= 0) {
            // The stored number is treated as a des_id, not a row index.
            GoToActionByID(overrideNextAction);
        }
        return performAction;
    }

    private void loadBackgroundImage(BackgroundActionType background)
    {
        string bgimgname = background.bg_image;
        // Skips an empty name and the literal "bg_image". If loading fails, the previous sprite
        // stays on screen.
        if (!string.IsNullOrEmpty(bgimgname) && !bgimgname.Equals("bg_image")) {
            Sprite bgimg = ChapterResourcesLoader.Instance.GetResource(ChapterResourceType.BackgroundImage, bgimgname) as Sprite;
            if (bgimg != null) {
                BackgroundImage.sprite = bgimg;
            }
        }
    }

    #region Dialogs

    private void callDialog(DialogActionType dialog)
    {
        // hide and show dialog after new dailog
        PreviousDialog = ActiveDialog;
        // type_id is cast straight to the enum. A type with no matching dialog leaves ActiveDialog
        // null, so no dialog is shown, but PreviousDialog is still updated.
        Utils.DIALOG_TYPE type = (Utils.DIALOG_TYPE)dialog.type_id;
        if (dialogDictionary.ContainsKey(type))
        {
            ActiveDialog = dialogDictionary[type];
        } else
        {
            ActiveDialog = null;
        }

        if (ActiveDialog != null)
        {
            ActiveDialog.DoDialogAction(dialog);
        }
    }

    #endregion



}
