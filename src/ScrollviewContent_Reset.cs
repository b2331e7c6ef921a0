/*
 * Each time the object is enabled, its local x position is reset to 0, while y and z are kept.
 */
using UnityEngine;

public class ScrollviewContent_Reset : MonoBehaviour {

    private RectTransform rect;

    private void Awake()
    {
        rect = GetComponent<RectTransform>();
    }
    private void OnEnable()
    {
        Vector3 position = rect.localPosition;
        position.x = 0;
        rect.localPosition = position;
    }
}
