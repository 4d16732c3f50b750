// Stands in for the OneSignal push-notification SDK (global namespace). A plain stand-in: no push is
// registered or received. EndInit makes up a user id and reports the device subscribed.
using System;
using System.Collections.Generic;

public static class OneSignal
{
    public enum OSInFocusDisplayOption { None, InAppAlert, Notification }

    public delegate void NotificationReceived(OSNotification notification);
    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public static OSInFocusDisplayOption inFocusDisplayType = OSInFocusDisplayOption.InAppAlert;
    static UnityBuilder builder;
    static string userId;

    public class UnityBuilder
    {
        internal string appID, googleProjectNumber;
        internal NotificationReceived received;
        internal NotificationOpened opened;
        internal Dictionary<string, bool> settings = new Dictionary<string, bool>();

        public UnityBuilder HandleNotificationReceived(NotificationReceived handler) { received = handler; return this; }
        public UnityBuilder HandleNotificationOpened(NotificationOpened handler) { opened = handler; return this; }
        public UnityBuilder Settings(Dictionary<string, bool> inSettings) { settings = inSettings; return this; }
        public void EndInit() { builder = this; userId = userId ?? Guid.NewGuid().ToString(); }
    }

    public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
        => new UnityBuilder { appID = appID, googleProjectNumber = googleProjectNumber };

    public static OSPermissionSubscriptionState GetPermissionSubscriptionState()
    {
        bool started = builder != null;
        // Once EndInit has run, prompting counts as done and permission as granted whenever
        // kOSSettingsAutoPrompt is missing or true, while the real SDK reports what the user
        // answered. pushToken is always left null.
        bool prompted = started && (!builder.settings.TryGetValue("kOSSettingsAutoPrompt", out bool auto) || auto);
        return new OSPermissionSubscriptionState
        {
            permissionStatus = new OSPermissionState { hasPrompted = prompted, status = prompted ? OSNotificationPermission.Authorized : OSNotificationPermission.NotDetermined },
            subscriptionStatus = new OSSubscriptionState { subscribed = started, userSubscriptionSetting = true, userId = started ? userId : null }
        };
    }
}

public enum OSNotificationPermission { NotDetermined, Denied, Authorized }

public class OSPermissionState { public bool hasPrompted; public OSNotificationPermission status; }

public class OSSubscriptionState { public bool subscribed, userSubscriptionSetting; public string userId, pushToken; }

public class OSPermissionSubscriptionState { public OSPermissionState permissionStatus; public OSSubscriptionState subscriptionStatus; }

public class OSNotificationPayload { public string notificationID, title, body; }

public class OSNotification { public OSNotificationPayload payload = new OSNotificationPayload(); }

public class OSNotificationOpenedResult { public OSNotification notification = new OSNotification(); }
