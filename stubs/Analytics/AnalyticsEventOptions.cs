// Stands in for the analytics service's event options: whether an event counts toward the user's session.
namespace VRC.SDKBase
{
    public enum AnalyticsEventOptions
    {
        None,
        MarkOutOfSession
    }
}
