/*
 * Scales this object once at start, uniformly in x and y, by (ReferenceWidth + parent width delta)
 * / ReferenceWidth. Its local position is multiplied by the same factor so it keeps its relative
 * place inside the parent.
 */
using UnityEngine;

public class ScaleRectTransformToParent : MonoBehaviour
{

    private RectTransform parentRectTransform;
    private Vector3 originalPosition;
    public int ReferenceWidth = 800;
    private Vector3 scaleVector = Vector3.one;

    // Use this for initialization
    void Start()
    {
        originalPosition = this.transform.localPosition;
        if (parentRectTransform == null)
        {
            parentRectTransform = this.transform.parent.GetComponent<RectTransform>();
            if (parentRectTransform == null)
            {
                return;
            }
        }

        // Guards the division below against zero and negative reference widths.
        if (ReferenceWidth <= 0)
        {
            return;
        }

        // For example, ReferenceWidth 800 with sizeDelta.x 200 gives 1000 / 800 = 1.25; a negative
        // sizeDelta.x shrinks the object.
        float scaleFactor = (ReferenceWidth + parentRectTransform.sizeDelta.x) / ReferenceWidth;

        scaleVector.x = scaleFactor;
        scaleVector.y = scaleFactor;

        this.transform.localScale = scaleVector;
        this.transform.localPosition = originalPosition * scaleFactor;
    }
}
