// Stands in for one event as the analytics service receives it: kept by AnalyticsInterface for the host to read.
using System.Collections.Generic;

namespace VRC.SDKBase
{
    public sealed class AnalyticsEvent
    {
        public string Name { get; }
        public IReadOnlyDictionary<string, object> Properties { get; }
        public AnalyticsEventOptions Options { get; }
        public string UserId { get; }

        internal AnalyticsEvent(string name, IReadOnlyDictionary<string, object> properties, AnalyticsEventOptions options, string userId)
        {
            Name = name;
            Properties = properties;
            Options = options;
            UserId = userId;
        }
    }
}
