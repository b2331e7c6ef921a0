/*
 * Fades a CanvasGroup panel in for choosing a language and out after a pick, blocking input while
 * either fade runs. Open stores the callback, and Confirm passes the chosen language string to it.
 */
using System;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class LanguageSelect : MonoBehaviour
{
    private CanvasGroup canvasGroup;
    private Action<string> callback;

    private void Awake()
    {
        if (canvasGroup==null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }
    }

    public void Open(Action<string> callback)
    {
        canvasGroup.DOKill();
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.DOFade(1f,0.4f).OnComplete(()=>
        {
            canvasGroup.interactable=true;
            canvasGroup.blocksRaycasts=true;
        });
        this.callback=callback;
    }

    public void Confirm(string SelectedLanguage)
    {
        canvasGroup.interactable=false;
        canvasGroup.blocksRaycasts=false;
        // The callback runs only after the fade-out completes; if Open was never called, nothing
        // is called.
        canvasGroup.DOFade(0f,0.4f).OnComplete(()=>
        {
            if (callback!=null)
            {
                callback(SelectedLanguage);
            }
        });
    }
}
