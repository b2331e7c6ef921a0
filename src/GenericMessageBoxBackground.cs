/*
 * Opens and closes a message box body by tweening its height with DOTween, and mirrors the box
 * horizontally. Awake records the starting size and scale. ShowBox grows the height to boxHeight
 * and HideBox shrinks it to zero, and each first kills any running tween so the latest call wins.
 */
using DG.Tweening;
using UnityEngine;

public class GenericMessageBoxBackground : MonoBehaviour
{
    [SerializeField]
    private RectTransform boxBody;
    [SerializeField]
    private float animationDuration = 0.3f;
    [SerializeField]
    private Ease showEase = Ease.OutBack;
    [SerializeField]
    private Ease hideEase = Ease.OutExpo;

    [SerializeField]
    private const int defaultSize = 247;

    public int boxHeight = defaultSize;

    private Vector2 boxBodySize;
    private Vector3 transformScale;

    /// <summary>
    /// Reads the stored target height, not the live size, so it reflects the last Show or Hide
    /// request even while the tween runs; before either call it is true if the starting height was
    /// above zero.
    /// </summary>
    public bool IsShowing { get { return boxBodySize.y > 0; } }

    void Awake()
    {
        boxBodySize = boxBody.sizeDelta;
        transformScale = transform.localScale;
    }

    public void SetDirection(bool left)
    {     
        Vector3 newScale = transformScale;
        // Always scales from the scale saved in Awake, so repeated calls set a direction rather
        // than toggling it; false negates x to mirror the box.
        newScale.x *= left ? 1 : -1;
        transform.localScale = newScale;
    }

    public void HideBox()
    {
        // Re-reads the live size so the width is kept and only the target height changes.
        boxBodySize = boxBody.sizeDelta;
        boxBodySize.y = 0;
        boxBody.DOKill();
        boxBody.DOSizeDelta(boxBodySize, animationDuration).SetEase(hideEase);
    }

    public void ShowBox()
    {
        boxBodySize.y = boxHeight;
        boxBody.DOKill();
        boxBody.DOSizeDelta(boxBodySize, animationDuration).SetEase(showEase);
    }
}
