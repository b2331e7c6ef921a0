/*
 * Applies one scripted story row at a time. loadActionData reads the current row of
 * ScriptFileController's master data through getActionListIndex, and applies its key data, dialog,
 * background, camera position, sound effect, background music and scene transition to scene
 * objects found by name or tag. activeDialogType opens the chosen dialog box after
 * closeDialogAnimation has closed the others, and loadPlayerCharacter rebuilds the player's avatar
 * from choices saved in player prefs. State is shared through singletons: ScriptFileController
 * holds the previous dialog type, previous speaker and right-dialog slot. The background, camera
 * and music choices are saved to player prefs, so the first row loaded (while isInitData is true)
 * restores them.
 */
using UnityEngine;
using UnityEngine.UI;
using DG;
using DG.Tweening;
using Firebase.Analytics;

public class FileLogicController : MonoBehaviour {

	/// <summary>
	/// Set in Awake to the scene's component; the static methods reach per-instance state such as
	/// isInitData and the dim objects through getInstance.
	/// </summary>
	public static FileLogicController instance;

	/// <summary>
	/// Set true when loadSceneData fades the dim overlay in, and false when it fades it out.
	/// </summary>
	bool isDimScene = false;
	/// <summary>
	/// True until the first loadActionData call finishes; while true, the background, camera and
	/// music loaders first restore the values saved in player prefs.
	/// </summary>
	bool isInitData = true;
	/// <summary>
	/// Full-screen image that loadSceneData fades to opaque or transparent before moving on; it
	/// needs an Image component.
	/// </summary>
	public GameObject dimObj = null;
	/// <summary>
	/// Backdrop behind the chapter complete dialog, activated and faded in for dialog type 8; it
	/// needs a CanvasGroup.
	/// </summary>
	public GameObject completeDialogDimObj = null;

	/// <summary>
	/// Duration in seconds of each camera DOMove tween in loadCameraData.
	/// </summary>
	private float cameraSpeed = 1f;

	// Use this for initialization
	void Start () {

		// Records which book and chapter are open under custom player data keys; skipped when no
		// book data is loaded.
		if(GameData.bookMasterData != null) {
			GamePlayerPrefs.saveCustomPlayerData(GameData.GAME_DATA_CURRENT_BOOK_KEY, "" + GameData.bookMasterData.book_id);
			GamePlayerPrefs.saveCustomPlayerData(GameData.GAME_DATA_CURRENT_CHAPTER_KEY, "" + GameData.selectedChapterID);
		}

	}

	/// <summary>
	/// Returns the component that Awake stored.
	/// </summary>
	public static FileLogicController getInstance() {

		if(instance == null) {
			instance = new FileLogicController();
		}

		return instance;
	}

	void Awake() {
		// Save a reference to this component as our singleton instance
		instance = this;
	}

	/* Dialog Type:
	0: Left dialog
	1: Right dialog
	2: Aside Dialog
	4: Image Choice Dialog
	*/
	public static void activeDialogType(GameObject charObj, int dialogType) {

		// Set before any box opens, so the play controller treats the text as animating while the
		// new dialog starts.
		GamePlayController.getInstance().isPlayingTextAnimation = true;

		//Load player character
		if(ScriptFileController.getInstance().oldDialogType == 4) {
			// When the previous dialog was the image choice type 4, the player avatar is rebuilt
			// from saved prefs before the next box opens.
			getInstance().loadPlayerCharacter();
		}

		//Close dialog conflict animation
		getInstance().closeDialogAnimation(charObj, dialogType);

		GameObject dialogObj = null;
		Animator animObj = null;

		if(dialogType == 0) {

			dialogObj = GameObject.Find("leftDialog");
			DialogHandler dialogHandle = dialogObj.GetComponent<DialogHandler>();

			animObj = dialogObj.GetComponent<Animator>();

			// The left box replays its start animation only when the previous dialog was a
			// different type; consecutive left lines keep the box open.
			if(ScriptFileController.getInstance().oldDialogType != dialogType) {
				dialogHandle.startDialogAnimation();
			}

			dialogHandle.isFinishEmotion = false;
			dialogHandle.messageBoxAnimStatus = -1;

		} else if(dialogType == 1) {

			// rightDialogIndex selects rightDialog1 or rightDialog2; loadDialogData has already
			// reassigned it when the speaker changed.
			int selectedIndex = ScriptFileController.getInstance().rightDialogIndex;

			dialogObj = GameObject.Find("rightDialog" + selectedIndex);
			DialogHandler dialogHandle = dialogObj.GetComponent<DialogHandler>();

			animObj = dialogObj.GetComponent<Animator>();

			// Here the test is the speaker, not the type: the right box animates in again only
			// when the current row's char_id differs from the last speaker.
			if(ScriptFileController.getInstance().oldCharID != ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].char_id) {
				dialogHandle.startDialogAnimation();
			}

			dialogHandle.isFinishEmotion = false;
			dialogHandle.messageBoxAnimStatus = -1;

		} else if(dialogType == 2) {

			dialogObj = GameObject.Find("asideDialog1");
			CommonDialogHandler dialogHandle = dialogObj.GetComponent<CommonDialogHandler>();

			animObj = dialogObj.GetComponent<Animator>();

			// A repeated aside line plays the dialog animation instead of the full start
			// animation.
			if(ScriptFileController.getInstance().oldDialogType != dialogType) {
				dialogHandle.startDialogAnimation();
			} else {
				dialogHandle.playDialogAnimation();
			}
			dialogHandle.initCommonDialog();

		} else if(dialogType == 4) {

			// Number of image choices in the current row, handed to playImageChoiceAnim.
			int size = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].image_choice.Count;

