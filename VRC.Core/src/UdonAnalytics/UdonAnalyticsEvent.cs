/*
 * Immutable analytics event holding world and metric identifiers, a position, a timestamp and a
 * count; CreateEvent builds one and ToAPIEvent turns it into a BestHTTP JSON token dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Token = BestHTTP.JSON.Json.Token;

namespace VRC.Core.UdonAnalytics;

public class UdonAnalyticsEvent : IUdonAnalyticsEvent
{
    public string WorldId { get; }

    public string MetricId { get; }

    public Vector3 Position { get; }

    public DateTime Timestamp { get; }

    public int Count { get; }

    public static UdonAnalyticsEvent CreateEvent(string worldId, string metricId, Vector3 position, DateTime timestamp)
    {
        return new UdonAnalyticsEvent(worldId, metricId, position, timestamp);
    }

    /// <summary>
    /// Protected so subclasses can set Count; CreateEvent always uses the default of 1.
    /// </summary>
    protected UdonAnalyticsEvent(string worldId, string metricId, Vector3 position, DateTime timestamp, int count = 1)
    {
        WorldId = worldId;
        MetricId = metricId;
        Position = position;
        Timestamp = timestamp;
        Count = count;
    }

    public Dictionary<string, BestHTTP.JSON.Json.Token> ToAPIEvent()
    {
        // Coordinates use invariant culture, so 1.5 is written as "1.5" rather than "1,5" in any
        // locale.
        Dictionary<string, Token> position = new Dictionary<string, Token>
        {
            ["x"] = Position.x.ToString(CultureInfo.InvariantCulture),
            ["y"] = Position.y.ToString(CultureInfo.InvariantCulture),
            ["z"] = Position.z.ToString(CultureInfo.InvariantCulture)
        };
        // Count is sent as a double, and the timestamp uses the round-trip "O" format, which keeps
        // fractional seconds and the DateTime kind.
        return new Dictionary<string, Token>
        {
            ["worldId"] = WorldId,
            ["metricId"] = MetricId,
            ["count"] = (double)Count,
            ["timestamp"] = Timestamp.ToString("O"),
            ["position"] = Token.FromObject(in position)
        };
    }
}
