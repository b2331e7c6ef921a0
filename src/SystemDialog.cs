/*
 * Base class for dialogs that coordinate through the event center. While enabled, it listens for
 * RequestSystemDialog events carrying a Type and opens when that Type equals its own runtime type.
 * Opening subscribes to the back button and OpenedSystemDialog, then announces itself, so any
 * other open dialog using the default handler closes. Closing removes those two subscriptions and
 * raises ClosedSystemDialog, and OnDisable removes all three.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public abstract class SystemDialog : MonoBehaviour
{

    protected CanvasGroup canvasGroup;

    protected void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    protected void OnEnable()
    {
        EventCenterExtension.AddObserver(this, EventNames.RequestSystemDialog, onRequested);
    }

    protected void OnDisable()
    {
        EventCenterExtension.RemoveObserver(this, EventNames.RequestSystemDialog, onRequested);
        EventCenterExtension.RemoveObserver(this, EventNames.BackButtonPressed, onBackButtonPressed);
        EventCenterExtension.RemoveObserver(this, EventNames.OpenedSystemDialog, onOpenedSystemDialog);
    }

    private void onRequested(object sender, object e)
    {
        // The event payload must be a System.Type, because the cast throws for any other object.
        if (((System.Type)e) == GetType())
        {
            OpenDialog();
        }
    }

    protected virtual void onOpenedSystemDialog(object sender, object e)
    {
        // The sender check keeps this dialog from closing itself when it receives its own
        // announcement raised in OpenDialog.
        if (sender != this)
        {
            CloseDialog();
        }
    }

    protected virtual void onBackButtonPressed(object sender, object e)
    {
        CloseDialog();
    }

    public virtual void OpenDialog()
    {
        EventCenterExtension.AddObserver(this, EventNames.BackButtonPressed, onBackButtonPressed);
        EventCenterExtension.AddObserver(this, EventNames.OpenedSystemDialog, onOpenedSystemDialog);
        EventCenterExtension.RaiseEvent(this, EventNames.OpenedSystemDialog);
    }

    public virtual void CloseDialog()
    {
        EventCenterExtension.RemoveObserver(this, EventNames.BackButtonPressed, onBackButtonPressed);
        EventCenterExtension.RemoveObserver(this, EventNames.OpenedSystemDialog, onOpenedSystemDialog);
        EventCenterExtension.RaiseEvent(this, EventNames.ClosedSystemDialog);
    }
}
