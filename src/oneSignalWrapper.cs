/*
 * Sets up OneSignal push notifications on Start, with the automatic permission prompt turned off
 * and in-focus notifications shown as notifications. It then logs the permission and subscription
 * state. Received and opened notifications are only logged. HaveAskedForPermision refreshes the
 * cached static status and reports whether the user has been prompted.
 */
using UnityEngine;

public class oneSignalWrapper : MonoBehaviour
{
  string oneSignalKey = "ONESIGNAL_APP_ID";
  string googleSenderID = "GOOGLE_SENDER_ID";

  /// <summary>
  /// Shared cache filled by GetCurrentStatus. It is null until that method has run.
  /// </summary>
  static OSPermissionSubscriptionState status;

  void Start()
  {
    // The handlers and settings are chained onto StartInit and take effect with EndInit.
    OneSignal.StartInit(oneSignalKey, googleSenderID)
             .HandleNotificationReceived(HandleNotification)
             .HandleNotificationOpened(HandleNotificationOpened)
             .Settings(new System.Collections.Generic.Dictionary<string, bool>() { { "kOSSettingsAutoPrompt", false } })
             .EndInit();

    OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;

    // Get the current state of the notification system
    OSPermissionSubscriptionState currentStatus = OneSignal.GetPermissionSubscriptionState();

    Debug.Log("status.permissionStatus.hasPrompted " + currentStatus.permissionStatus.hasPrompted);
    Debug.Log("status.permissionStatus.status " + currentStatus.permissionStatus.status);
    Debug.Log("status.subscriptionStatus.subscribed " + currentStatus.subscriptionStatus.subscribed);
    Debug.Log("status.subscriptionStatus.userSubscriptionSetting " + currentStatus.subscriptionStatus.userSubscriptionSetting);
    Debug.Log("status.subscriptionStatus.userId " + currentStatus.subscriptionStatus.userId);
  }

  /// <summary>
  /// Runs for each received notification and only logs its title and a warning.
  /// </summary>
  static void HandleNotification(OSNotification notification)
  {
    Debug.Log("OneSignal Says " + notification.ToString() + " : " + notification.payload.title);

    Debug.LogWarning("OneSignal code required");
  }

  static void HandleNotificationOpened(OSNotificationOpenedResult result)
  {
    Debug.LogWarning("HandleNotificationOpened : " + result.ToString());
  }

  public static void GetCurrentStatus()
  {
    // Get the current state of the notification system
    status = OneSignal.GetPermissionSubscriptionState();

    Debug.Log("status.permissionStatus.hasPrompted " + status.permissionStatus.hasPrompted);
    Debug.Log("status.permissionStatus.status " + status.permissionStatus.status);
    Debug.Log("status.subscriptionStatus.subscribed " + status.subscriptionStatus.subscribed);
    Debug.Log("status.subscriptionStatus.userSubscriptionSetting " + status.subscriptionStatus.userSubscriptionSetting);
    Debug.Log("status.subscriptionStatus.userId " + status.subscriptionStatus.userId);
  }

  /// <summary>
  /// Queries fresh state first, so the answer reflects the current permission prompt status.
  /// </summary>
  public static bool HaveAskedForPermision()
  {
    GetCurrentStatus();
    return status.permissionStatus.hasPrompted;
  }
}
