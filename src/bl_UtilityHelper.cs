using System;
using System.Collections.Generic;
using EvmeTra.PlayerControls;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Helpers shared by the battle and the menus: clock and countdown formats, Unix timestamps (the
/// saved item states keep seconds, the tournaments milliseconds), the battle scene's managers,
/// scene loading and the cursor lock.
/// </summary>
public static class bl_UtilityHelper
{
    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>The battle scene's game manager; null outside a battle.</summary>
    public static bl_GameManager GetGameManager
    {
        get { return UnityEngine.Object.FindObjectOfType<bl_GameManager>(); }
    }

    /// <summary>The touch controls that the room menu shows during play; null outside a battle.</summary>
    public static PlayerControlsController PlayerControls
    {
        get
        {
            bl_GameManager gameManager = GetGameManager;
            bl_RoomMenu roomMenu = gameManager != null ? gameManager.GetComponent<bl_RoomMenu>() : null;
            if (roomMenu == null || roomMenu.PlayerControls == null)
            {
                return null;
            }
            return roomMenu.PlayerControls.GetComponentInChildren<PlayerControlsController>(true);
        }
    }

    /// <summary>The components T on the root objects of the active scene.</summary>
    public static List<T> GetRootGameObjects<T>() where T : Component
    {
        var list = new List<T>();
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            T component = root.GetComponent<T>();
            if (component != null)
            {
                list.Add(component);
            }
        }
        return list;
    }

    public static void LoadLevel(int buildIndex)
    {
        SceneManager.LoadScene(buildIndex);
    }

    public static void LoadLevel(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }

    /// <summary>Locks and hides the cursor during play, frees it in menus.</summary>
    public static void LockCursor(bool locked)
    {
        Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !locked;
    }

    /// <summary>"mm:ss", e.g. 3 and 5 give "03:05".</summary>
    public static string GetTimeFormat(float minutes, float seconds)
    {
        return string.Format("{0:00}:{1:00}", minutes, seconds);
    }

    /// <summary>"hh:mm:ss", e.g. 1, 2, 3 give "01:02:03".</summary>
    public static string GetTimeFormat(int hours, int minutes, int seconds)
    {
        return string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
    }

    /// <summary>A countdown as "hh:mm:ss" with the hours counted in full (30 h gives "30:00:00");
    /// a time already past gives "00:00:00".</summary>
    public static string GetTimeFormat(TimeSpan time)
    {
        if (time < TimeSpan.Zero)
        {
            time = TimeSpan.Zero;
        }
        return GetTimeFormat((int)time.TotalHours, time.Minutes, time.Seconds);
    }

    /// <summary>A longer countdown with its days, e.g. "2d 03:04:05"; under a day as "hh:mm:ss".</summary>
    public static string GetTimeFormatD(TimeSpan time)
    {
        if (time < TimeSpan.Zero)
        {
            time = TimeSpan.Zero;
        }
        string clock = GetTimeFormat(time.Hours, time.Minutes, time.Seconds);
        return time.Days > 0 ? time.Days + "d " + clock : clock;
    }

    /// <summary>Unix seconds (as the item states keep them) to a UTC date.</summary>
    public static DateTime GetDateTime(double timestamp)
    {
        return UnixEpoch.AddSeconds(timestamp);
    }

    /// <summary>Unix milliseconds (as the tournaments keep them) to a local date.</summary>
    public static DateTime GetDateTimeMS(double timestamp)
    {
        return UnixEpoch.AddMilliseconds(timestamp).ToLocalTime();
    }

    public static double GetUnixTimestamp(DateTime date)
    {
        return (date.ToUniversalTime() - UnixEpoch).TotalSeconds;
    }

    public static double GetUnixTimestampMS(DateTime date)
    {
        return (date.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
    }

    /// <summary>An icon name as the sprites are loaded by: without folders or file extension
    /// ("Icons/image_weapon_01.png" gives "image_weapon_01").</summary>
    public static string CheckIconFormat(string icon)
    {
        icon = icon.Substring(icon.LastIndexOf('/') + 1);
        int dot = icon.LastIndexOf('.');
        return dot > 0 ? icon.Substring(0, dot) : icon;
    }

    /// <summary>Damage per second over a whole magazine and its reload: a clip of 30 at 10 shots a
    /// second, reloaded in 2 s, with 20 damage gives 600 / 5 = 120.</summary>
    public static int CalcAttackRatio(int bulletsPerClip, float shotsPerSecond, float reloadTime, int damage)
    {
        float cycle = bulletsPerClip / Mathf.Max(shotsPerSecond, 0.001f) + Mathf.Max(reloadTime, 0f);
        return Mathf.RoundToInt(bulletsPerClip * damage / Mathf.Max(cycle, 0.001f));
    }

    /// <summary>An angle brought within -360..360 and clamped between min and max.</summary>
    public static float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360f) angle += 360f;
        if (angle > 360f) angle -= 360f;
        return Mathf.Clamp(angle, min, max);
    }
}
