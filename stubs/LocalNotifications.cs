// Stand-in for the device's local notifications: keeps what is scheduled (title, text, when) and
// clears it.
using System;
using System.Collections.Generic;

public static class LocalNotifications
{
    public class Notification
    {
        public string title, text;
        public DateTime fireTime;
    }

    public static bool authorized { get; private set; }
    public static readonly List<Notification> scheduled = new List<Notification>();

    public static void RequestAuthorization() { authorized = true; }

    public static void Schedule(string title, string text, DateTime fireTime)
    {
        scheduled.Add(new Notification { title = title, text = text, fireTime = fireTime });
        UnityEngine.Debug.Log("[Notifications] " + title + " at " + fireTime);
    }

    public static void CancelAll() { scheduled.Clear(); }

    internal static void Reset() { authorized = false; scheduled.Clear(); }
}
