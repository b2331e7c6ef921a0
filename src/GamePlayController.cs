/*
 * Runs the story-playback screen: taps advance the script, and text or image choices either move
 * straight to their next row or, when they cost gems, go through the server first. Update funnels
 * touches and mouse clicks into HandleTouch, which asks ScriptFileController to load the current
 * row's next_des_id unless touches are blocked, an animation is playing or a choice dialog is
 * open. Every server call goes through updateUserActionAPI, which parks its arguments in the send*
 * fields that updateUserActionToServer and its retries read back. Pause, unpause and back-button
 * events arrive through EventCenterExtension observers registered while the component is enabled.
 */
using DG.Tweening;
using Firebase.Analytics;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GamePlayController : MonoBehaviour
{
   public delegate void ButtonClick();

    /// <summary>
    /// A selected image choice grows to 1 + 0.1 = 1.1 scale over 0.2 s, and the previously selected
    /// one shrinks back to 1 over 0.2 s.
    /// </summary>
    private float imageChoiceAnimationSpeed = 0.2f;
    private float imageChoiceScaleDownAnimationSpeed = 0.2f;
    private float imageChoiceAnimationScale = 0.1f;

    /// <summary>
    /// Each half of the confirm button's pop takes 0.5 s, first 0 to 1.2 scale and then 1.2 back to
    /// 1, so one second in all.
    /// </summary>
    private float imageChoiceConfirmBtnAnimationSpeed = 0.5f;
    /// <summary>
    /// Set whenever a row starts loading; while true, taps do not advance the script and text
    /// choices are ignored. This class only ever sets it to true.
    /// </summary>
    public bool isPlayingTextAnimation;
    /// <summary>
    /// True while the selected image choice is scaling up; the confirm button does nothing until
    /// that tween finishes.
    /// </summary>
    public bool isPlayingImageAnimation;

	public static GamePlayController instance;

    /// <summary>
    /// Starts true, so IsPointerOverUIObject treats every tap as on UI; this class sets it false
    /// only after a choice is made.
    /// </summary>
    public bool isChoiceDialog = true;
    /// <summary>
    /// Starts true and is cleared at the end of Start, so input during scene setup is ignored;
    /// pause and the back-button dialog set it again.
    /// </summary>
    public bool isBlockAllTouch = true;

    /// <summary>
    /// -1 means no selection; a selected index comes from the trailing number of the tapped
    /// button's name.
    /// </summary>
    public int selectedButtonIndex = -1;
    public int selectedImageIndex = -1;
    /// <summary>
    /// Image index that is currently enlarged, or -1; used to shrink that image again when another
    /// one is picked.
    /// </summary>
    public int oldImageIndex = -1;

    public GameObject charScaleObj;
    public GameObject imageConfirmButton;

    bool isShowBackBtnDialog;
    bool isPaused;

    /// <summary>
    /// Guards CompleteChapter against repeat calls: set on entry and reset only when the server
    /// call fails.
    /// </summary>
    bool callingAPI;

    /// <summary>
    /// Arguments of the latest updateUserActionAPI call, shared with updateUserActionToServer and
    /// its retry paths, so a new call before a response arrives replaces the action and the
    /// callback that response will use.
    /// </summary>
    string sendActionType;
    string sendActionContent;
    int sendGem;
    Action<string> sendCallBack;

    /// <summary>
    /// Raised on each tap that advances the script; HandleTouch invokes it directly, so at least
    /// one handler must be subscribed by then.
    /// </summary>
    public static event ButtonClick Click;

    public static GamePlayController getInstance()
    {
		if (instance == null) {
			instance = new GamePlayController (); 
		} 
		return instance;
    }

	/// <summary>
	/// The newest instance wins; a second one only logs an error and then replaces the reference.
	/// </summary>
	void Awake() {
		if (instance != null) { Debug.LogError ("There are two instance of GamePlayController!"); }
		instance = this;
	}

	void OnDestroy() {
		instance = null;
	}

    void Start()
    {
		// Stops every running DOTween tween, including any left from the previous scene, before
		// the first row is built.
		DOTween.KillAll ();
        loadDataAndInitObject();
        callingAPI = false;
        if (GameData.bookMasterData != null)
        {
            // Shows the chapter label, e.g. selectedChapterID 3 gives "CH 3".
            GameObject.Find("GamePlayCurrencyBar/chapterText").gameObject.GetComponent<TMP_Text>().text = "CH " + GameData.selectedChapterID;
        }
        isBlockAllTouch = false;
        GameObject.Find("imageDialog").transform.Find("imageChoiceConfirmButton/Text").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("gameplay_choice_confirmBtn");
    }

    void OnEnable()
    {
        EventCenterExtension.AddObserver(this, EventNames.GamePaused, onGamePaused);
        EventCenterExtension.AddObserver(this, EventNames.GameUnpaused, onGameUnpaused);
        EventCenterExtension.AddObserver(this, EventNames.BackButtonPressed, onBackButtonPressed);
    }

    void OnDisable()
    {
        EventCenterExtension.RemoveObserver(this, EventNames.GamePaused, onGamePaused);
        EventCenterExtension.RemoveObserver(this, EventNames.GameUnpaused, onGameUnpaused);
        EventCenterExtension.RemoveObserver(this, EventNames.BackButtonPressed, onBackButtonPressed);
    }

    void Update()
    {
        // 螢幕上抓到了什麼
        foreach (Touch touch_ in Input.touches)
        {
            // Each active finger is passed on with its own id and phase; only Began has an effect
            // in HandleTouch.
            HandleTouch(touch_.fingerId, Camera.main.ScreenToWorldPoint(touch_.position), touch_.phase);
        }

        // 假設不是觸控式螢幕的話
        if (Input.touchCount == 0)
        {
            // Mouse input uses finger id 10. GetMouseButton is also true on the press frame, so a
            // click sends Began and Moved in the same frame, and Moved is ignored.
            if (Input.GetMouseButtonDown(0)) { HandleTouch(10, Camera.main.ScreenToWorldPoint(Input.mousePosition), TouchPhase.Began); }
            if (Input.GetMouseButton(0)) { HandleTouch(10, Camera.main.ScreenToWorldPoint(Input.mousePosition), TouchPhase.Moved); }
            if (Input.GetMouseButtonUp(0)) { HandleTouch(10, Camera.main.ScreenToWorldPoint(Input.mousePosition), TouchPhase.Ended); }
        }
    }


    void onBackButtonPressed(object sender, object e)
    {
        // Back presses during a pause are ignored, and the dialog opens only once; its cancel
        // action clears the flag and unblocks touches.
        if (isPaused) { return; }
        if (!isShowBackBtnDialog)
        {
            isBlockAllTouch = true;
			isShowBackBtnDialog = true;
			string title = LocalizationManager.instance.GetLocalizedValue("gameplay_back_title");
            string msg =  LocalizationManager.instance.GetLocalizedValue("gameplay_back_msg");
            string cancel =  LocalizationManager.instance.GetLocalizedValue("common_cancelBtn");
            string ok =  LocalizationManager.instance.GetLocalizedValue("common_yesBtn");
            GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().createFunctionDialog(title, msg,
                                 delegate
                                 {
                                    isBlockAllTouch = false;
									isShowBackBtnDialog = false;
                                 },
                                delegate
                                {
                                    // If a MainScene is already among the loaded scenes,
                                    // confirming does nothing, so no extra load is started.
                                    int sceneCount = SceneManager.sceneCount;
                                    for( int i = 0 ; i < sceneCount ; ++i) {                            
                                        if(SceneManager.GetSceneAt(i).name == "MainScene")
                                        return;
                                    }  

                                    // The current row is sent to the server before MainScene
                                    // starts loading.
                                    GameData.getInstance().saveCurrentRowToServer();
                                    StartCoroutine(LoadingSceneHandler.StartLoadingScene("MainScene"));
                                },
                                    cancel, ok);
        }
    }

    void onGamePaused(object sender, object e)
    {
        isPaused = true;
        isBlockAllTouch = true;
    }

     void onGameUnpaused(object sender, object e)
    {
        // Unpausing always unblocks touches, even while the back-button dialog is still open.
        isPaused = false;
        isBlockAllTouch = false;
    }

    public void playConfirmButtonAnimation()
    {
        // Runs only while the button is hidden, so repeated image taps do not restart the pop.
        if (!imageConfirmButton.activeSelf)
        {
			imageConfirmButton.SetActive(true);
			imageConfirmButton.transform.localScale = new Vector2(0,0);
            imageConfirmButton.transform.DOScale(new Vector2(1.2f, 1.2f), imageChoiceConfirmBtnAnimationSpeed).OnComplete(() =>
            {
                imageConfirmButton.transform.DOScale(new Vector2(1f, 1f), imageChoiceConfirmBtnAnimationSpeed);
            });
        }
    }

    public void clickChoiceButton(string buttonName)
    {
        if (isBlockAllTouch) { return; }
        if (!isPlayingTextAnimation)
        {
            // The index is the last underscore-separated part of the name, e.g. "choice_btn_2"
            // gives 2; a name without a numeric tail makes int.Parse throw.
            string[] buttonNameArray = buttonName.Split(char.Parse("_"));
            selectedButtonIndex = int.Parse(buttonNameArray[buttonNameArray.Length - 1]);
            // Choices with a gem price go through the server first; free ones move to the next row
            // at once.
            int gem = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].text_choice[selectedButtonIndex].gem;
            if (gem > 0)
            {
                sendTextChoiceToServer();
            }
            else
            {
                textChoiceAction();
            }
        }
    }

    public void sendTextChoiceToServer()
    {       
        // When offline, this method is handed to the warning dialog as its retry and nothing is
        // sent now.
        if (!GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().isConnectingToInternet(()=>sendTextChoiceToServer()))
        {
            return;
        }
        StartCoroutine(LoadingSceneHandler.showConnectingToServer(true));
        int gem = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].text_choice[selectedButtonIndex].gem;
        updateUserActionAPI("text_choice", "row_" + ScriptFileController.getInstance().getCurrentDesID() + "_choice_" + selectedButtonIndex, gem, delegate (string callBack) {
            StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
            // Both 200 and 201 accept the choice, but gems are deducted and logged as consumed
            // only on 200. Any other code, including "error", just hides the indicator and leaves
            // the choice open.
            if (callBack.Equals("200") || callBack.Equals("201"))
            {
                GameData.getInstance().addNewActionToAccountData("text_choice", "row_" + ScriptFileController.getInstance().getActionListIndex() + "_choice_" + selectedButtonIndex, gem);
                GameObject.Find("SoundEffect").GetComponent<SoundEffectHandler>().PlaySoundEffectByIndex(0);
                
                if(callBack.Equals("200")) {
                    GameData.instance.removeUserGemData(gem);
                    FirebaseAnalytics.LogEvent("daily_consume_item", "diamond", gem);         
                }

                textChoiceAction();
                EventCenterExtension.RaiseEvent(this, EventNames.CurrencyValueUpdated, null);
            }
        });
    }

    public void textChoiceAction()
    {       
        isChoiceDialog = false;
        isPlayingTextAnimation = true;
        // The row id is read before loadRowByID moves the script on, so the analytics labels name
        // the row where the choice was made.
        int desID = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].des_id;

        if (GameData.bookMasterData.book_id == 1 && GameData.selectedChapterID == 1 && desID == 56) {
            FirebaseAnalytics.LogEvent ("bk1_ch1_preChoice");
        }       
        // Label example: book 2, chapter 4, row 15, choice 1 gives "b2_c4_row_15_choice_1".
        FirebaseAnalytics.LogEvent("choice", "text_choice", "b"+GameData.bookMasterData.book_id+"_c"+GameData.selectedChapterID+"_row_" + desID +"_choice_"+selectedButtonIndex);
        int next_des_id = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].text_choice[selectedButtonIndex].choice_next_desc_id;
        ScriptFileController.getInstance().loadRowByID(next_des_id);
        // Choice boxes are looked up by name up to GameData.maxChoiceCount and destroyed; missing
        // ones are skipped.
        for (int i = 0; i < GameData.maxChoiceCount; i++)
        {
            GameObject choiceObj = GameObject.Find("choice_box_" + i);
            if (choiceObj != null)
            {
             Destroy(choiceObj);
            }
        }
    }

    public void clickImageChoiceButton(string buttonName)
    {   
        if (isBlockAllTouch) { return;}
        // The confirm button pops in on the first image tap; later taps on any image leave it as
        // it is.
        playConfirmButtonAnimation();
        GameObject currentImageChoiceObj = GameObject.Find(buttonName);
        isPlayingImageAnimation = true;     
        string[] buttonNameArray = buttonName.Split(char.Parse("_"));   
        selectedImageIndex = int.Parse(buttonNameArray[buttonNameArray.Length - 1]);

        GameObject.Find("ImageChoiceDimLayout").transform.SetSiblingIndex (5);
       currentImageChoiceObj.transform.parent.gameObject.transform.SetSiblingIndex (5);
     int gem = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].image_choice[selectedImageIndex].gem;
      // A priced choice pulls the confirm label's right edge in, offsetMax.x 115 rather than 200.
      if (gem > 0)
        {
            imageConfirmButton.transform.Find("Text").GetComponent<RectTransform>().offsetMax = new Vector2(115,-4);           
        }
        else
        {          
            imageConfirmButton.transform.Find("Text").GetComponent<RectTransform>().offsetMax = new Vector2(200, -4);
        }
        // Tapping the image that is already enlarged changes nothing more; the flag is cleared at
        // once because no tween starts.
        if(oldImageIndex == selectedImageIndex)
        {
            isPlayingImageAnimation = false;
            return;
        }
        // The flag clears only when the enlarge tween completes, which keeps the confirm button
        // inactive until then.
        currentImageChoiceObj.transform.parent.gameObject.transform.DOScale(new Vector2(1 + imageChoiceAnimationScale, 1 + imageChoiceAnimationScale), imageChoiceAnimationSpeed).OnComplete(()=>
        {
            isPlayingImageAnimation = false;
        });
        // While oldImageIndex is -1 the lookup is for "image_choice_char_-1", so the first pick
        // shrinks nothing.
        GameObject animationScaleDownObj = GameObject.Find("image_choice_char_" + oldImageIndex);
        if(animationScaleDownObj != null)
        {
            animationScaleDownObj.transform.parent.gameObject.transform.DOScale(new Vector2(1,1), imageChoiceScaleDownAnimationSpeed); 
        }
        oldImageIndex = selectedImageIndex;
    }

    public void imageChoiceConfirmButton()
    {        
        if (isBlockAllTouch) { return;}
        // Confirming with nothing picked only logs an error.
        if(selectedImageIndex == -1)
        {
            Debug.LogError("selectedImageIndex is -1");
            return;
        }
		// Taps during the enlarge tween are dropped rather than queued.
		if (!isPlayingImageAnimation) 
        {           
            int gem = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].image_choice[selectedImageIndex].gem;
            if (gem > 0)
            {
                sendImageChoiceActionToServer();
            }
            else
            {
                imageChoiceAction();
            }		
		}
    }

    public void sendImageChoiceActionToServer()
    {       
        if (!GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().isConnectingToInternet(()=>sendImageChoiceActionToServer()))
        {
            return;
        }
        StartCoroutine(LoadingSceneHandler.showConnectingToServer(true));
        int gem = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].image_choice[selectedImageIndex].gem;
        updateUserActionAPI("image_choice", "row_" + ScriptFileController.getInstance().getCurrentDesID() + "_choice_" + selectedImageIndex, gem, delegate (string callBack) {
            StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
            // As with text choices, 200 and 201 both go on, and gems are deducted only on 200.
            if (callBack.Equals("200") || callBack.Equals("201"))
            {
                GameObject.Find("SoundEffect").GetComponent<SoundEffectHandler>().PlaySoundEffectByIndex(0);           
                GameData.getInstance().addNewActionToAccountData("image_choice", "row_" + ScriptFileController.getInstance().getActionListIndex() + "_choice_" + selectedImageIndex, gem);
                if(callBack.Equals("200")){
                    GameData.instance.removeUserGemData(gem);
                    FirebaseAnalytics.LogEvent("daily_consume_item", "diamond", gem);
                }
                imageChoiceAction();
                EventCenterExtension.RaiseEvent(this, EventNames.CurrencyValueUpdated, null);
            }
        });
    }

    public void imageChoiceAction()
    {      
        imageConfirmButton.SetActive(false);
        GameObject.Find("imageDialog").GetComponent<DialogHandler>().closeAnimation();
        int descID = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].des_id;
        FirebaseAnalytics.LogEvent("choice", "image_choice", "b"+GameData.bookMasterData.book_id+"_c"+GameData.selectedChapterID+"_row_"+descID+"_choice_"+selectedImageIndex);
        if (GameData.bookMasterData.book_id == 1 && GameData.selectedChapterID == 1 && descID == 37) {
            FirebaseAnalytics.LogEvent ("bk1_ch1_hair");
        } else if (GameData.bookMasterData.book_id == 1 && GameData.selectedChapterID == 1 && descID == 38) {
            FirebaseAnalytics.LogEvent ("bk1_ch1_outfit");
        }          
        // Children of image_choice_box_0 up to maxImageChoiceCount - 1 are destroyed; each box
        // must exist, since Find's result is used without a null check.
        for (int i = 0; i < GameData.maxImageChoiceCount; i++)
        {
            GameObject obj = GameObject.Find("image_choice_box_" + i);            
            foreach (Transform child in obj.transform)
            {                
                Destroy(child.gameObject);
            }
        }
        isChoiceDialog = false;
        isPlayingTextAnimation = true;

        string choiceDependentKey = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].image_choice[selectedImageIndex].choice_dependent_key;
        string choiceDependentValue = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].image_choice[selectedImageIndex].choice_dependent_value;
        // A non-empty choice_dependent_key stores its value in player prefs under that key; an
        // empty or null key stores nothing.
        if (choiceDependentKey != null && choiceDependentKey.Length > 0)
        {
            GamePlayerPrefs.savePlayerData(choiceDependentKey, choiceDependentValue);
        }
        // The next row loads only after this 0.3 s fade completes.
        GameObject.Find("imageDialog").GetComponent<CanvasGroup>().DOFade(1, 0.3f).OnComplete(()=>
       {
           onCompleteConfirmButtonAnimation();
       });
    }


    public void onCompleteConfirmButtonAnimation()
    {
        isPlayingTextAnimation = true;
        // selectedImageIndex is read here before it is reset below; calling this while it is -1
        // would index image_choice out of range.
        int next_des_id = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].image_choice[selectedImageIndex].choice_next_desc_id;
        ScriptFileController.getInstance().loadRowByID(next_des_id);
        selectedImageIndex = -1;
        if (GameObject.Find("image_choice_char_" + oldImageIndex) != null)
        {
            GameObject.Find("image_choice_char_" + oldImageIndex).transform.parent.gameObject.transform.DOScale(new Vector2(1, 1), imageChoiceScaleDownAnimationSpeed);
        }
  
	    oldImageIndex = -1;
        
    }

    public void HandleTouch(int touchFingerId, Vector3 touchPosition, TouchPhase touchPhase)
    {
        switch (touchPhase)
        {
            case TouchPhase.Began:
            // Only Began acts; blocked touches, taps on UI, open choices and running animations do
            // not advance the script.
            if (isBlockAllTouch) { return; }
                
            if (!IsPointerOverUIObject())
                {
                    if (!isPlayingTextAnimation && !isPlayingImageAnimation)
                    {                    
                        if (ScriptFileController.getInstance().masterData.actionList != null && ScriptFileController.getInstance().masterData.actionList.Count > 0)
                        {
                            Click();
                            // The flag is set before loading so that a second finger in the same
                            // frame cannot load a row twice.
                            isPlayingTextAnimation = true;
                            // Advances to the current row's next_des_id, not simply the next list
                            // index.
                            ScriptFileController.getInstance().loadRowByID(ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].next_des_id);
                        }
                    }
                }
                break;
            case TouchPhase.Moved:
                break;
            case TouchPhase.Ended:
                break;
        }
    }


    //============================================================
    // Touch
    //============================================================
    private bool IsPointerOverUIObject()
    {
        // While a choice dialog is open every tap counts as on UI, so the script cannot advance
        // past an unanswered choice.
        if (isChoiceDialog)
        {
            return true;
        }

        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        // The raycast uses Input.mousePosition rather than the touch's own position.
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        
        // Only hits tagged "debugButton" or "uiButton" count as UI; other UI under the pointer
        // does not block the tap.
        for (int i = 0; i < results.Count; i++)
        {
            if (results[i].gameObject.tag.Equals("debugButton"))
            {
                return true;
            }

            if (results[i].gameObject.tag.Equals("uiButton"))
            {
                return true;
            }
        }
        return false;
    }

    //============================================================
    // Debug
    //============================================================
    public void loadNextRow()
    {
        Debug.Log("loadNextRow===");
        // Debug stepping moves by list index only and stores the new index as a string under the
        // current-row key.
        if (ScriptFileController.getInstance().actionListIndex < ScriptFileController.getInstance().masterData.actionList.Count)
        {
            ScriptFileController.getInstance().addActionListIndex();
            FileLogicController.loadActionData();
            GamePlayerPrefs.savePlayerData(GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, "" + ScriptFileController.getInstance().actionListIndex);
        }
        else
        {
            Debug.LogError("no more row");
        }
    }

    public void loadPreviousRow()
    {
        Debug.Log("loadPreviousRow===");
        if (ScriptFileController.getInstance().actionListIndex > 0)
        {
            ScriptFileController.getInstance().previousActionListIndex();
            FileLogicController.loadActionData();
			GamePlayerPrefs.savePlayerData(GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, "" + ScriptFileController.getInstance().actionListIndex);
        }
        else
        {
            // At index 0 the script data is initialised again instead of stepping back.
            ScriptFileController.getInstance().initData();
            Debug.LogError("already 0");
        }
    }

    public void loadDataAndInitObject()
    {
        // initData runs first so that loadActionData builds objects from freshly set-up data;
        // loadDataToObject below also forces index 0.
        ScriptFileController.getInstance().initData();
        FileLogicController.loadActionData();
    }

    public void loadDataToObject()
    {
        ScriptFileController.getInstance().initData();       
        ScriptFileController.getInstance().actionListIndex = 0;
        FileLogicController.loadActionData();
    }

    public void CompleteChapter(int rewardAmount = 0, bool extra = false)
    {
        // A second call while a request is pending returns at once.
        if (callingAPI)
            return;
        callingAPI = true;
        StartCoroutine(LoadingSceneHandler.showConnectingToServer(true));
		// extra picks the action type, e.g. true gives "book_complete_extra_reward"; rewardAmount
		// is sent as the price and, on success, added to gems.
		string userActionString = extra?"book_complete_extra_reward" : "book_complete";
        	getInstance().updateUserActionAPI (userActionString, string.Empty, rewardAmount, delegate(string callBack) {	           
			StartCoroutine (LoadingSceneHandler.showConnectingToServer (false));
			if (callBack.Equals ("200")) {
                if (GameData.bookMasterData.book_id == 1 && GameData.selectedChapterID == 1)
                {
                    FirebaseAnalytics.LogEvent("bk1_ch1_complete");
                }
				GameData.getInstance ().addNewActionToAccountData (userActionString, string.Empty, rewardAmount);
				GameData.getInstance ().addUserGemData (rewardAmount);
				EventCenterExtension.RaiseEvent (this, EventNames.CurrencyValueUpdated, null);
                // change status
                var status = GameData.accountData.bookStatusData.FindLast(x => x.book_id == GameData.bookMasterData.book_id && x.chapter_id == GameData.bookMasterData.chapter_id);
                // When the account has no status entry for this book and chapter, one is created;
                // FindLast above picks the newest if several exist.
                if (status == null)
                {
                    status = new BookStatusData();
                    status.book_id = GameData.bookMasterData.book_id;
                    status.chapter_id = GameData.bookMasterData.chapter_id;
                    GameData.accountData.bookStatusData.Add(status);
                }
                status.is_completed_chapter = 1;
                // complete_count is what nextChapterBtn in the complete dialog checks to skip the
                // reward dialog on a later completion.
                status.complete_count++;
                GameData.isCompleteChapter = true;
                // plus chapter
                GameData.bookMasterData.chapter_id += 1;
				// Players who have not rated the app get UserNotRatedApp raised and no scene
				// change here; callingAPI stays true on this path, as on the MainScene path.
				if (PlayerPrefs.GetInt(GameData.GAME_DATA_RATED_APP_KEY, 0) == 0) {
					EventCenterExtension.RaiseEvent (this, EventNames.UserNotRatedApp, null);
					return;				
				}
				StartCoroutine (LoadingSceneHandler.StartLoadingScene ("MainScene"));
			} else {
				// Only failures clear the guard, so the retry from the warning dialog can get past
				// it.
				callingAPI = false;
				// The retry sends the same reward amount and extra flag as the first call.
				GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), LocalizationManager.instance.GetLocalizedValue("common_warning_disconServer"), delegate {CompleteChapter(rewardAmount, extra);});
            }
        });
    }
    public void updateUserActionAPI(string actionType, string actionContent, int gem, Action<string> callBack)
    {
        // Arguments are parked in fields because updateUserActionToServer takes none and is also
        // re-run as a retry action.
        sendActionType = actionType;
        sendActionContent = actionContent;
        sendGem = gem;
        sendCallBack = callBack;
        // Editor mode skips the network and reports "200" synchronously, so the caller's success
        // branch runs before this returns.
        if (!GameData.getInstance().getIsEditorMode())
        {
            updateUserActionToServer();           
        }
        else
        {
            sendCallBack("200");
        }
    }
    public void updateUserActionToServer()
    {
        if (!GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().isConnectingToInternet(()=>updateUserActionToServer()))
        {
            return;
        }
        WWWForm form = new WWWForm();
        form.AddField("user_id", "" + GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_USER_ID_KEY, string.Empty));
        form.AddField("token", GameData.myToken);
        form.AddField("action_type", sendActionType);
        form.AddField("action_content", sendActionContent);
        form.AddField("book_id", GameData.bookMasterData.book_id);
        form.AddField("chapter_id", GameData.selectedChapterID);
        form.AddField("price", sendGem);
        form.AddField("app_version", Application.version);
        form.AddField("platform_type", Utils.getDeviceType());
        form.AddField("language_code", Application.systemLanguage.ToString());
        URLHandler.getInstance().postUrlData("https://" + GameData.GAME_SERVER_URL + "/LoveGame/update_user_action_api.php", form, delegate (string isDone) {
            // A body containing "error" or "maintenance" never reaches the JSON branch; "token
            // error" therefore lands in the next branch.
            if (isDone.Length > 0 && !isDone.Contains("error") && !isDone.Contains("maintenance"))
            {
                print("updateUserActionAPI postUrlData ==" + sendActionType + isDone);

                CommonAPI commonAPI = JsonUtility.FromJson<CommonAPI>(isDone);
                // Codes 102, 103 and 104 open a warning or raise NotEnoughGem or NotEnoughKey, and
                // every parsed code is still passed to the caller's callback.
                if (commonAPI.result_code.Equals("102"))
                {
                    GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), commonAPI.result);
                }
                if (commonAPI.result_code.Equals("103"))
                {
                   EventCenterExtension.RaiseEvent(this, EventNames.NotEnoughGem, null);
                }
				if (commonAPI.result_code.Equals("104"))
				{
                    EventCenterExtension.RaiseEvent(this, EventNames.NotEnoughKey, null);
                }
                sendCallBack(commonAPI.result_code);
                return;
            }
            else if (isDone.Contains("token error"))
            {
                // Token and maintenance responses do not call back; confirming their dialog
                // reloads SplashScene.
                GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_tokenError_title"), LocalizationManager.instance.GetLocalizedValue("common_tokenError_msg"), () =>
                {
                    LoadingSceneHandler.instance.StartCoroutine(LoadingSceneHandler.StartLoadingScene("SplashScene"));
                });
            }
            else if (isDone.Contains("maintenance"))
            {
                GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_tokenError_title"), GameData.forceUpgradeData.maintenance_message, () =>
                {
                    LoadingSceneHandler.instance.StartCoroutine(LoadingSceneHandler.StartLoadingScene("SplashScene"));
                });
            }
            else
            {
                // Any other failure offers this method as a retry with the same stored arguments
                // and reports "error" to the caller at once, so a later successful retry calls the
                // same callback a second time.
                GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().createWarningDialog(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), isDone, updateUserActionToServer);
                print("postUrlData ==false");
                sendCallBack("error");
            }                  
        });
    }
}
