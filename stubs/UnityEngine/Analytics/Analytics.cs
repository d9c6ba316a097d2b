// Stand-in for UnityEngine.Analytics (Analytics.CustomEvent, AnalyticsResult): nothing is sent;
// each event is recorded in StandIn.AnalyticsLog, where a test reads it, and is accepted.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName) { return CustomEvent(customEventName, null); }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName)) return AnalyticsResult.InvalidData;
            var data = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);
            AnalyticsLog.Events.Add(new KeyValuePair<string, Dictionary<string, object>>(customEventName, data));
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>The custom events the code sent, in order: name and data.</summary>
    public static class AnalyticsLog
    {
        public static readonly List<KeyValuePair<string, Dictionary<string, object>>> Events = new List<KeyValuePair<string, Dictionary<string, object>>>();

        static AnalyticsLog() { Engine.ResetHook += Events.Clear; }
    }
}
