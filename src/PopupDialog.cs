/*
 * Base for popups opened by a RequestPopup event that carries a Type. Each enabled popup compares
 * that Type with its own runtime type and opens on an exact match. OpenPopup and ClosePopup raise
 * OpenedPopup and ClosedPopup, which CurrencyBarHandler uses to track the open popup. The required
 * CanvasGroup is cached in Awake for subclasses.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public abstract class PopupDialog : MonoBehaviour
{
    protected CanvasGroup canvasGroup;

    protected void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    protected void OnEnable()
    {
        this.AddObserver(onRequested, EventNames.RequestPopup);
    }

    protected void OnDisable()
    {
        this.RemoveObserver(onRequested, EventNames.RequestPopup);
        // The back observer is dropped here too, so a popup disabled while open stops reacting to
        // back presses.
        this.RemoveObserver(onBackButtonPressed, EventNames.BackButtonPressed);
    }

    void onRequested(object sender, object e)
    {
        // Exact type match, so a request for a base type opens none of its subclasses; the
        // argument must be a System.Type.
        if ((System.Type)e == GetType())
        {
            OpenPopup();
        }
    }

    protected virtual void onBackButtonPressed(object sender, object e)
    {
        ClosePopup();
    }

    public virtual void OpenPopup()
    {
        // Adds the back-button observer on open; ClosePopup removes it, so back presses close
        // only a popup that is open.
        this.AddObserver(onBackButtonPressed, EventNames.BackButtonPressed);

        this.RaiseEvent(EventNames.OpenedPopup);
    }

    public virtual void ClosePopup()
    {
        this.RemoveObserver(onBackButtonPressed, EventNames.BackButtonPressed);

        this.RaiseEvent(EventNames.ClosedPopup);
    }
}
