/*
 * Drives the book shelf screen: it fills the banner and category views from shelf data and starts
 * the chosen book's chapter. Shelf data comes from the serialized field or the BookShelfDataLoaded
 * event, and the views are redrawn at Start and on each load. A play request resumes a chapter
 * that has a saved row at once. Otherwise it sends a paid book_start action, and on a "200" reply
 * it deducts the price, marks the chapter started and loads the gameplay scene. isLoading blocks
 * further play requests while a call or scene load is under way.
 */
using UnityEngine;

public class BookShelf : MonoBehaviour
{
	[SerializeField] private BookShelfBanner banner;
	[SerializeField] private BookShelfContent content;
	[SerializeField] private BookShelfData bookShelfData;
	private bool isLoading = false;
	void Awake()
	{
		// The observers are removed again in OnDestroy, so events raised after the shelf is gone
		// do not reach it.
		EventCenterExtension.AddObserver(this, EventNames.BookShelfDataLoaded, onBookShelfDataLoaded);
		EventCenterExtension.AddObserver(this, EventNames.BookShelfPlayRequested, onBookShelfPlayRequested);
	}
	void OnDestroy()
	{
		EventCenterExtension.RemoveObserver(this, EventNames.BookShelfDataLoaded, onBookShelfDataLoaded);
		EventCenterExtension.RemoveObserver(this, EventNames.BookShelfPlayRequested, onBookShelfPlayRequested);
	}
	void Start()
	{
		updateBookShelf();
	}
	private void onBookShelfDataLoaded(object sender, object e)
	{
		// Events with any other payload are ignored, and the current data is kept.
		if (!(e is BookShelfData))
			return;
		bookShelfData = e as BookShelfData;
		updateBookShelf();
	}
	/// <summary>
	/// Plays the book's current chapter. A chapter never started is paid for first; a started one
	/// resumes free.
	/// </summary>
	private void onBookShelfPlayRequested(object sender, object e)
	{
		if (isLoading)
			return;
		BookShelfData.Book book = (BookShelfData.Book)e;
		GameData.bookMasterData = book;
		GameData.selectedChapterID = book.chapter_id;
		string row = GamePlayerPrefs.loadPlayerData(GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, book.book_id, book.chapter_id);
		// A saved row other than empty or "-1" means the chapter was already started, so it
		// resumes without a server call.
		if (!string.IsNullOrEmpty(row) && !row.Equals("-1"))
		{
			playChapter();
			return;
		}
		isLoading = true;
		StartCoroutine(LoadingSceneHandler.showConnectingToServer(true));
		API_UpdateUserAction.Call(book.book_id, book.chapter_id, "book_start", string.Empty, GameData.chapterPrice, (result) =>
		{
			StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
			isLoading = false;
			// isLoading is already cleared, so an unparsable reply or an unlisted result code
			// leaves the player free to tap again.
			var output = JsonUtility.FromJson<API_UpdateUserAction.Response>(result);
			if (output == null)
				return;
			switch (output.result_code)
			{
				case "102":
					// The raw reply text is shown as the dialog message.
					GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), result);
					break;
				case "103":
					EventCenterExtension.RaiseEvent(this, EventNames.NotEnoughGem);
					break;
				case "104":
					EventCenterExtension.RaiseEvent(this, EventNames.NotEnoughKey);
					break;
				case "200":
					// The price is deducted locally only after the server accepts the start.
					GameData.getInstance().removeUserKeyData(GameData.chapterPrice);
					GameData.getInstance().addNewActionToAccountData("book_start", string.Empty, GameData.chapterPrice);
					// Row "0" marks the chapter as started, so it is not paid for again.
					GamePlayerPrefs.savePlayerData(GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, "0", book.book_id, book.chapter_id);
					if (!GameData.accountData.is_pay_user)
					{
						// Players who are not paying users see an interstitial before the chapter
						// loads.
						FacebookRewardVideo.getInstance().ShowInterstitial(Utils.VIDEO_REWARD_TYPE.chapter_start);
					}
					playChapter();
					break;
			}
		},
		(error) =>
		{
			StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
			isLoading = false;
			GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), LocalizationManager.instance.GetLocalizedValue("common_warning_disconServer"));
		});
	}
	private void playChapter()
	{
		// isLoading stays true once the scene load starts, which blocks repeat play requests.
		isLoading = true;
		StartCoroutine(LoadingSceneHandler.StartLoadingScene("GamePlayScene"));
	}
	private void updateBookShelf()
	{
		if (bookShelfData != null)
		{
			// A view whose bundle failed to load is skipped rather than filled.
			if (banner != null && banner.MasterBundle != null)
			{
				banner.SetBanner(bookShelfData.banner_list);
			}
			if (content != null && content.MasterBundle != null)
			{
				content.SetBookShelfContents(bookShelfData.category_list);
			}
		}
	}
}
//EOF
