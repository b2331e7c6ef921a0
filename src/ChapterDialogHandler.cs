/*
 * Drives the chapter dialog of a book: it picks which of the play and reset buttons and which
 * coming-soon or requirement text to show for the selected chapter, steps between chapters, and
 * starts a chapter, a chapter reset or a book reset. Progress is read from player prefs under a
 * per-book, per-chapter key, and an empty value means the chapter was never started. Starting a
 * new chapter and both resets go through a server user-action call, and only a "200" reply records
 * the action and raises BookShelfPlayRequested. Two flags track whether the chapter dialog and the
 * reset dialog are showing, so the back button and other system dialogs close the top one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using Firebase.Analytics;

[System.Obsolete]
public class ChapterDialogHandler : CommonDialogHandler {

	/// <summary>
	/// Assigned in Start to the component on this object.
	/// </summary>
	public static ChapterDialogHandler instance;
	public Animator chapterDialogAnim;

	/// <summary>
	/// Set when a play or reset path raises BookShelfPlayRequested and never cleared in this class,
	/// so later successful replies raise no second request.
	/// </summary>
	bool isLoading = false;
	/// <summary>
	/// These flags decide which dialog the back button and onOpenedSystemDialog close; the reset
	/// dialog is closed first when both are set.
	/// </summary>
	public bool isShowingDialog = false;
	public bool isShowingResetDialog = false;

	public static ChapterDialogHandler getInstance() {
		if(instance == null) {
			instance = new ChapterDialogHandler();
		}
		return instance;
	}

	private void Start() {
		instance = this;
		chapterDialogAnim = GetComponent<Animator>();
	}

	void OnEnable()
	{
		EventCenterExtension.AddObserver(this, EventNames.BackButtonPressed, onBackButtonPressed);

		EventCenterExtension.AddObserver (this, EventNames.OpenedSystemDialog, onOpenedSystemDialog);
	}

	void OnDisable()
	{
		EventCenterExtension.RemoveObserver(this, EventNames.BackButtonPressed, onBackButtonPressed);

		EventCenterExtension.RemoveObserver (this, EventNames.OpenedSystemDialog, onOpenedSystemDialog);
	}

	void onOpenedSystemDialog(object sender, object e)
	{
		// Skips the event this handler raises in chapterDialogOpen, so opening the chapter dialog
		// does not close it at once.
		if (sender != this) {
			if (isShowingResetDialog) {
				resetDialogExitBtn ();
			} else if (isShowingDialog) {
				chapterDialogExitBtn ();
			}
		} 
	}

	void onBackButtonPressed(object sender, object e)
	{
		if (isShowingResetDialog) {
			resetDialogExitBtn ();
		} else if (isShowingDialog) {
			chapterDialogExitBtn ();
		}
	}

	public void initDialog() {

		// For book 4, chapter 2 the key is "book_4_chapter_2_" followed by the row-key constant.
		string dataString = GamePlayerPrefs.loadCustomPlayerData("book_" + GameData.bookMasterData.book_id + "_chapter_" + (GameData.selectedChapterID) + "_" + GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, string.Empty);

		// No saved row means the chapter was never started, so the reset button is hidden.
		if(dataString.Equals(string.Empty)) {
			transform.Find("resetBtn").gameObject.SetActive(false);
		}
	}

	public void updateDialogInfo() {
		int prevChapter = GameData.selectedChapterID - 1;

		// The second test already follows from the first; chapter 1 skips the release lookup and
		// keeps whatever selectedChapterIsRelease holds.
		if (GameData.selectedChapterID > 1 && prevChapter >= 1) {
			string isDebug = "false";
			// book_list is zero-based, so chapter 3 reads index 2.
			GameData.selectedChapterIsRelease = GameData.categoryMasterData.category_list[GameData.selectedCategoryID].book_list[GameData.selectedChapterID - 1].is_release;

			// isDebug is the literal "false", so this reduces to: not a debug build, or the
			// chapter is unreleased. Outside debug builds every chapter above 1 hides both buttons
			// here.
			if ((isDebug.Equals("false") && !GameData.getInstance().getIsDebug()) || !GameData.selectedChapterIsRelease) {
				this.transform.Find("playBtn").gameObject.SetActive(false);
				this.transform.Find("resetBtn").gameObject.SetActive(false);
				if (!GameData.selectedChapterIsRelease) {
					this.transform.Find("spendKeyBG/comingSoonText").gameObject.SetActive(true);
					this.transform.Find("spendKeyBG/chapterRequirmentText").gameObject.SetActive(false);
				} else {
					this.transform.Find("spendKeyBG/comingSoonText").gameObject.SetActive(false);
					this.transform.Find("spendKeyBG/chapterRequirmentText").gameObject.SetActive(true);
				}
			} else {
				checkCurrectBookStatus ();
			}
		} else {
			checkCurrectBookStatus ();
		}

		GameObject.Find("dialogChapterText").GetComponent<TMPro.TMP_Text>().text = LocalizationManager.instance.GetLocalizedValue("main_chapter") + " " + GameData.selectedChapterID;

		// GameObject.Find skips inactive objects, so only one of these texts is filled, depending
		// on what the steps above left active.
		if (GameObject.Find ("playForText") != null) {
			GameObject.Find ("playForText").GetComponent<TMPro.TMP_Text> ().text = LocalizationManager.instance.GetLocalizedValue ("main_chapter_playfor");
		} else if (GameObject.Find ("comingSoonText") != null) {
			GameObject.Find ("comingSoonText").GetComponent<TMPro.TMP_Text> ().text = LocalizationManager.instance.GetLocalizedValue ("main_chapter_comingSoon");
		}
	}

	public void checkCurrectBookStatus () {
		string isDebug = "false";

		// The isDebug test is always true, so only the release flag picks the branch. Reset is
		// shown first, then initDialog hides it if the chapter has no saved row.
		if (GameData.selectedChapterIsRelease && (isDebug.Equals ("false") || GameData.getInstance ().getIsDebug ())) {
			this.transform.Find ("playBtn").gameObject.SetActive (true);
			this.transform.Find ("resetBtn").gameObject.SetActive (true);
			initDialog ();
		} else {
			this.transform.Find("playBtn").gameObject.SetActive(false);
			this.transform.Find("resetBtn").gameObject.SetActive(true);
			// Example: chapter 2 of 5 with saved progress in chapter 3 hides the reset button; the
			// last chapter skips the lookup and keeps it shown.
			int nextChapter = GameData.selectedChapterID + 1;

			if (nextChapter <= GameData.bookMasterData.total_chapter) {
				string nextDataString = GamePlayerPrefs.loadCustomPlayerData ("book_" + GameData.bookMasterData.book_id + "_chapter_" + nextChapter + "_" + GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, string.Empty);

				if (!nextDataString.Equals (string.Empty)) {
					this.transform.Find ("resetBtn").gameObject.SetActive (false);
				}
			}
		}

		// Released chapters show the requirement text, unreleased ones the coming-soon text.
		if (!GameData.selectedChapterIsRelease) {
			this.transform.Find("spendKeyBG/comingSoonText").gameObject.SetActive(true);
			this.transform.Find("spendKeyBG/chapterRequirmentText").gameObject.SetActive(false);
		}else if (GameData.selectedChapterIsRelease) {
			this.transform.Find("spendKeyBG/comingSoonText").gameObject.SetActive(false);
			this.transform.Find("spendKeyBG/chapterRequirmentText").gameObject.SetActive(true);
		}
	}

	public void chapterDialogOpen () {
		// Guards against a second open replaying the show animation and re-raising
		// OpenedSystemDialog.
		if (isShowingDialog) {
			return;
		}

		GameObject.Find ("WarningDialog").GetComponent<WarningDialogHandler> ().bgImageFadeIn();

		isShowingDialog = true;
		initDialog ();
		updateDialogInfo();
		chapterDialogAnim.Play("ShowDialog");

		// Sent with this as sender so onOpenedSystemDialog here ignores it while other dialogs
		// close.
		EventCenterExtension.RaiseEvent (this, EventNames.OpenedSystemDialog);
	}

	public void chapterDialogExitBtn () {
		isShowingDialog = false;

		// While the reset dialog is up, ClosedSystemDialog is left for resetDialogExitBtn to
		// raise.
		if (!isShowingResetDialog) {
			EventCenterExtension.RaiseEvent (this, EventNames.ClosedSystemDialog);
		}

		GameObject.Find ("WarningDialog").GetComponent<WarningDialogHandler> ().bgImageFadeOut(); 
		chapterDialogAnim.Play("DismissDialog");
	}

	public void resetDialogExitBtn () {
		isShowingResetDialog = false;
		
		GameObject.Find ("WarningDialog").GetComponent<WarningDialogHandler> ().bgImageFadeOut(); 
		GameObject.Find ("ResetChapterDialog").GetComponent<Animator> ().Play ("DismissDialog");
		EventCenterExtension.RaiseEvent (this, EventNames.ClosedSystemDialog);
	}

	public void chapterDialogLeftBtn() {
		// Stops at chapter 1.
		if ((GameData.selectedChapterID - 1) > 0) {
			GameData.selectedChapterID--;
			updateDialogInfo();
		}
	}

	public void chapterDialogRightBtn() {
		// Stops at total_chapter.
		if ((GameData.selectedChapterID) < GameData.bookMasterData.total_chapter) {
			GameData.selectedChapterID++;
			updateDialogInfo();
		}
	}

	public void chapterDialogResetBtn() {
		isShowingResetDialog = true;

		// Compares the book's chapter_id, not selectedChapterID, with released_chapter.
		bool isReleasedChapter = (GameData.bookMasterData.chapter_id <= GameData.bookMasterData.released_chapter);

		// The two handlers below are passed as the book and chapter reset actions.
		GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().createResetChapterFunctionDialog(LocalizationManager.instance.GetLocalizedValue("main_replay_title"), LocalizationManager.instance.GetLocalizedValue("main_replay_msg"), ResetBookDialogBtn, ResetChapterDialogBtn, LocalizationManager.instance.GetLocalizedValue("main_replay_replayBkBtn"), LocalizationManager.instance.GetLocalizedValue("main_replay_replayChBtn"), isReleasedChapter);
	}

	public void ResetBookDialogBtn() {
		isShowingResetDialog = false;
		
		// Both reset handlers set the button label, start the reset coroutine and dismiss the
		// reset dialog; the coroutine waits 0.5 s before doing anything.
		GameObject dialog = GameObject.Find ("DialogCanvas/ResetChapterDialog");
		dialog.transform.Find ("functionDialogNegativeButton").transform.Find ("Text").gameObject.GetComponent<Text> ().text = "Restart Book";

		StartCoroutine (bookResetBtn ());
		GameObject.Find ("ResetChapterDialog").GetComponent<Animator> ().Play ("DismissDialog");
	}

	public void ResetChapterDialogBtn() {
		isShowingResetDialog = false;

		GameObject dialog = GameObject.Find ("DialogCanvas/ResetChapterDialog");
		dialog.transform.Find ("functionDialogPositiveButton").transform.Find ("Text").gameObject.GetComponent<Text> ().text = "Restart Chapter";
		
		StartCoroutine (chapterResetBtn ());
		GameObject.Find ("ResetChapterDialog").GetComponent<Animator> ().Play ("DismissDialog");
	}

	public IEnumerator chapterResetBtn() {
		yield return new WaitForSeconds(0.5f);

		// ResetChapterDialogBtn is passed as the callback to isConnectingToInternet; when the
		// check returns false nothing else happens here.
		if (!GameObject.Find ("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler> ().isConnectingToInternet (this.ResetChapterDialogBtn)) {
			yield break;
		}

		StartCoroutine (LoadingSceneHandler.showConnectingToServer (true));

		// The connecting overlay is hidden on any reply. A "200" logs the reset, records the
		// action, removes chapterPrice keys, resets chapter data and asks the book shelf to play;
		// any other reply only closes the reset dialog.
		GamePlayController.getInstance().updateUserActionAPI("chapter_reset", "book_" + GameData.bookMasterData.book_id + "_chapter_" + GameData.selectedChapterID, GameData.chapterPrice, (string callBack) => {
				StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
				if (callBack.Equals("200")) {
					FirebaseAnalytics.LogEvent ("book", "reset_chapter", "book_" + GameData.bookMasterData.book_id + "_chapter_" + GameData.selectedChapterID);
					GameData.getInstance().addNewActionToAccountData("chapter_reset", string.Empty, GameData.chapterPrice);
					GameData.getInstance().removeUserKeyData(GameData.chapterPrice);
					FirebaseAnalytics.LogEvent("daily_consume_item", "key", 1);
					if(!isLoading) {
						isLoading = true;
						GameData.getInstance().resetChapterData();
						EventCenterExtension.RaiseEvent(this, EventNames.BookShelfPlayRequested, GameData.bookMasterData);
					}
				} else {
					resetDialogExitBtn();
				}
		});
	}

	public IEnumerator bookResetBtn() {
		yield return new WaitForSeconds(0.5f);

		if (!GameObject.Find ("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler> ().isConnectingToInternet (this.ResetBookDialogBtn)) {
			yield break;
		}

		StartCoroutine (LoadingSceneHandler.showConnectingToServer (true));

		// Unlike the chapter reset, this path removes no keys, though the action is recorded with
		// chapterPrice.
		GamePlayController.getInstance().updateUserActionAPI("book_reset", "reset_book_" + GameData.bookMasterData.book_id, GameData.chapterPrice, (string callBack) => {
				StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
				if (callBack.Equals("200")) {
					GameData.getInstance().resetBookData();
					FirebaseAnalytics.LogEvent ("book", "reset_book", "reset_book_" + GameData.bookMasterData.book_id);
					GameData.getInstance().addNewActionToAccountData("book_reset", string.Empty, GameData.chapterPrice);
					if(!isLoading) {
						isLoading = true;
						// The book restarts at chapter 1 before the play request is raised.
						GameData.selectedChapterID = 1;
						GameData.getInstance().resetBookData();
						GameData.bookMasterData.chapter_id = 1;
						EventCenterExtension.RaiseEvent(this, EventNames.BookShelfPlayRequested, GameData.bookMasterData);
					}
				} else {
					resetDialogExitBtn();
				}
		});
	}

	public void chapterDialogPlayBtn () {
		if (!GameObject.Find ("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler> ().isConnectingToInternet (this.chapterDialogPlayBtn)) {
			return;
		}

		string dataString = GamePlayerPrefs.loadCustomPlayerData("book_" + GameData.bookMasterData.book_id + "_chapter_" + (GameData.selectedChapterID) + "_" + GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, string.Empty);
		
		// An empty row means a first play, which goes through the server and is charged; a saved
		// row skips both.
		if (dataString.Equals (string.Empty)) {
			StartCoroutine (LoadingSceneHandler.showConnectingToServer (true));

			GamePlayController.getInstance().updateUserActionAPI("book_start", string.Empty, GameData.chapterPrice, (string callBack) => {

				StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));

				if (callBack.Equals("200")) {
					if(GameData.bookMasterData.book_id == 1 && GameData.selectedChapterID == 1) {
						FirebaseAnalytics.LogEvent ("bk1_ch1_play");
					}

					FirebaseAnalytics.LogEvent("book", "chapter_start", "book_" + GameData.bookMasterData.book_id + "_chapter_" + GameData.selectedChapterID );
					GameData.getInstance().addNewActionToAccountData("book_start", string.Empty, GameData.chapterPrice);
					// If the keys cannot be removed, or a play request was already raised, the
					// warning below is shown instead of starting.
					bool isSuccess = GameData.getInstance().removeUserKeyData(GameData.chapterPrice);
					if(!isLoading && isSuccess) {
						FirebaseAnalytics.LogEvent("daily_consume_item", "key", 1);
						// Saving "0" marks the chapter as started, so the next press takes the
						// saved-row branch and is not charged again.
						GamePlayerPrefs.saveCustomPlayerData("book_" + GameData.bookMasterData.book_id + "_chapter_" + (GameData.selectedChapterID) + "_" + GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, "0");
						isLoading = true;

						if (!GameData.accountData.is_pay_user) {
							// Only users without is_pay_user get an interstitial.
							FacebookRewardVideo.getInstance ().ShowInterstitial (Utils.VIDEO_REWARD_TYPE.chapter_start);
						}

						GameData.bookMasterData.chapter_id = 1;
						EventCenterExtension.RaiseEvent(this, EventNames.BookShelfPlayRequested, GameData.bookMasterData);
					} else {
						GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), LocalizationManager.instance.GetLocalizedValue("main_noHeart_title"));
					}
				} 
			});
		} else {
			// Saved progress plays straight away with no server call, still at most once per
			// isLoading.
			if(!isLoading) {
				isLoading = true;
				GameData.bookMasterData.chapter_id = 1;
				EventCenterExtension.RaiseEvent(this, EventNames.BookShelfPlayRequested, GameData.bookMasterData);
			}
		}
	}
}
