// Stands in for the analytics service: keeps what it is sent (key, user, properties, events) and prints each event to the console.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VRC.SDKBase
{
    public static class AnalyticsInterface
    {
        private static readonly object Gate = new object();
        private static readonly List<AnalyticsEvent> Sent = new List<AnalyticsEvent>();
        private static Dictionary<string, object> userProperties = new Dictionary<string, object>();

        public static string ApiKey { get; private set; }
        public static bool TrackSessions { get; private set; }
        public static string UserId { get; private set; }

        /// <summary>
        /// Every event sent so far, oldest first.
        /// </summary>
        public static IReadOnlyList<AnalyticsEvent> SentEvents
        {
            get { lock (Gate) return Sent.ToArray(); }
        }

        public static void Initialize(string apiKey, bool trackSessions)
        {
            lock (Gate)
            {
                ApiKey = apiKey;
                TrackSessions = trackSessions;
            }
        }

        public static void SetUserId(string userId)
        {
            lock (Gate) UserId = userId;
        }

        /// <summary>
        /// Without merge the given properties replace the kept ones, and null clears them; with
        /// merge they are written over the kept ones.
        /// </summary>
        public static void SetUserProperties(Dictionary<string, object> properties, bool merge)
        {
            lock (Gate)
            {
                if (!merge) userProperties = new Dictionary<string, object>();
                if (properties == null) return;
                foreach (var pair in properties) userProperties[pair.Key] = pair.Value;
            }
        }

        public static void Send(string eventName, Dictionary<string, object> eventProperties = null, AnalyticsEventOptions eventOptions = AnalyticsEventOptions.None)
        {
            var properties = eventProperties == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventProperties);
            AnalyticsEvent sent;
            lock (Gate)
            {
                sent = new AnalyticsEvent(eventName, properties, eventOptions, UserId);
                Sent.Add(sent);
            }

            Console.WriteLine("[analytics] " + eventName + " (" + eventOptions + ", user " + (sent.UserId ?? "none") + ") "
                              + string.Join(", ", properties.Select(p => p.Key + "=" + Format(p.Value))));
        }

        private static string Format(object value)
        {
            if (value is string || value is not IEnumerable items) return value?.ToString() ?? "null";
            return "[" + string.Join(", ", items.Cast<object>().Select(Format)) + "]";
        }
    }
}
