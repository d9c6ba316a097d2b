// Stand-in for UnityEngine.RemoteSettings: the values the remote config service would send are
// kept in memory (StandIn.RemoteConfig.Values, which a test or the player sets); Publish raises
// Updated on a later frame, as a fetch from the service would.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class RemoteSettings
    {
        public static event Action Updated;

        static RemoteSettings() { Engine.ResetHook += () => Updated = null; }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return (int)Read(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue) { return (float)Read(key, defaultValue); }

        private static double Read(string key, double defaultValue)
        {
            object v;
            if (!RemoteConfig.Values.TryGetValue(key, out v) || v == null) return defaultValue;
            try { return Convert.ToDouble(v, System.Globalization.CultureInfo.InvariantCulture); }
            catch (FormatException) { return defaultValue; }
        }

        internal static void Raise()
        {
            var h = Updated;
            if (h != null) h();
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>The remote config service: its values, and the fetch that tells the code.</summary>
    public static class RemoteConfig
    {
        public static readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        static RemoteConfig() { Engine.ResetHook += Values.Clear; }

        /// <summary>The code sees the values as fetched: RemoteSettings.Updated on a later frame.</summary>
        public static void Publish() { Engine.Post(RemoteSettings.Raise); }
    }
}
