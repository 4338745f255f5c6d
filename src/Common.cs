/*
 * Gathers application-level helpers. Static lookups give the build version, the active scene's
 * name and the device identifier. A Facebook invite is handed to SocialManager, and a page is
 * opened in the browser. Local notifications are requested, scheduled and cancelled through
 * LocalNotifications. Awake keeps the first instance as Instance.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Application info, the device's notifications and the Facebook shortcuts.
/// </summary>
public class Common : MonoBehaviour
{
    public static Common Instance;
    public static int _TargetFPS = 30;

    public enum LibraryColours
    {
        Red,
        Orange,
        Yellow,
        Green,
        Blue,
        Purple,
        Pink,
    }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    #region Application
    public static string GetApplicationVersion()
    {
        return Application.version;
    }

    public static string GetScene()
    {
        return SceneManager.GetActiveScene().name;
    }

    public static string GetUserId()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }
    #endregion

    #region Facebook
    public void Facebook_InviteApp()
    {
        SocialManager.Instance.AppInvite();
    }

    public void Facebook_Like()
    {
        Application.OpenURL("https://www.facebook.com/PAGE_ID_PLACEHOLDER");
    }
    #endregion

    #region Notifications
    public void Notifications_Initiate()
    {
        Debug.Log("[Common] Notifications initiated");
        LocalNotifications.RequestAuthorization();
    }

    public void Notifications_SchedualLocal(string _title, string _body, TimeSpan _delay)
    {
        // The delay is added to DateTime.Now, the device's local time, so the notification fires
        // that long after this call.
        LocalNotifications.Schedule(_title, _body, DateTime.Now.Add(_delay));
    }

    public void Notifications_ClearLocal()
    {
        LocalNotifications.CancelAll();
    }
    #endregion
}
