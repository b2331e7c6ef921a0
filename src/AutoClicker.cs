/*
 * Simulates taps by invoking TapButton's onClick listeners from Update every clickInterval seconds
 * while SetON(true) is in effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoClicker : MonoBehaviour
{
    public Button TapButton;
    private bool on;
    private float timer;
    [SerializeField]
    private float clickInterval;

    void Update()
    {
        if (!on)
        {
            return;
        }
        // The timer starts at zero, so the first enabled frame clicks at once.
        if (timer <= 0f)
        {
            timer = clickInterval;
            TapButton.onClick.Invoke();
        }
        timer -= Time.deltaTime;
    }

    public void SetON(bool toggle)
    {
        on = toggle;
    }
}
