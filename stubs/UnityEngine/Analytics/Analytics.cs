// Stands in for Unity Analytics (UnityEngine.Analytics): custom events are logged and kept in SentEvents.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics
    {
        public static List<KeyValuePair<string, Dictionary<string, object>>> SentEvents = new List<KeyValuePair<string, Dictionary<string, object>>>();

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Dictionary<string, object> data = eventData != null ? new Dictionary<string, object>(eventData) : new Dictionary<string, object>();
            SentEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(customEventName, data));
            Debug.Log("[Analytics] " + customEventName + " {" + string.Join(", ", data.Select(kv => kv.Key + "=" + kv.Value)) + "}");
            // The result is always Ok here, unlike Unity Analytics, which can report errors such
            // as NotInitialized or TooManyItems.
            return AnalyticsResult.Ok;
        }
    }
}
