using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

/// <summary>
/// Text choice button for the ChatDialogSystem
/// </summary>
public class TextChoiceButton : ChoiceButton 
{
    public TMP_Text contentText;
    public Image TimerDisplayImage;

    private float _percentage;
    [SerializeField]
    private TMP_Text percentageText;
    
    public float Percentage
    {
        get {return _percentage;}
        set
        {
            _percentage = value;
            // A negative value means the choice has no percentage, and the label is left
            // unchanged.
            if (percentageText != null && value >= 0f)
            {
                // One decimal at most, with a leading zero: 0.4 shows as "0.4%" and 0 as "0%".
                percentageText.text = value.ToString("0.#") + "%";
            }
        }
    }

    public void SetTimerDisplay(int time)
    {
        TimerDisplayImage.DOKill();
        TimerDisplayImage.fillAmount = 1f;
        // The fill runs down over the same number of seconds that the button waits before it
        // disappears.
        TimerDisplayImage.DOFillAmount(0f, time);
    }
}
