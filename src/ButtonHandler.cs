/*
 * Adds a grow-and-shrink scale pulse to a button and fires buttonClickEvent only when the pulse
 * ends, so listeners on that event run after the animation rather than on the raw click.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// This script is for adding extra animation for button click
public class ButtonHandler : MonoBehaviour
{
    public GameObject buttonObj;
    Button button;
    public UnityEngine.Events.UnityEvent buttonClickEvent;

    private bool isPlaying = false;
    private float buttonAnimationSpeed = 0.1f;
    private float buttonAnimationScale = 0.2f;

    // Use this for initialization
    void Start()
    {
        // With no target object assigned, this GameObject's own Button is used and becomes the
        // object that pulses.
        if (buttonObj != null)
        {
            button = buttonObj.GetComponent<Button>();
        }
        else
        {
            button = this.GetComponent<Button>();
            buttonObj = this.gameObject;
        }

        button.onClick.AddListener(
            () =>
            {
                // A click during a running pulse starts no new tween; isPlaying is cleared only in
                // onAnimationComplete, which also fires the event.
                if (!isPlaying)
                {
                    // Grows by 0.2 in 0.1 s, then shrinks by 0.2 from the enlarged scale in 0.05
                    // s, e.g. 1 to 1.2 and back to 1; both axes take localScale.x.
                    buttonObj.transform.DOScale(new Vector2(buttonObj.transform.localScale.x + buttonAnimationScale, buttonObj.transform.localScale.x + buttonAnimationScale), buttonAnimationSpeed).OnComplete(() =>
                    {
                        buttonObj.transform.DOScale(new Vector2(buttonObj.transform.localScale.x - buttonAnimationScale, buttonObj.transform.localScale.x - buttonAnimationScale), buttonAnimationSpeed / 2).OnComplete(() =>
                        {
                            onAnimationComplete();
                        });
                    });
                }
                isPlaying = true;
            }
        );
    }




    void onAnimationComplete()
    {
        isPlaying = false;
        buttonClickEvent.Invoke();
    }


}
