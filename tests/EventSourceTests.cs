/*
 * Checks that each APIEventSource value maps to its calendar endpoint and that a value outside the
 * enum throws.
 */
using System;
using VRC.Core.Services;
using Xunit;

namespace Security.Tests
{
    public class EventSourceTests
    {
        [Fact]
        public void EachCalendarSourceHasItsOwnEndpointAndAnUnknownOneThrows()
        {
            Assert.Equal("calendar", APIEventSource.Groups.GetEndpoint());
            Assert.Equal("calendar/following", APIEventSource.Following.GetEndpoint());
            Assert.Equal("calendar/featured", APIEventSource.Featured.GetEndpoint());
            // C# allows casting 99 to the enum even though it names no member, which is how the
            // throwing branch is reached.
            Assert.Throws<ArgumentOutOfRangeException>(() => ((APIEventSource)99).GetEndpoint());
        }
    }
}
