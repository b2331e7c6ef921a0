// Stand-in for the OneSignal push SDK (not its code): set-up calls are accepted and logged; no
// notification ever arrives, so the handlers are never called.
using UnityEngine;

public static class OneSignal
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public delegate void NotificationReceived(OSNotification notification);

    public enum OSInFocusDisplayOption { InAppAlert, Notification }

    private static OSInFocusDisplayOption displayType = OSInFocusDisplayOption.InAppAlert;

    public static OSInFocusDisplayOption inFocusDisplayType
    {
        get => displayType;
        set { displayType = value; Debug.Log("[OneSignal] inFocusDisplayType " + value); }
    }

    public static UnityBuilder StartInit(string appId)
    {
        Debug.Log("[OneSignal] StartInit " + appId);
        return new UnityBuilder();
    }

    public class UnityBuilder
    {
        internal UnityBuilder() { }

        /// <summary>
        /// The handler is dropped here, while the real OneSignal builder keeps it and calls it when
        /// a notification is opened.
        /// </summary>
        public UnityBuilder HandleNotificationOpened(NotificationOpened handler) => this;

        public UnityBuilder HandleNotificationReceived(NotificationReceived handler) => this;

        public void EndInit() => Debug.Log("[OneSignal] EndInit");
    }
}

public class OSNotificationOpenedResult
{
}

public class OSNotification
{
    public OSNotificationPayload payload;
    public OneSignal.OSInFocusDisplayOption displayType;
}

public class OSNotificationPayload
{
    public string body;
}
