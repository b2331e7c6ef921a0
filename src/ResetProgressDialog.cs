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
        // Resetting is allowed only for chapters up to the released one; otherwise the button is
        // dimmed to 60% and disabled.
        bool resetable = GameData.bookMasterData.chapter_id <= GameData.bookMasterData.released_chapter;
        ResetChapterButtonCanvasGroup.interactable = resetable;
        ResetChapterButtonCanvasGroup.alpha = resetable ? 1f : 0.6f;
        transform.localScale = vector3Zero;
        canvasGroup.alpha = 1f;
        // Input stays blocked until the scale-in completes so taps cannot land mid-animation.
        canvasGroup.blocksRaycasts = false;
        // Kills any running scale tween so a quick open after close does not finish shrinking the
        // dialog.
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
}
