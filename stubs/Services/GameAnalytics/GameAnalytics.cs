// Plain stand-in for the GameAnalytics SDK (GameAnalyticsSDK): events are recorded in
// AnalyticsHost.Events and printed with Debug.Log; nothing is sent.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAErrorSeverity
    {
        Info = 2
    }

    public static class GameAnalytics
    {
        public static void NewDesignEvent(string eventName, float eventValue)
        {
            AnalyticsHost.Record("Design|" + eventName + "|" + eventValue.ToString(CultureInfo.InvariantCulture));
        }

        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId,
            string cartType, string receipt, string signature)
        {
            AnalyticsHost.Record(string.Join("|", "Business", currency, amount.ToString(CultureInfo.InvariantCulture),
                itemType, itemId, cartType, receipt, signature));
        }

        public static void NewErrorEvent(GAErrorSeverity severity, string message)
        {
            AnalyticsHost.Record("Error|" + severity + "|" + message);
        }
    }

    // Host/test side of the GameAnalytics stand-in (not part of the real SDK). Each event is one
    // line, fields joined by '|': "Design|name|value",
    // "Business|currency|amount|itemType|itemId|cartType|receipt|signature", "Error|severity|message".
    public static class AnalyticsHost
    {
        static readonly List<string> events = new List<string>();

        static AnalyticsHost()
        {
            EngineHost.ResetHook += events.Clear;
        }

        public static IReadOnlyList<string> Events => events;

        internal static void Record(string line)
        {
            events.Add(line);
            Debug.Log("GameAnalytics: " + line);
        }
    }
}
