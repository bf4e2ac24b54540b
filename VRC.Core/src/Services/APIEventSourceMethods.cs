/*
 * Maps each APIEventSource value to the relative calendar endpoint path that requests use for that
 * source.
 */
using System;

namespace VRC.Core.Services
{
    public static class APIEventSourceMethods
    {
        public static string GetEndpoint(this APIEventSource source)
        {
            return source switch
            {
                APIEventSource.Groups => "calendar",
                APIEventSource.Following => "calendar/following",
                APIEventSource.Featured => "calendar/featured",
                _ => throw new ArgumentOutOfRangeException(nameof(source), source, null)
            };
        }
    }
}
