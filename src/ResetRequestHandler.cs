using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Device resets asked for by the server. Each sign-in queues a query (GET device_reset); a reply
/// naming a notification and reset types is carried out here and confirmed to the server (PUT
/// device_reset), so each device resets once per notification.
/// </summary>
public static class ResetRequestHandler
{
    [Flags]
    public enum ResetTypes
    {
        none = 0,
        progress = 1,  // wipe saved progress on this device
        logout = 2     // sign the player out
    }

    public static bool checkingReset = false;

    static bool needReset = false;
    static string notificationId;
    static ResetTypes requested = ResetTypes.none;
    static ResetTypes toConfirm = ResetTypes.none;

    /// <summary>
    /// Set true when a reply asks for a reset; set false when the reply says there is none, which
    /// also ends the check.
    /// </summary>
    public static bool needToDoAReset
    {
        get => needReset;
        set
        {
            needReset = value;
            if (!value)
            {
                checkingReset = false;
            }
        }
    }

    public static void Reset_CheckForReset()
    {
        if (GeneralData.DontAccessInternet())
        {
            return;
        }
        checkingReset = true;
        needReset = false;
        ServerDataSender.AddResetQuery();
    }

    /// <summary>
    /// Reads { "notification_id": "...", "reset": ["progress", "logout"] } (reset may also be a
    /// single string). Unknown type names are ignored. True when there is something to reset.
    /// </summary>
    public static bool ResetRequest_DecodePayload(string json)
    {
        requested = ResetTypes.none;
        try
        {
            JObject payload = JObject.Parse(json);
            notificationId = (string)payload["notification_id"];
            JToken reset = payload["reset"];
            IEnumerable<JToken> names = reset is JArray array ? array : new JToken[] { reset };
            foreach (JToken name in names)
            {
                if (name != null && Enum.TryParse((string)name, true, out ResetTypes type))
                {
                    requested |= type;
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("ResetRequest_DecodePayload " + ex.Message);
            return false;
        }
        return requested != ResetTypes.none && !string.IsNullOrEmpty(notificationId);
    }

    /// <summary>
    /// A logout reset signs the player out at once, before anything else is loaded.
    /// </summary>
    public static void ResetRequest_Check_Logout()
    {
        if ((requested & ResetTypes.logout) != 0)
        {
            GeneralData.Instance.ResetLogin();   // also ends a silent sign-in with kept credentials
            GeneralData.KeepLoggedIn = false;
        }
    }

    /// <summary>
    /// Carries out a requested reset once the reply is in, then queues its confirmation.
    /// </summary>
    public static void CheckForReset()
    {
        if (!needReset)
        {
            return;
        }
        if ((requested & ResetTypes.progress) != 0)
        {
            GeneralData.Delete_SavePersistentGameData();
            GeneralData.ResetPlayerSession();
            ScoreSystem.ForceScoreAfterLoad(0);
        }
        toConfirm |= requested;
        requested = ResetTypes.none;
        needToDoAReset = false;
        ResetRequest_SendAllConfirmations();
    }

    public static void ResetRequest_SendAllConfirmations()
    {
        if (toConfirm != ResetTypes.none && !string.IsNullOrEmpty(notificationId))
        {
            ServerDataSender.AddReset_Confirm(notificationId, toConfirm);
            toConfirm = ResetTypes.none;
        }
    }

    /// <summary>
    /// The confirmed types as quoted names, e.g. "progress", "logout".
    /// </summary>
    public static string ResetRequest_ResetTypesToString(ResetTypes types)
    {
        List<string> names = new List<string>();
        foreach (ResetTypes type in new[] { ResetTypes.progress, ResetTypes.logout })
        {
            if ((types & type) != 0)
            {
                names.Add("\"" + type + "\"");
            }
        }
        return string.Join(", ", names);
    }
}
