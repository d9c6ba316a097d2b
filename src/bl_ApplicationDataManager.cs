/*
 * Reads frame timing and the running platform from Unity on every access; nothing is cached.
 */
using UnityEngine;

public static class bl_ApplicationDataManager
{
    public static string FrameRate
    {
        get
        {
            // The smoothed frame time in milliseconds is clamped to at least 1 to avoid dividing
            // by zero, so 0.016 s gives 16 ms and "62 (16ms)".
            int frameTime = Mathf.Max(Mathf.RoundToInt(Time.smoothDeltaTime * 1000), 1);
            return string.Format("{0} ({1}ms)", 1000 / frameTime, frameTime);
        }
    }

    public static bool IsDesktop
    {
        get
        {
            // The editor and all other platforms count as neither desktop nor mobile.
            return Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsPlayer;
        }
    }

    public static bool IsMobile
    {
        get
        {
            return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
        }
    }
}
