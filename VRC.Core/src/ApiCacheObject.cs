namespace VRC.Core
{
    /// <summary>
    /// Anything ApiCache can hold: it says whether it wants caching, for how long, and carries the
    /// expiry the cache gives it.
    /// </summary>
    public interface ApiCacheObject
    {
        bool ShouldCache();

        /// <summary>
        /// Seconds the object stays valid in the cache.
        /// </summary>
        float GetLifeSpan();

        /// <summary>
        /// Unix second at which the cached copy expires, set by ApiCache.Save.
        /// </summary>
        long? ExpiryTime { get; set; }
    }
}
