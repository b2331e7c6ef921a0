using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Choice button that grows in when enabled and scales or tints its child images for highlight
/// states.
/// </summary>
public class ImageChoiceButton : ChoiceButton {
    public Vector3 OriginalScale;
    public Vector3 HighlightedScaleIncreaseAmount = new Vector3(0.1f, 0.1f, 0.1f);

    public float animationDuration = 0.2f;

    Image[] childrenImages;


    /// <summary>
    /// The scale present on the first enable becomes the rest scale, unless one is already set, so
    /// the object must be at full size then; a later enable grows it back to that rest scale.
    /// </summary>
    private void OnEnable() {
        // Cached once; images added later are not tinted by the highlight methods.
        childrenImages = transform.GetComponentsInChildren<Image>();

        if (OriginalScale == Vector3.zero) {
            OriginalScale = transform.localScale;
        }
        transform.localScale = Vector3.zero;
        transform.DOScale(OriginalScale, animationDuration);
    }


    public void Highlight() {
        // The increase is added to the rest scale: 0.7 plus 0.1 gives 0.8.
        transform.DOScale(OriginalScale + HighlightedScaleIncreaseAmount, animationDuration);
        for (int i = 0; i < childrenImages.Length; i++) {
            // Inactive images are skipped, so hidden layers keep their colour.
            if (childrenImages[i] != null && childrenImages[i].isActiveAndEnabled) {
                childrenImages[i].DOColor(Color.white, animationDuration);
            }
        }
    }

    public void Dehighlight() {
        transform.DOScale(OriginalScale, animationDuration);
        for (int i = 0; i < childrenImages.Length; i++) {
            if (childrenImages[i] != null && childrenImages[i].isActiveAndEnabled) {
                childrenImages[i].DOColor(Color.white, animationDuration);
            }
        }
    }

    /// <summary>
    /// Returns to rest scale but tints grey to mark a choice that was not picked.
    /// </summary>
    public void Dim() {
        transform.DOScale(OriginalScale, animationDuration);
        for (int i = 0; i < childrenImages.Length; i++) {
            if (childrenImages[i] != null && childrenImages[i].isActiveAndEnabled) {
                childrenImages[i].DOColor(Color.gray, animationDuration);
            }
        }
    }
}
