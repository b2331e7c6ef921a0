/*
 * Confirms resetting either the current chapter or the whole book held in GameData.bookMasterData.
 * OpenPopup scales the dialog up from zero and accepts clicks only once that tween finishes.
 * ClosePopup blocks clicks at once and sets alpha to zero only after shrinking. Both reset buttons
 * call sendReset with an action name, a content string and a delegate that performs the local
 * reset.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ResetProgressDialog : PopupDialog
{
    [SerializeField] private CanvasGroup ResetChapterButtonCanvasGroup = null;

    public float animationLength = 0.3f;
    private Vector3 vector3Zero = Vector3.zero;
    private Vector3 vector3One = Vector3.one;
    public override void OpenPopup()
    {
        // For example, chapter_id 5 with released_chapter 4 makes the chapter button
        // non-interactive and dims it to 0.6 alpha.
        bool resetable = GameData.bookMasterData.chapter_id <= GameData.bookMasterData.released_chapter;
        ResetChapterButtonCanvasGroup.interactable = resetable;
        ResetChapterButtonCanvasGroup.alpha = resetable ? 1f : 0.6f;
        transform.localScale = vector3Zero;
        canvasGroup.alpha = 1f;
        canvasGroup.blocksRaycasts = false;
        // DOKill stops a running tween without completing it, so a pending close callback cannot
        // set alpha to zero after reopening.
        transform.DOKill();
        transform.DOScale(vector3One, animationLength).OnComplete(() =>
        {
            canvasGroup.blocksRaycasts = true;
        });
        base.OpenPopup();
    }

    public override void ClosePopup()
    {
        canvasGroup.blocksRaycasts = false;
        transform.DOKill();
        transform.DOScale(vector3Zero, animationLength).OnComplete(() =>
        {
            canvasGroup.alpha = 0f;
        });
        base.ClosePopup();
    }

    public void ResetChapter()
    {
        BookShelfData.Book book = GameData.bookMasterData;
        // Book 3, chapter 2 gives the content "book_3_chapter_2".
        sendReset("chapter_reset", "book_" + book.book_id + "_chapter_" + book.chapter_id, () =>
        {
            GameData.getInstance().resetChapterData(book.book_id, book.chapter_id);
        });
    }

    public void ResetBook()
    {
        BookShelfData.Book book = GameData.bookMasterData;
        sendReset("book_reset", "reset_book_" + book.book_id, () =>
        {
            GameData.getInstance().resetBookData();
            // Runs inside the success callback, before sendReset raises the play request.
            book.chapter_id = 1;
        });
    }

    /// <summary>
    /// The server charges the reset; only then are the keys spent, the progress reset and the
    /// book's current chapter played. Any other answer just leaves the popup closed.
    /// </summary>
    private void sendReset(string actionType, string actionContent, System.Action resetProgress)
    {
        ClosePopup();
        BookShelfData.Book book = GameData.bookMasterData;
        StartCoroutine(LoadingSceneHandler.showConnectingToServer(true));
        // Both chapter and book resets are charged GameData.chapterPrice.
        API_UpdateUserAction.Call(book.book_id, book.chapter_id, actionType, actionContent, GameData.chapterPrice, (result) =>
        {
            StartCoroutine(LoadingSceneHandler.showConnectingToServer(false));
            var output = JsonUtility.FromJson<API_UpdateUserAction.Response>(result);
            // A response that fails to parse or has any code other than "200" skips all the steps
            // below.
            if (output != null && output.result_code.Equals("200"))
            {
                // Keys are removed and the action is logged before the progress reset, and the
                // play event is raised last.
                GameData.getInstance().removeUserKeyData(GameData.chapterPrice);
                GameData.getInstance().addNewActionToAccountData(actionType, string.Empty, GameData.chapterPrice);
                resetProgress();
                this.RaiseEvent(EventNames.BookShelfPlayRequested, book);
            }
        });
    }
}
