namespace VRC.Core
{
    /// <summary>
    /// Holds the one remote config; it stays empty until the host calls Init on it.
    /// </summary>
    public static class ConfigManager
    {
        public static RemoteConfig RemoteConfig { get; } = new RemoteConfig();
    }
}
