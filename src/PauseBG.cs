/*
 * Shows a background by fading its CanvasGroup in on the game-paused event and out on the
 * game-unpaused event, listening for both only while enabled; Awake starts it transparent and
 * click-through.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(CanvasGroup))]
public class PauseBG : MonoBehaviour {

    CanvasGroup canvasGroup;

    public float animationLength = 0.4f;

    void Awake()
    {
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        canvasGroup.blocksRaycasts = false;
        canvasGroup.alpha = 0;
    }


    void OnEnable()
    {
        this.AddObserver(EventNames.GamePaused, onGamePaused);
        this.AddObserver(EventNames.GameUnpaused, onGameUnpaused);
    }

    void OnDisable()
    {
        this.RemoveObserver(EventNames.GamePaused, onGamePaused);
        this.RemoveObserver(EventNames.GameUnpaused, onGameUnpaused);
    }

    void onGameUnpaused(object sender, object e)
    {
        canvasGroup.interactable = false;
        // Killing the running fade drops its completion callback, so an unfinished fade-in cannot
        // turn interaction back on.
        canvasGroup.DOKill();
        canvasGroup.DOFade(0, animationLength).OnComplete(()=> {
            canvasGroup.blocksRaycasts = false;
        });
    }

    public void onClick()
    {
        CurrencyBarHandler.GetInstance().homeBtn();
    }

    void onGamePaused(object sender, object e)
    {
        canvasGroup.DOKill();
        // Raycasts are blocked before the fade so clicks stop reaching what lies beneath, while
        // interaction waits until the fade-in has finished.
        canvasGroup.blocksRaycasts = true;
        canvasGroup.DOFade(1, animationLength).OnComplete(() => {
            canvasGroup.interactable = true;
        });
    }
}
