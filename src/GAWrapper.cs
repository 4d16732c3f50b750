using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Analytics events: timed events (Start, then End or Fail) and one-off markers. This build sends
/// them to no service; each event is written to the log with its duration.
/// </summary>
public static class GAWrapper
{
    static readonly Dictionary<string, DateTime> started = new Dictionary<string, DateTime>();

    static string Key(string eventName, string label) => label == null ? eventName : eventName + ":" + label;

    public static void Start(string eventName, string label = null)
    {
        started[Key(eventName, label)] = DateTime.Now;
        Debug.Log("GA start " + Key(eventName, label));
    }

    /// <summary>
    /// Ends the timed event and logs how long it ran; an event never started logs no duration.
    /// </summary>
    public static void End(string eventName)
    {
        Finish("end", eventName, null, null);
    }

    [Obsolete]
    public static void End(string eventName, string label)
    {
        Finish("end", eventName, label, null);
    }

    public static void Fail(string eventName, string reason)
    {
        Finish("fail", eventName, null, reason);
    }

    public static void Marker(string eventName, string label)
    {
        Debug.Log("GA marker " + Key(eventName, label));
    }

    static void Finish(string what, string eventName, string label, string reason)
    {
        string key = Key(eventName, label);
        string duration = string.Empty;
        if (started.TryGetValue(key, out DateTime start))
        {
            started.Remove(key);
            duration = " after " + (DateTime.Now - start).TotalSeconds.ToString("0.00") + "s";
        }
        Debug.Log("GA " + what + " " + key + duration + (reason != null ? " (" + reason + ")" : string.Empty));
    }
}
