/*
 * Keeps a hint finger hidden, then shows it (alpha 1) once canShowFinger is true and more than
 * TimerLength seconds have passed since initTapFinger reset the timer.
 */
using UnityEngine;

public class TapFingerHandler : MonoBehaviour {
    public bool canShowFinger;
    public float TimerLength = 6f;
    bool resetFingerAnimation;
    float timer=0;

    public void initTapFinger(bool showFinger)
    {
        canShowFinger = showFinger;
        timer = 0;
        resetFingerAnimation = true;
    }

    void Update()
    {
        timer += Time.deltaTime;
        if (canShowFinger && timer>TimerLength)
        {
            gameObject.GetComponent<CanvasGroup>().alpha = 1;
            if (resetFingerAnimation)
            {
                // Cleared so Rebind restarts the animation only once per initTapFinger call, not
                // every visible frame.
                resetFingerAnimation = false;
                gameObject.GetComponent<Animator>().Rebind();
            }
        }
        else gameObject.GetComponent<CanvasGroup>().alpha = 0;
    }
}