			dialogObj = GameObject.Find("imageDialog");
			DialogHandler dialogHandle = dialogObj.GetComponent<DialogHandler>();

			animObj = dialogObj.GetComponent<Animator>();

			dialogHandle.startDialogAnimation();
			dialogHandle.playImageChoiceAnim(size);

		} else if(dialogType == 5) { //rela

			dialogObj = GameObject.Find("relationshipDialog");
			CommonDialogHandler dialogHandle = dialogObj.GetComponent<CommonDialogHandler>();

			animObj = dialogObj.GetComponent<Animator>();

			dialogHandle.startDialogAnimation();
			dialogHandle.initCommonDialog();
			dialogHandle.playTextAnimation();
			dialogHandle.allowTouch();

		} else if(dialogType == 6) { //input player name

		} else if(dialogType == 7) { //avatar

		} else if(dialogType == 8) { //completeDialogDimObj

			// The complete dialog first asks the reward video helper to load a rewarded video and
			// an interstitial ad, then fades the dim backdrop in over 0.5 seconds.
			FacebookRewardVideo.getInstance().LoadRewardedVideo();
			FacebookRewardVideo.getInstance().loadFacebookInterstitialAds();

			getInstance().completeDialogDimObj.SetActive(true);
			getInstance().completeDialogDimObj.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);

			CommonDialogHandler dialogHandle = null;

			// Found by path under CompleteCanvas; its CanvasGroup alpha is forced to 1 after
			// initCommonDialog.
			dialogObj = GameObject.Find("CompleteCanvas/completeDialog");
			dialogHandle = dialogObj.GetComponent<CommonDialogHandler>();

			animObj = dialogObj.GetComponent<Animator>();

			dialogHandle.startDialogAnimation();
			dialogHandle.initCommonDialog();

			dialogObj.GetComponent<CanvasGroup>().alpha = 1f;

			CompleteDialogHandler.getInstance().isShowDialog = true;
		}

		// Type 4 is excluded because its box is driven by playImageChoiceAnim; types 6 and 7 set
		// no animator, so nothing plays for them.
		if(animObj != null && dialogType != 4) {
			animObj.Play("ShowDialog");
		}

		// The relationship box (type 5) leaves oldDialogType unchanged, so the next row compares
		// against the dialog before it; for left, relationship, left, the second left line does
		// not replay the left start animation.
		if(dialogType != 5) {
			ScriptFileController.getInstance().oldDialogType = dialogType;
		}
	}

	/// <summary>
	/// Rebuilds the avatar tagged myCharacter: replaces its emotion face prefab and sets body, hair
	/// front and back, headdress, necklace and outfit sprites from the book's asset bundle using
	/// names saved in player prefs. Returns at once when no such avatar is in the scene.
	/// </summary>
	public void loadPlayerCharacter() {

		GameObject charObj = GameObject.FindGameObjectWithTag("myCharacter");

		if (charObj == null) {
			return;
		}

		// The old face is renamed before Destroy because Destroy takes effect at the end of the
		// frame; the rename keeps it from being found as characterGroup/emotion alongside the new
		// face this frame.
		if(charObj.transform.Find("characterGroup/emotion") != null) {
			GameObject faceImage = charObj.transform.Find("characterGroup/emotion").gameObject;
			faceImage.name = "oldFace";
			Destroy(faceImage);
		}
	
		// An empty or "0" value means no choice was saved, and the defaults charFace_1 and
		// my_hair_1 are used.
		string chooseFaceImage = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_FACE_KEY);
		if(chooseFaceImage.Equals(string.Empty) || chooseFaceImage.Equals("0")) {
			chooseFaceImage = "charFace_1";
		}

		string chooseHairImage = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_HAIR_KEY);
		if(chooseHairImage.Equals(string.Empty) || chooseHairImage.Equals("0")) {
			chooseHairImage = "my_hair_1";
		}

		string chooseHeaddressImage = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_HEADDRESS_KEY);
		// Headdress and necklace have no default; an empty value hides that layer further down.
		string chooseNecklaceImage = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_NECKLACE_KEY);

		// The event outfit takes priority over the regular outfit; when neither is set,
		// my_outfit_0101 is used.
		string chooseOutfitImage = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_EVENT_OUTFIT_KEY);
		if(chooseOutfitImage.Equals(string.Empty) || chooseOutfitImage.Equals("0")) {
			chooseOutfitImage = GamePlayerPrefs.loadPlayerData(GameData.CHOOSE_CHAR_OUTFIT_KEY);
		}
		if(chooseOutfitImage.Equals(string.Empty) || chooseOutfitImage.Equals("0")) {
			chooseOutfitImage = "my_outfit_0101";
		}

		if(charObj == null) {
			return;
		}

		// The body number is the last underscore-separated part of the face name: charFace_1 gives
		// 1, so the body sprite is my_body_1. The face name must end in an integer for int.Parse
		// to succeed.
		string[] splitFaceStr = chooseFaceImage.Split(char.Parse("_"));
		int bodyID = int.Parse(splitFaceStr[splitFaceStr.Length - 1]);

		GameObject bodyObj = charObj.transform.Find("characterGroup/bodyMask/body").gameObject;
		Image outfitImage = charObj.transform.Find("characterGroup/outfitMask/body").gameObject.GetComponent<Image>();

		GameObject hairFront = charObj.transform.Find("characterGroup/hairFrontLayout/hair").gameObject;
		Image hairBack = charObj.transform.Find("characterGroup/hairBackLayer/hair").gameObject.GetComponent<Image>();
		Image headdressImage = charObj.transform.Find("characterGroup/headdress/headdressObj").gameObject.GetComponent<Image>();
		Image necklaceImage = charObj.transform.Find("characterGroup/necklace/necklaceObj").gameObject.GetComponent<Image>();

		//Get face prefab from story book prefab
		GameObject charFace = (GameObject)AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(chooseFaceImage, typeof( GameObject));
		// Parented with worldPositionStays false, so the face keeps the prefab's local layout
		// inside characterGroup.
		GameObject emotionObj = Instantiate(charFace, charFace.transform.position, Quaternion.identity) as GameObject;
		emotionObj.transform.SetParent(GameObject.FindGameObjectWithTag("myCharacter").transform.Find("characterGroup"), false);
		emotionObj.name = "emotion";

		bodyObj.GetComponent<Image>().sprite = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset("my_body_" + bodyID, typeof( Sprite)) as Sprite;

		//Hair front
		hairFront.GetComponent<Image>().sprite = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(chooseHairImage, typeof( Sprite)) as Sprite;

		//Hair back
		if(string.IsNullOrEmpty(chooseHairImage)) {
			hairBack.enabled = false;
		} else {
			// The back hair sprite uses the front name with _back appended, so my_hair_1 loads
			// my_hair_1_back.
			hairBack.sprite = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(chooseHairImage + "_back", typeof( Sprite)) as Sprite;
		}

		//Headdress
		if(string.IsNullOrEmpty(chooseHeaddressImage)) {
			headdressImage.enabled = false;
		} else {
			headdressImage.sprite = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(chooseHeaddressImage, typeof( Sprite)) as Sprite;
		}

		//Necklace
		if(string.IsNullOrEmpty(chooseNecklaceImage)) {
			necklaceImage.enabled = false;
		} else {
			necklaceImage.sprite = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(chooseNecklaceImage, typeof( Sprite)) as Sprite;
		}

		//SetFront
		hairFront.transform.parent.SetAsLastSibling();

		//OutfitImage
		if(string.IsNullOrEmpty(chooseOutfitImage)) {
			outfitImage.enabled = false;
		} else {
			outfitImage.sprite = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(chooseOutfitImage, typeof( Sprite)) as Sprite;
		}

		//Headdress Front
		headdressImage.transform.SetAsLastSibling();
	}
	
	/// <summary>
	/// Closes every dialog box except the one for dialogType, and clears image choice and name
	/// input objects left from earlier rows; for type 1 it closes only the right box the speaker is
	/// not in.
	/// </summary>
	public void closeDialogAnimation(GameObject charObj, int dialogType) {
		if(dialogType != 0) {
			GameObject.Find("leftDialog").GetComponent<DialogHandler>().closeAnimation();
		}
		
		if(dialogType != 1) {
			GameObject.Find("rightDialog1").GetComponent<DialogHandler>().closeAnimation();
			GameObject.Find("rightDialog2").GetComponent<DialogHandler>().closeAnimation();
		} else {
			// A speaker under rightDialogCharGroup_2 closes rightDialog1 and one under
			// rightDialogCharGroup_1 closes rightDialog2; when the previous row was also a right
			// dialog, waitASecondCloseAnimation is used instead of an immediate close.
			if(dialogType == 1 && charObj != null) {
				if(charObj.transform.parent.tag.Equals("rightDialogCharGroup_2")) {
					if(ScriptFileController.getInstance().oldDialogType == 1) {
						GameObject.Find("rightDialog1").GetComponent<DialogHandler>().waitASecondCloseAnimation();
					} else {
						GameObject.Find("rightDialog1").GetComponent<DialogHandler>().closeAnimation();
					}
				} else if(charObj.transform.parent.tag.Equals("rightDialogCharGroup_1")) {
					if(ScriptFileController.getInstance().oldDialogType == 1) {
						GameObject.Find("rightDialog2").GetComponent<DialogHandler>().waitASecondCloseAnimation();
					} else {
						GameObject.Find("rightDialog2").GetComponent<DialogHandler>().closeAnimation();
					}
				}
			}
		}
		
		if(dialogType != 2) {
			GameObject.Find("asideDialog1").GetComponent<CommonDialogHandler>().closeAnimation();
		}
		
		if(dialogType != 4) {
			GameObject.Find("imageDialog").GetComponent<DialogHandler>().closeAnimation();
			// Destroys image_choice_char_0, 1 and so on in order, stopping at the first missing
			// index, so only a gap-free run of at most GameData.maxChoiceCount is cleared.
			for(int i=0; i<GameData.maxChoiceCount; i++) {
				if(GameObject.Find("image_choice_char_" + i) == null) {
					break;
				}
				
				GameObject oldImgChoiceObj = GameObject.Find("image_choice_char_" + i);
				if(oldImgChoiceObj != null) {
					Destroy(oldImgChoiceObj);
				}
			}
			
			// GameObject.Find returns only active objects, so the confirm button is hidden only
			// when it is still showing.
			if(GameObject.Find("imageChoiceConfirmButton") != null) {
				GameObject.Find("imageChoiceConfirmButton").SetActive(false);
			}
		}

		// Any type but 6 removes a leftover name input dialog and saves the current row to the
		// server; for book 1, chapter 1 an analytics event is logged first.
		if(dialogType != 6) {

			if(GameObject.Find("inputNameDialog") != null) {

				if(GameData.bookMasterData != null && GameData.bookMasterData.book_id == 1 && GameData.selectedChapterID == 1) {
					FirebaseAnalytics.LogEvent("bk1_ch1_name");
				}

				Object.Destroy(GameObject.Find("inputNameDialog"));
				GameData.getInstance().saveCurrentRowToServer();
			}

		}
	}

	/// <summary>
	/// Applies the current row. Key data runs first, since it can save new avatar choices or load
	/// another row, then dialog, background, camera, sound, music and scene effects follow.
	/// Leftover choice boxes are removed, and isInitData is cleared so only the first call restores
	/// saved state.
	/// </summary>
	public static void loadActionData() {

		CompleteDialogHandler.getInstance().initCompleteDialog();
		RewardDialogHandler.getInstance().initRewardDialog();

		getInstance().loadKeyData();
		getInstance().loadDialogData();
		getInstance().loadBackgroundData();
		getInstance().loadCameraData();
		getInstance().loadAudioSoundData();
		getInstance().loadBGMusicData();
		getInstance().loadSceneData();

		//Clear all choice box
		for(int i=0; i<GameData.maxChoiceCount; i++) {
			// Every index up to maxChoiceCount is checked, so a missing choice_box does not end
			// the loop, unlike the image choice cleanup.
			GameObject oldChoiceObj = GameObject.Find("choice_box_" + i);
			if(oldChoiceObj != null) {
				Destroy(oldChoiceObj);
			}
		}

		getInstance().isInitData = false;
	}
	
	/// <summary>
	/// Prepares the speaker or special dialog for the current row, hands off to activeDialogType,
	/// and records the row's char_id as oldCharID for the next row's comparisons.
	/// </summary>
	public void loadDialogData() {

		GamePlayController.getInstance().isPlayingTextAnimation = true;

		int typeID = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].type_id;
		int choiceType = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].choiceType;
		// choiceType 0 and types 4, 6 and 8 are treated as choice dialogs: the flag is set,
		// progress is saved to the server, and the tap finger is initialised with false instead of
		// true.
		if(choiceType == 0 || typeID == 4 || typeID == 6 || typeID == 8) {
			GamePlayController.getInstance().isChoiceDialog = true;
			GameData.getInstance().saveCurrentRowToServer();
		} else {
			GamePlayController.getInstance().isChoiceDialog = false;
		}

		if(choiceType == 0 || typeID == 4 || typeID == 6 || typeID == 8) {
			GameObject.Find("tapPrefab").GetComponent<TapFingerHandler>().initTapFinger(false);
		} else {
			GameObject.Find("tapPrefab").GetComponent<TapFingerHandler>().initTapFinger(true);
		}

		GameObject newCharObj = null;

		if(typeID == 0) { //Hero / Left dialog
			newCharObj = GameObject.Find("myChar_" + ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].char_id);
			// Left speakers are reused by the name myChar_<char_id>; a missing one is instantiated
			// from the book bundle under leftDialogCharGroup and dressed by loadPlayerCharacter.
			if(newCharObj == null) {
				GameObject obj = (GameObject)AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset("myChar_" + ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].char_id, typeof( GameObject));
				newCharObj = Instantiate(obj, obj.transform.position, Quaternion.identity) as GameObject;
				newCharObj.name = "myChar_" + ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].char_id;

				if(typeID == 0) { //leftDialogCharGroup
					newCharObj.transform.SetParent(GameObject.FindGameObjectWithTag("leftDialogCharGroup").transform, false);
				}
				
				newCharObj.GetComponent<CharacterHandler>().changeEmotion(false);
				loadPlayerCharacter();
				// Moving the third ancestor to the last sibling draws that whole branch above its
				// siblings.
				newCharObj.transform.parent.parent.parent.SetAsLastSibling();

				obj.SetActive(true);
			} else {
				newCharObj.GetComponent<CharacterHandler>().changeEmotion(false);
				newCharObj.SetActive(true);

				newCharObj.transform.parent.parent.parent.SetAsLastSibling();
				newCharObj.transform.SetAsLastSibling();
			}

		} else if(typeID == 1) { //Another / Right dialog
			GameObject myCharObj = null;

			int selectedIndex = ScriptFileController.getInstance().rightDialogIndex;

			// When the speaker changes, the character is looked for in the other right box:
			// rightDialogIndex 1 searches rightDialog2 and 2 searches rightDialog1; with the same
			// speaker the current box is searched.
			if(ScriptFileController.getInstance().oldCharID != ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].char_id) {
				if(ScriptFileController.getInstance().rightDialogIndex == 2) {
					selectedIndex = 1;
				} else if(ScriptFileController.getInstance().rightDialogIndex == 1) {
					selectedIndex = 2;
				}
			}

			GameObject rightGroup = GameObject.Find("rightDialog" + selectedIndex);

			if(rightGroup.transform.Find("rightCharacterGroup/char_" + ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].char_id) != null) {
				myCharObj = rightGroup.transform.Find("rightCharacterGroup/char_" + ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].char_id).gameObject;
			}

			if(myCharObj != null) {
				newCharObj = myCharObj;
			}

			if(newCharObj == null) {
				
				GameObject obj = (GameObject)AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset("char_" + ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].char_id, typeof(GameObject));
				newCharObj = Instantiate(obj, obj.transform.position, Quaternion.identity) as GameObject;
				newCharObj.name = "char_" + ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].char_id;

				if(typeID == 1) { //rightDialogCharGroup
					
					// A new speaker gets a slot from assignRightDialogIndex before parenting, so
					// the rightDialogCharGroup_<index> tag matches the box that activeDialogType
					// will open.
					if(ScriptFileController.getInstance().oldCharID != ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].char_id) {
						ScriptFileController.getInstance().assignRightDialogIndex();
					}
					
					newCharObj.transform.SetParent(GameObject.FindGameObjectWithTag("rightDialogCharGroup_" + ScriptFileController.getInstance().rightDialogIndex).transform, false);
				}

				newCharObj.GetComponent<CharacterHandler>().changeEmotion(false);
				newCharObj.transform.parent.parent.parent.SetAsLastSibling();

				obj.SetActive(true);
			} else {
				// A reused right speaker also takes a fresh slot when the speaker changed, keeping
				// rightDialogIndex in step with activeDialogType.
				if(typeID == 1 && ScriptFileController.getInstance().oldCharID != ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].char_id) {
					ScriptFileController.getInstance().assignRightDialogIndex();
				}

				newCharObj.GetComponent<CharacterHandler>().changeEmotion(false);

				newCharObj.SetActive(true);

				newCharObj.transform.parent.parent.parent.SetAsLastSibling();
				newCharObj.transform.SetAsLastSibling();
			}

		} else if(typeID == 2) { //Aside
			GameObject.Find("asideDialog1").GetComponent<CanvasGroup>().alpha = 1f;
			GameObject.Find("asideDialog1").transform.SetAsLastSibling();
		} else if(typeID == 4) { //image
			GameObject.Find("imageDialog").GetComponent<CanvasGroup>().alpha = 1f;

			GameObject.Find("ImageChoiceDimLayout").GetComponent<CanvasGroup>().alpha = 1f;

			// The dim layout is moved to the back of its siblings and the image dialog to the
			// front.
			GameObject.Find("ImageChoiceDimLayout").transform.SetAsFirstSibling();
			GameObject.Find("imageDialog").transform.SetAsLastSibling();
		} else if(typeID == 5) { //rela
			GameObject.Find("relationshipDialog").GetComponent<CanvasGroup>().alpha = 1f;
			GameObject.Find("relationshipDialog").transform.SetAsLastSibling();
		} else if(typeID == 6) { //name

			// The name input dialog comes from Resources, not the book bundle, and is placed under
			// Canvas; closeDialogAnimation destroys it when a later row has another type.
			GameObject obj = Resources.Load("Prefabs/Dialog/inputNameDialog") as GameObject;
			GameObject newNameDialog = Instantiate(obj, obj.transform.position, Quaternion.identity) as GameObject;
			newNameDialog.name = obj.name;
			newNameDialog.transform.SetParent(GameObject.Find("Canvas").transform, false);

		} else if(typeID == 7) { //avatar

		} else if(typeID == 8) { //completeDialogDimObj
			
			// Type 8 activates and fades the complete backdrop here, and activeDialogType does the
			// same again.
			getInstance().completeDialogDimObj.SetActive(true);
			getInstance().completeDialogDimObj.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);

			CompleteDialogHandler.getInstance().isShowDialog = true;
		}

		activeDialogType(newCharObj, typeID);
		
		// Saved after activeDialogType, which still needs the previous speaker to decide whether
		// the right box replays its start animation.
		ScriptFileController.getInstance().oldCharID = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.dialog[0].char_id;
	}
	
	/// <summary>
	/// On the first load the saved chapter background is restored; after that, a row with
	/// background data replaces the sprite and saves its key.
	/// </summary>
	public void loadBackgroundData() {

		if(isInitData) {
			string strBookChapterBG = GamePlayerPrefs.loadPlayerData(GameData.GAME_DATA_CHAPTER_BACKGROUND_KEY);
			
			if(!string.IsNullOrEmpty(strBookChapterBG)) {
				GameObject background = GameObject.Find("background");
				
				background.GetComponent<SpriteRenderer>().sprite = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(strBookChapterBG, typeof( Sprite)) as Sprite;
			}
		}

		if(ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.background != null) {
			
			string bgBundleKey = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.background.bg_image;
			// The literal bg_image, or a sprite already named bgBundleKey, returns early and skips
			// both the reload and the save below.
			if(bgBundleKey.Equals("bg_image") || (GameObject.Find("background").GetComponent<SpriteRenderer>().sprite != null && GameObject.Find("background").GetComponent<SpriteRenderer>().sprite.name.Equals(bgBundleKey))) {
				return;
			}

			if(!string.IsNullOrEmpty(bgBundleKey)) {
				GameObject background = GameObject.Find("background");
				
				//Read backgroundKey from bundle folder
				background.GetComponent<SpriteRenderer>().sprite = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(bgBundleKey, typeof( Sprite)) as Sprite;
			}
			
			// Saved even when the key is empty, so an empty key clears the saved background
			// without changing the sprite.
			GamePlayerPrefs.savePlayerData(GameData.GAME_DATA_CHAPTER_BACKGROUND_KEY, bgBundleKey);
		}
	}
	
	/// <summary>
	/// Slides the camera along x to one of five positions, -4, -2, 0, 2 or 4, and saves the chosen
	/// slot 1 to 5; y and z are kept.
	/// </summary>
	public void loadCameraData() {
		Transform camTransform = GameObject.Find("Main Camera").transform;
		
		string result = GamePlayerPrefs.loadPlayerData(GameData.GAME_DATA_CHAPTER_CAMERA_KEY);
		
		// && binds tighter than ||, so each branch is (first load and saved slot) or the row's
		// camera_id. On a first load with saved 3 and camera_id 0, branches 1 and 2 fail and the
		// camera moves to x 0; saved 3 with camera_id 1 takes branch 1. With no match the camera
		// stays put.
		if(isInitData && result.Equals("1") || ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.camera.camera_id == 1) {
			camTransform.DOMove(new Vector3(-4f, camTransform.position.y, camTransform.position.z), cameraSpeed);
			GamePlayerPrefs.savePlayerData(GameData.GAME_DATA_CHAPTER_CAMERA_KEY, "1");
		} else if(isInitData && result.Equals("2") || ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.camera.camera_id == 2) {
			camTransform.DOMove(new Vector3(-2f, camTransform.position.y, camTransform.position.z), cameraSpeed);
			GamePlayerPrefs.savePlayerData(GameData.GAME_DATA_CHAPTER_CAMERA_KEY, "2");
		} else if(isInitData && result.Equals("3") || ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.camera.camera_id == 3) {
			camTransform.DOMove(new Vector3(0f, camTransform.position.y, camTransform.position.z), cameraSpeed);
			GamePlayerPrefs.savePlayerData(GameData.GAME_DATA_CHAPTER_CAMERA_KEY, "3");
		} else if(isInitData && result.Equals("4") || ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.camera.camera_id == 4) {
			camTransform.DOMove(new Vector3(2f, camTransform.position.y, camTransform.position.z), cameraSpeed);
			GamePlayerPrefs.savePlayerData(GameData.GAME_DATA_CHAPTER_CAMERA_KEY, "4");
		} else if(isInitData && result.Equals("5") || ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.camera.camera_id == 5) {
			camTransform.DOMove(new Vector3(4f, camTransform.position.y, camTransform.position.z), cameraSpeed);
			GamePlayerPrefs.savePlayerData(GameData.GAME_DATA_CHAPTER_CAMERA_KEY, "5");
		} 
		
	}
	
	/// <summary>
	/// Plays the row's sound effect on SoundEffect unless the play-sound pref is the string false;
	/// an empty audio_name or a clip the bundle does not return plays nothing.
	/// </summary>
	public void loadAudioSoundData() {
		
		string result = GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_PLAY_SOUND_KEY, "true");
		
		if(result.Equals("false")) {
			return;
		}
		string strAudioResource = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.audio.audio_name;
		if(string.IsNullOrEmpty(strAudioResource)) {
			return;
		}
		
		AudioClip newAudio = AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.audio.audio_name, typeof( AudioClip)) as AudioClip;
		
		if(newAudio != null) {
			AudioSource sound = GameObject.Find("SoundEffect").GetComponent<AudioSource>();
			sound.clip = newAudio;
			sound.Play();
		}
	}

	/// <summary>
	/// Takes the saved song on the first load, then lets the row's music_id override it when
	/// Resources holds bg_music_&lt;music_id&gt;; if neither clip exists nothing changes.
	/// </summary>
	public void loadBGMusicData() {

		AudioClip musicClip = null;
		AudioClip newAudioClip = null;

		string songName = string.Empty;

		if(isInitData) {

			songName = GamePlayerPrefs.loadPlayerData(GameData.GAME_DATA_PLAY_MUSIC_KEY);
			musicClip = Resources.Load("Sounds/Music/bg_music_" + songName, typeof(AudioClip)) as AudioClip;

		}

		string tempSongName = "" + ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.music.music_id;

		newAudioClip = Resources.Load("Sounds/Music/bg_music_" + tempSongName, typeof(AudioClip)) as AudioClip;

		if(newAudioClip != null) {
			songName = tempSongName;
			musicClip = newAudioClip;
		}

		//Found old music OR new music
		if(musicClip != null) {
			string[] tempSplitStr = null;
			
			if(GameObject.Find("BGMusic") != null && GameObject.Find("BGMusic").GetComponent<AudioSource>().clip != null) {
				tempSplitStr = GameObject.Find("BGMusic").GetComponent<AudioSource>().clip.name.Split(char.Parse("_"));
				// Clip names are split on underscores, so bg_music_3 gives 3 at index 2; when that
				// equals songName the track is already playing, and the method returns without
				// restarting or saving.
				if(tempSplitStr[2].Equals(songName)) {
					return;
				}
			}

			// The music on/off flag is the plain key set by the settings; the song id is saved under
			// the same key per book, so the two do not overwrite each other.
			string result = GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_PLAY_MUSIC_KEY, "true");
			if(result.Equals("true")) {
				GameObject.Find("BGMusic").GetComponent<BGMusicHandler>().changeBGMusic(musicClip);
			}
			
			GamePlayerPrefs.savePlayerData(GameData.GAME_DATA_PLAY_MUSIC_KEY, songName);

		}
		
	}

	/// <summary>
	/// Runs the row's scene transition. Scene 1 effect 1 blocks touch and fades dimObj in over one
	/// second; effect 2 unblocks and fades it out. Both then load row next_des_id. Scene 2 fades in
	/// and loads GamePlayScene, and any other scene id only unblocks touch.
	/// </summary>
	public void loadSceneData() {
		
		int sceneID = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.scene.scene_id;
		int sceneEffectID = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.scene.scene_effect_id;
		int sceneLinkID = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].next_des_id;
		
		// Scene 1 with an effect other than 1 or 2 leaves the touch block and the overlay as they
		// were.
		if(sceneID == 1) {
			if(sceneEffectID == 1) { //Dim screen
				GamePlayController.getInstance().isBlockAllTouch = true;
				isDimScene = true;
				// Moved to the last sibling so the overlay draws over everything else under its
				// parent during the fade.
				dimObj.transform.SetAsLastSibling();
				dimObj.GetComponent<Image> ().DOFade (1f, 1f).OnComplete(() => {
					ScriptFileController.getInstance().loadRowByID (sceneLinkID);
				});
				
			} else if(sceneEffectID == 2) { //Fade Screen
				
				GamePlayController.getInstance().isBlockAllTouch = false;
				isDimScene = false;
				dimObj.transform.SetAsLastSibling();
				dimObj.GetComponent<Image> ().DOFade (0f, 1f).OnComplete(() => {
					ScriptFileController.getInstance().loadRowByID (sceneLinkID);
				});
			}
		} else if(sceneID == 2) { //Free play scene

			GamePlayController.getInstance().isBlockAllTouch = true;
			isDimScene = true;
			dimObj.transform.SetAsLastSibling();
			dimObj.GetComponent<Image> ().DOFade (1f, 1f).OnComplete(() => {
				Application.LoadLevel("GamePlayScene");
			});

		} else {
			GamePlayController.getInstance().isBlockAllTouch = false;
		}
		

	}

	/// <summary>
	/// Applies the row's key_data pairs in order. Avatar keys are saved to prefs and trigger one
	/// loadPlayerCharacter at the end; load-row keys jump through loadRowByID; relationship keys
	/// add or subtract one from the stored value.
	/// </summary>
	public void loadKeyData() {

		if(ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.key_data != null) {

			bool isSavePlayerFace = false;

			for(int i=0; i<ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.key_data.Count; i++) {
				string key = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.key_data[i].data_key;
				string value = ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].action.key_data[i].data_value;

				// Pairs with an empty key are skipped.
				if(key.Length > 0) {
					
					if(key.Equals(GameData.CHOOSE_CHAR_HAIR_KEY) || key.Equals(GameData.CHOOSE_CHAR_OUTFIT_KEY) || key.Equals(GameData.CHOOSE_CHAR_EVENT_OUTFIT_KEY) || key.Equals(GameData.CHOOSE_CHAR_FACE_KEY)) {

						// An empty regular outfit value is ignored so it does not erase the saved
						// outfit; empty values for the other avatar keys are saved as they are.
						if(key.Equals(GameData.CHOOSE_CHAR_OUTFIT_KEY) && value.Equals(string.Empty)) {
							
						} else {
							GamePlayerPrefs.savePlayerData(key, value);
							isSavePlayerFace = true;
						}

					} else if(key.Equals(GameData.ACTION_LOAD_ROW_BY_KEY)) {
						
						// The exact key reads its row id with no default, while keys that only
						// contain it default to 0; either stored value must parse as an integer.
						string rowID = GamePlayerPrefs.loadPlayerData(key);
						ScriptFileController.getInstance().loadRowByID(int.Parse(rowID));
						
					} else if(key.Contains(GameData.ACTION_LOAD_ROW_BY_KEY)) {
						
						string rowID = GamePlayerPrefs.loadCustomPlayerData(key, "0");
						ScriptFileController.getInstance().loadRowByID(int.Parse(rowID));
						
					} else if(key.Equals(GameData.ACTION_INCREASE_RELATIONSHIP_BY_KEY)) {
						
						string relaValue = GamePlayerPrefs.loadPlayerData(key);
						// The stored value must be an integer string; a stored 4 is saved back as
						// 5, and the decrease branch below saves 3.
						GamePlayerPrefs.savePlayerData(key, "" + (int.Parse(relaValue) + 1));
						
					} else if(key.Equals(GameData.ACTION_DECREASE_RELATIONSHIP_BY_KEY)) {
						
						string relaValue = GamePlayerPrefs.loadPlayerData(key);
						GamePlayerPrefs.savePlayerData(key, "" + (int.Parse(relaValue) - 1));
						
					}
				}
			}

			if(isSavePlayerFace) {
				loadPlayerCharacter();
			}
		}
	}

}
