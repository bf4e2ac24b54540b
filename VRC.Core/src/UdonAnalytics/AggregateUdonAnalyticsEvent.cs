/*
 * Collapses a batch of analytics events into one event. Its world, metric, position and timestamp
 * come from the first event, its Count is the batch size, and it keeps the whole batch in
 * AggregatedEvents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VRC.Core.UdonAnalytics;

public class AggregateUdonAnalyticsEvent : UdonAnalyticsEvent
{
    public IReadOnlyCollection<IUdonAnalyticsEvent> AggregatedEvents { get; }

    private AggregateUdonAnalyticsEvent(string worldId, string metricId, Vector3 position, DateTime timestamp, int count, IReadOnlyCollection<IUdonAnalyticsEvent> events)
        : base(worldId, metricId, position, timestamp, count)
    {
        AggregatedEvents = events;
    }

    public static AggregateUdonAnalyticsEvent AggregateEvents(IEnumerable<IUdonAnalyticsEvent> events)
    {
        // Materializing once avoids enumerating the source twice; a null or empty source raises
        // ArgumentException.
        IUdonAnalyticsEvent[] batch = events?.ToArray();
        if (batch == null || batch.Length == 0)
        {
            throw new ArgumentException("events");
        }
        IUdonAnalyticsEvent firstEvent = batch.First();
        return new AggregateUdonAnalyticsEvent(firstEvent.WorldId, firstEvent.MetricId, firstEvent.Position, firstEvent.Timestamp, batch.Length, batch);
    }
}
