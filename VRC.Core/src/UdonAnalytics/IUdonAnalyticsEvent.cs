/*
 * One analytics event: its world and metric ids, a position, and when it happened.
 */
using System;
using UnityEngine;

namespace VRC.Core.UdonAnalytics;

public interface IUdonAnalyticsEvent
{
    string WorldId { get; }

    string MetricId { get; }

    Vector3 Position { get; }

    DateTime Timestamp { get; }
}
