// Stand-in for UnityEngine's device and display answers: Screen, Resolution, SleepTimeout and
// SystemInfo. The device is a mid-range Android phone held in landscape (a 1920x1080 display at
// 420 dpi); what the code sets (resolution, sleep timeout) is kept until the engine resets.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Screen
    {
        private static readonly Resolution Native = new Resolution { width = 1920, height = 1080 };
        private static int _width = Native.width, _height = Native.height;

        static Screen()
        {
            Engine.ResetHook += () =>
            {
                _width = Native.width;
                _height = Native.height;
                sleepTimeout = SleepTimeout.SystemSetting;
            };
        }

        public static int width { get { return _width; } }
        public static int height { get { return _height; } }
        public static float dpi { get { return 420f; } }
        public static Resolution currentResolution { get { return Native; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            _width = width;
            _height = height;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "samsung SM-A515F"; } }
        public static string operatingSystem { get { return "Android OS 11 / API-30 (RP1A.200720.012/A515FXXU4DUB1)"; } }
        public static int processorFrequency { get { return 2310; } }
        public static int graphicsMemorySize { get { return 1024; } }

        /// <summary>One id per device: the device here is its data folder, so each folder (each
        /// test's temporary one) is a device of its own.</summary>
        public static string deviceUniqueIdentifier
        {
            get { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Engine.PersistentDataPath ?? string.Empty))).ToLowerInvariant(); }
        }
    }
}
