/*
 * Shows the details of a book picked on the shelf. On BookShelfBookSelected it advances the book's
 * chapter_id past chapters that the account data marks completed. UpdateToChapterInfo then fills
 * the cover, title, chapter line and description, shows one status label and the play and reset
 * buttons, and sets the arrows. The arrows browse relative to displayingChapterID, which
 * UpdateToChapterInfo uses to skip rebuilding text and to tell when it leaves or returns to the
 * current chapter. Open and Close scale the dialog with DOTween, and PlayBook and OpenResetDialog
 * raise events for the selected book.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BookSystemDialog : SystemDialog
{
    /// <summary>
    /// Each update shows at most one of the matching label objects, and None hides them all.
    /// </summary>
    private enum LabelStatus
    {
        None,
        ComingSoon,
        StartNow,
        PlayPrice,
        ResumeStory,
        BookCompleted,
        ChapterCompleted,
        ChapterLocked
    }
    /// <summary>
    /// Describes the release state of the whole book, whichever chapter is shown.
    /// </summary>
    private enum StoryCompletationStatus
    {
        FullStory,
        InProgress,
        ComingSoon
    }

    [ReadOnly][SerializeField] private AssetBundle masterBundle;

    [SerializeField] private Image uiImage_BookCover;
    [SerializeField] private TMP_Text uiText_ChapterNumber;
    [SerializeField] private TMP_Text uiText_DescriptionText;
    [SerializeField] private TMP_Text uiText_BookTitle;

    [SerializeField] private Button resetButton;
    [SerializeField] private Button playButton;
    [SerializeField] private Button bookCompleteResetButton;
    [SerializeField] private Button rightButton;
    [SerializeField] private Button leftButton;

    [SerializeField] private GameObject gameObject_PlayPrice;
    [SerializeField] private GameObject gameObject_ComingSoon;
    [SerializeField] private GameObject gameObject_ResumeStory;
    [SerializeField] private GameObject gameObject_StartNow;
    [SerializeField] private GameObject gameObject_BookCompleted;
    [SerializeField] private GameObject gameObject_ChapterCompleted;
    [SerializeField] private GameObject gameObject_ChapterLocked;
    [SerializeField] private GameObject gameObject_FullStory;
    [SerializeField] private GameObject gameObject_InProgress;
    [SerializeField] private GameObject gameObject_BookComingSoon;


    [ReadOnly][SerializeField] private BookShelfData.Book bookData;
    [ReadOnly][SerializeField] private int displayingChapterID;
    public int DisplayingChapterID { get => displayingChapterID; }

    private Vector3 vector3Zero = Vector3.zero;
    private Vector3 vector3One = Vector3.one;

    /// <summary>
    /// Dim tints the cover while browsing away from the playable chapter or when that chapter is
    /// unreleased; color_on restores full colour.
    /// </summary>
    private Color color_dim = new Color(0.6f, 0.6f, 0.6f, 1);
    private Color color_on = new Color(1, 1, 1, 1);

    public float animationLength = 0.3f;

    /// <summary>
    /// The master bundle is looked up before base.Awake, and cover sprites come from it, so without
    /// it onBookSelected ignores every selection.
    /// </summary>
    private void Awake()
    {
        masterBundle = AssetBundleManager.Instance.GetLoadedBundle("master");
        base.Awake();
    }

    private void Start()
    {
        if (masterBundle == null)
        {
            Debug.LogError("master Bundle is null!");
        }
    }

    /// <summary>
    /// Selections are heard only while the dialog object is enabled.
    /// </summary>
    protected void OnEnable()
    {
        this.AddObserver(EventNames.BookShelfBookSelected, onBookSelected);
        base.OnEnable();
    }

    protected void OnDisable()
    {
        this.RemoveObserver(EventNames.BookShelfBookSelected, onBookSelected);
        base.OnDisable();
    }

    /// <summary>
    /// Grows from zero scale, and raycasts stay blocked until the tween finishes so taps during the
    /// animation are ignored. DOKill first stops a running close tween so its callback cannot zero
    /// the alpha after reopening.
    /// </summary>
    public override void OpenDialog()
    {
        transform.localScale = vector3Zero;
        canvasGroup.alpha = 1;
        canvasGroup.blocksRaycasts = false;
        transform.DOKill();
        transform.DOScale(vector3One, animationLength).OnComplete(() =>
        {
            canvasGroup.blocksRaycasts = true;
        });
        base.OpenDialog();
    }

    /// <summary>
    /// Input is blocked at once, but alpha drops to 0 only after the shrink completes, so the
    /// dialog stays visible while animating.
    /// </summary>
    public override void CloseDialog()
    {
        canvasGroup.blocksRaycasts = false;
        transform.DOKill();
        transform.DOScale(vector3Zero, animationLength).OnComplete(() =>
        {
            canvasGroup.alpha = 0;
        });
        base.CloseDialog();
    }


    /// <summary>
    /// Resetting displayingChapterID to 0 makes UpdateToChapterInfo, which clamps to at least 1,
    /// rebuild the texts and rerun the current-chapter button logic.
    /// </summary>
    void onBookSelected(object sender, object e)
    {
        if (masterBundle == null)
        {
            return;
        }
        bookData = (BookShelfData.Book)e;
        displayingChapterID = 0;
        disableButton(bookCompleteResetButton);
        disableButton(resetButton);
        disableButton(playButton);
        gameObject_PlayPrice.SetActive(false);

        //find last chapter uncomplete
        BookStatusData bookStatusData = GameData.accountData.bookStatusData.Find(x => x.book_id == bookData.book_id && x.chapter_id == bookData.chapter_id);
        // Stops at the first chapter without a completed record. For example, chapters 1 and 2
        // completed with chapter_id 1 gives 3, and with every chapter completed it ends at
        // total_chapter + 1, the book-complete page.
        while (bookStatusData != null && bookStatusData.is_completed_chapter == 1)
        {
            bookData.chapter_id++;
            bookStatusData = GameData.accountData.bookStatusData.Find(x => x.book_id == bookData.book_id && x.chapter_id == bookData.chapter_id);
        }

        UpdateToChapterInfo(bookData.chapter_id);
    }

    public void UpdateToChapterInfo(int chapterID)
    {
        if (bookData == null)
        {
            return;
        }
        // Only the lower bound is clamped, so SelectPreviousChapter on chapter 1 stays on 1, and
        // values above total_chapter show the book-complete page.
        if(chapterID < 1)
        {
            chapterID = 1;
        }
        // Cover and texts are rebuilt only when the chapter changes.
        if (chapterID != displayingChapterID)
        {
            uiImage_BookCover.sprite = masterBundle.LoadAsset<Sprite>("UI_TRANS_V2_Book" + bookData.book_id);

            string chapterFormat;
            string description;
            if (chapterID > bookData.total_chapter)
            {
                chapterFormat = "main_bkComplete_title";
                description = "main_bkComplete_msg";
            }
            else
            {
                chapterFormat = "main_chapter";
                // Localization key: for example, book 2 chapter 5 gives main_bk2_ch5_desc.
                description = "main_bk" + bookData.book_id + "_ch" + chapterID + "_desc";
            }
            string bookTitle = bookData.book_name;
            LocalizationManager locale = LocalizationManager.instance;
            if (locale != null)
            {
                chapterFormat = locale.GetLocalizedValue(chapterFormat);
                description = locale.GetLocalizedValue(description);
                bookTitle = locale.GetLocalizedValue(bookTitle);
            }
            if(chapterID > bookData.total_chapter)
            {
                uiText_ChapterNumber.text = chapterFormat;
            }
            else
            {
                // For example, chapter 3 of 10 shows the localized chapter word followed by 3 of
                // 10.
                uiText_ChapterNumber.text = chapterFormat + " " + chapterID + " of " + bookData.total_chapter;
            }
            uiText_DescriptionText.text = description;
            if (uiText_BookTitle != null)
            {
                uiText_BookTitle.text = bookTitle;
            }
        }

        LabelStatus labelStatus = LabelStatus.None;
        //release check
        if (chapterID == bookData.chapter_id)
        {
            if (displayingChapterID != bookData.chapter_id)
            {
                // Past the last chapter the book is finished, so only the reset buttons show.
                if(bookData.chapter_id > bookData.total_chapter)
                {
                    enableButton(bookCompleteResetButton);
                    enableButton(resetButton);
                    disableButton(playButton);
                    labelStatus = LabelStatus.BookCompleted;
                }
                else if (bookData.chapter_id <= bookData.released_chapter)
                {
                    disableButton(bookCompleteResetButton);
                    enableButton(resetButton);
                    enableButton(playButton);
                    uiImage_BookCover.DOColor(color_on, 0.4f);

                    // A saved current row other than the -1 default means the chapter was started,
                    // so the resume label replaces the price label.
                    string savedRow = GamePlayerPrefs.loadCustomPlayerData("book_" + bookData.book_id + "_chapter_" + bookData.chapter_id + "_" + GameData.GAME_DATA_CHAPTER_CURRECT_ROW_KEY, "-1");
                    if (savedRow.Equals("-1"))
                    {
                        labelStatus = LabelStatus.PlayPrice;
                    }
                    else
                    {
                        labelStatus = LabelStatus.ResumeStory;
                    }
                }
                else
                {
                    labelStatus = LabelStatus.ComingSoon;
                    // Reset is offered only if at least one chapter has been released.
                    if (bookData.released_chapter > 0)
                    {
                        enableButton(resetButton);
                    }
                    else
                    {
                        disableButton(resetButton);
                    }
                    disableButton(playButton);
                    disableButton(bookCompleteResetButton);
                    uiImage_BookCover.DOColor(color_dim, 0.4f);
                }
            }
        }
        else
        {
            // Leaving the current chapter hides every action button and dims the cover, and they
            // return only when browsing back to it.
            if(displayingChapterID == bookData.chapter_id)
            {
                disableButton(bookCompleteResetButton);
                disableButton(resetButton);
                disableButton(playButton);
                uiImage_BookCover.DOColor(color_dim, 0.4f);
            }
            // Chapters before the current one count as completed, released ones after it as
            // locked, and the rest as coming soon.
            if (chapterID < bookData.chapter_id)
            {
                labelStatus = LabelStatus.ChapterCompleted;
            }
            else if (chapterID <= bookData.released_chapter)
            {
                labelStatus = LabelStatus.ChapterLocked;
            }
            else
            {
                labelStatus = LabelStatus.ComingSoon;
            }
        }

        gameObject_ComingSoon.SetActive(labelStatus == LabelStatus.ComingSoon);
        gameObject_StartNow.SetActive(labelStatus == LabelStatus.StartNow);
        gameObject_ResumeStory.SetActive(labelStatus == LabelStatus.ResumeStory);
        gameObject_PlayPrice.SetActive(labelStatus == LabelStatus.PlayPrice);
        gameObject_BookCompleted.SetActive(labelStatus == LabelStatus.BookCompleted);
        gameObject_ChapterCompleted.SetActive(labelStatus == LabelStatus.ChapterCompleted);
        gameObject_ChapterLocked.SetActive(labelStatus == LabelStatus.ChapterLocked);


        StoryCompletationStatus storyCompletaionStatus;
        // For example, 10 of 10 released is FullStory, 4 of 10 is InProgress and 0 is ComingSoon.
        if(bookData.released_chapter >= bookData.total_chapter){
            storyCompletaionStatus = StoryCompletationStatus.FullStory;
        }else if(bookData.released_chapter > 0){
            storyCompletaionStatus = StoryCompletationStatus.InProgress;
        }else{
            storyCompletaionStatus = StoryCompletationStatus.ComingSoon;
        }
        // These three badges are optional and skipped when unassigned.
        if(gameObject_FullStory != null)
            gameObject_FullStory.SetActive(storyCompletaionStatus == StoryCompletationStatus.FullStory);
        if (gameObject_InProgress != null)
            gameObject_InProgress.SetActive(storyCompletaionStatus == StoryCompletationStatus.InProgress);
        if (gameObject_BookComingSoon != null)
            gameObject_BookComingSoon.SetActive(storyCompletaionStatus == StoryCompletationStatus.ComingSoon);


        if(leftButton != null)
        {
            // The isActiveAndEnabled checks toggle an arrow only when its state must change, and
            // the left arrow is hidden only on chapter 1.
            if(chapterID == 1 && leftButton.isActiveAndEnabled)
            {
                disableButton(leftButton);
            }
            if (chapterID != 1 && !leftButton.isActiveAndEnabled)
            {
                enableButton(leftButton);
            }
        }
        if (rightButton != null)
        {
            // Right arrow is hidden from total_chapter on, the completion page (total + 1) included.
            if (chapterID >= bookData.total_chapter && rightButton.isActiveAndEnabled)
            {
                disableButton(rightButton);
            }
            if (chapterID < bookData.total_chapter && !rightButton.isActiveAndEnabled)
            {
                enableButton(rightButton);
            }
        }

        // Saved last because the checks above compare against the previously shown chapter.
        displayingChapterID = chapterID;
    }

    /// <summary>
    /// Visibility and interactable always change together in these helpers.
    /// </summary>
    void enableButton(Button button)
    {
        button.gameObject.SetActive(true);
        button.interactable = true;
    }
    void disableButton(Button button)
    {
        button.gameObject.SetActive(false);
        button.interactable = false;
    }

    public void OpenResetDialog()
    {
        if (bookData == null)
        {
            return;
        }
        // The reset popup works on GameData's book.
        GameData.bookMasterData = bookData;
        this.RaiseEvent(EventNames.RequestPopup, typeof(ResetProgressDialog));
    }

    /// <summary>
    /// Sends the book with chapter_id already advanced to the first unfinished chapter, not the
    /// chapter being browsed.
    /// </summary>
    public void PlayBook()
    {
        if (bookData == null)
        {
            return;
        }
        this.RaiseEvent(EventNames.BookShelfPlayRequested, bookData);
    }

    /// <summary>
    /// Steps relative to the displayed chapter, not chapter_id, and the result goes through the
    /// same clamping and refresh logic.
    /// </summary>
    public void SelectNextChapter()
    {
        UpdateToChapterInfo(displayingChapterID + 1);
    }
    public void SelectPreviousChapter()
    {
        UpdateToChapterInfo(displayingChapterID - 1);
    }
}
