/*
 * At start, picks an anchored position by the main camera's aspect ratio. Settings are sorted by
 * Ratio from high to low, and the first Ratio the aspect reaches wins.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class SetArchoredPositionByAspectRatio : MonoBehaviour
{
    private RectTransform rectTransform;

    [System.Serializable]
    public struct RatioSetting
    {
        public Vector3 Position;
        public float Ratio;
    }

    [SerializeField]
    private List<RatioSetting> settings;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }


    void Start()
    {
        settings.Sort((x, y) => y.Ratio.CompareTo(x.Ratio));

        var ratio = Camera.main.aspect;
        for (int i = 0; i < settings.Count; i++)
        {
            // With Ratio values 2.0, 1.5 and 1.0 and an aspect of 1.78, the 1.5 entry is applied.
            // An aspect below every Ratio leaves the position unchanged.
            if (ratio >= settings[i].Ratio)
            {
                rectTransform.anchoredPosition = settings[i].Position;
                break;
            }
        }
    }
}
