namespace VRC.Core.Services
{
    /// <summary>
    /// Which calendar events are listed; APIEventSourceMethods.GetEndpoint gives each one's path.
    /// </summary>
    public enum APIEventSource
    {
        Groups,
        Following,
        Featured
    }
}
