/*
 * Names the events passed through EventCenter and gives every object shorthand methods for using
 * it. The strings are grouped by a prefix before the dot, such as Control, Popup or Currency.
 * Observers and raisers must use the identical value, since EventCenter matches names by exact
 * string key. The extension methods forward to the shared instance. RaiseEvent sends the calling
 * object as the sender, while AddObserver and RemoveObserver ignore the calling object, so the
 * handler delegate alone identifies the observer.
 */
using System;

public static class EventNames {
    //Control
    public static readonly string BackButtonPressed = "Control.BackPressed";

    public static readonly string GamePaused = "Control.GamePaused";
    public static readonly string GameUnpaused = "Control.GameUnPaused";
    public static readonly string LoadingEntered = "Control.LoadingEntered";
    public static readonly string LoadingExited = "Control.LoadingExited";

    //Popups
    public static readonly string OpenedSystemDialog = "SystemDialog.Opened";
    public static readonly string ClosedSystemDialog = "SystemDialog.Closed";
    public static readonly string RequestSystemDialog = "SystemDialog.RequestDialog";
    public static readonly string UserNotRatedApp = "SystemDialog.UserNotRatedApp";

    public static readonly string OpenedPopup = "Popup.Opened";
    public static readonly string ClosedPopup = "Popup.Closed";
    public static readonly string RequestPopup = "Popup.Request";

    //Server manager
    public static readonly string AssetBundleDownloaded = "AssetBundle.Downloaded";
    public static readonly string AssetBundleDownloading = "AssetBundle.Downloading";
    public static readonly string AssetBundleDownloadError = "AssetBundle.DownloadError";

    public static readonly string IAPStoreInited = "IAPStore.Inited";
    public static readonly string IAPPurchaseStart = "IAPStore.PurchaseStart";
    public static readonly string IAPPurchaseEnd = "IAPStore.PurchaseEnd";

    //Comic scene(BookShelfScene folder in Unity)
    public static readonly string BookShelfDataLoaded = "BookShelf.DataLoaded";

    public static readonly string BookShelfBookSelected = "BookShelf.BookSelected";
    public static readonly string BookShelfPlayRequested = "BookShelf.PlayRequested";

    public static readonly string NotEnoughKey = "Currency.NotEnoughKey";
    public static readonly string NotEnoughGem = "Currency.NotEnoughGem";
    public static readonly string CurrencyValueUpdated = "Currency.Updated";
}

public static class EventCenterExtension {
    /// <summary>
    /// Observers that passed this same object as observableObject receive the event, and so do
    /// those listening to any sender.
    /// </summary>
    public static void RaiseEvent(this object obj, string eventName, object parameter = null) {
        EventCenter.instance.RaiseEvent(eventName, obj, parameter);
    }

    /// <summary>
    /// obj is not stored; pass the object to watch as observableObject, or leave it null to hear
    /// every sender.
    /// </summary>
    public static void AddObserver(this object obj, string eventName, Action<object, object> handle, object observableObject = null) {
        EventCenter.instance.AddObserver(eventName, handle, observableObject);
    }

    /// <summary>
    /// Needs an equal delegate and the same observableObject that were used when adding, or nothing
    /// is removed.
    /// </summary>
    public static void RemoveObserver(this object obj, string eventName, Action<object, object> handle, object observableObject = null) {
        EventCenter.instance.RemoveObserver(eventName, handle, observableObject);
    }

    /// <summary>
    /// Same as AddObserver above, for callers that pass the handler before the event name.
    /// </summary>
    public static void AddObserver(this object obj, Action<object, object> handle, string eventName, object observableObject = null) {
        EventCenter.instance.AddObserver(eventName, handle, observableObject);
    }

    /// <summary>
    /// Works like RemoveObserver above, with the handler passed before the event name.
    /// </summary>
    public static void RemoveObserver(this object obj, Action<object, object> handle, string eventName, object observableObject = null) {
        EventCenter.instance.RemoveObserver(eventName, handle, observableObject);
    }
}
