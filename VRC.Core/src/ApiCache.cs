using static BestHTTP.JSON.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace VRC.Core
{
    [PublicAPI]
    public static class ApiCache
    {
        /// <summary>
        /// Unix time in whole seconds. All expiry and TTL arithmetic uses this clock, so replacing
        /// it moves every entry's expiry with it.
        /// </summary>
        internal static Func<long> TimeProvider = DefaultTimeProvider;

        /// <summary>
        /// The dictionary and expiryQueue must always hold the same entries. Every change to either
        /// happens under lock(cache), which guards both.
        /// </summary>
        internal static Dictionary<string, CacheEntry> cache = new Dictionary<string, CacheEntry>();

        internal static PriorityQueue<CacheEntry> expiryQueue = new PriorityQueue<CacheEntry>();

        static long DefaultTimeProvider() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// Returns the number of items within the ApiCache
        /// </summary>
        public static int Count
        {
            get
            {
                lock (cache)
                {
                    return cache.Count;
                }
            }
        }

        /// <summary>
        /// The TTL of the oldest cached item
        /// </summary>
        public static float NextExpiryTTL
        {
            get
            {
                lock (cache)
                {
                    // TTL of the queue head, which can be zero or negative if it has expired but
                    // Cleanup has not run yet. An empty queue gives positive infinity.
                    return expiryQueue.Peek(out var entry) ? entry.TTL : float.PositiveInfinity;
                }
            }
        }

        /// <summary>
        /// Attempt to fetch a cached object by the specified ID. 
        /// </summary>
        /// Cacheable objects are anything that implements ApiCacheObject. The two implementations you're likely to run into are ApiWorld, and ApiAvatar, but any other ApiModel can
        /// be a cacheable object.
        /// 
        /// Cached objects need a few things:
        /// <list type="table">
        ///    <item>
        ///       <description>An ID - everything referenced in the cache uses IDs as keys. This is the release or version ID (e.g. world_f1e17cee-d5ed-40f3-9fa8-748fb0d4d736, or file_4612ec5a-1c53-451c-9d8e-f06b5089424f:8).</description>
        ///    </item>
        ///    <item>
        ///       <description>Last refresh time - this is tracking when the result was received from the API, and ensures we don't have stale/out of date results stuck in the cache forever.</description>
        ///    </item>
        ///    <item>
        ///       <description>A way to query remote results. This is generalized to RefreshState, and is queried as a string. Currently Released/VersionLost are the two different states.</description>
        ///    </item>
        /// </list>
        /// <example>
        ///There's an example of how caching works for ApiWorlds here:
        /// <code>
        ///if (!ApiCache.Fetch(worldID, out ApiWorld world))
        ///{
        ///   Expose an API endpoint like ApiWorld.Fetch(string worldID) or ApiWorld.Fetch(ApiModel); this implements ApiCacheObject
        ///   API should return data via a network request, processed in-thread via ProcessResponse(ApiContainer), which should return `this`
        ///   Process the response and use JsonUtility.FromJson to populate the object's values
        ///
        ///   if successful, returns a Completed, Succeeding Task -> success = result received and processed, or
        ///   a Completed, Failing Task -> failure = data wasn't received or processed correctly
        ///}
        /// </code>
        /// </example>
        /// Cache objects are dependent on the cached object being queried; if the query returns null (e.g. if it's deleted remotely) - that object will be removed from the cache.
        /// Another reason things may be removed from the cache is if invalidation happens.
        /// <seealso cref="ApiCache.Save(string, ApiCacheObject, bool)"/>
        /// <seealso cref="ApiCacheObject"/>
        /// <seealso cref="ApiCache.Invalidate(string)"/>
        /// <param name="id">The object ID to query, usually in format [type]?_[uuid]?:[version]</param>
        /// <param name="target">A target object which has the refresh parameters, API endpoints, etc., required to make a remote query, should one be necessary</param>
        /// <typeparam name="T">A cacheable object, which implements all of ApiCacheObject, but most commonly ApiWorld or ApiAvatar</typeparam>
        /// <returns><c>true</c> if the object supplied was fetched from cache, <c>false</c> otherwise</returns>
        public static bool Fetch<T>(string id, out T target)
            where T : class, ApiCacheObject
        {
            target = null;
            // A null or empty id returns false without taking the lock or touching the cache.
            if (string.IsNullOrEmpty(id)) return false;
            lock (cache)
            {
                if (!cache.TryGetValue(id, out var entry)) return false;
                // An expired entry, or one holding a different type than T, is removed rather than
                // skipped. Fetching with the wrong T therefore evicts the object.
                if (!(entry.obj is T cached) || !entry.Valid)
                {
                    cache.Remove(id);
                    // The queue finds the entry through CacheEntry.Equals, which compares ids
                    // only.
                    expiryQueue.Remove(entry);
                    return false;
                }
                target = cached;
            }

            return true;
        }

        /// <summary>
        /// Save the supplied object to cache
        /// </summary>
        /// See details for ApiCache.Fetch(string, out T) for more information
        /// <param name="id"></param>
        /// <param name="obj"></param>
        /// <param name="forceCache">Bypass the object's own ShouldCache check</param>
        /// <returns><c>True</c> if the supplied object was added to the cache, <c>False</c> otherwise</returns>
        /// <seealso cref="ApiCache.Fetch{T}(string, out T)"/>
        /// <seealso cref="ApiCache.Invalidate(string)"/>
        public static bool Save(string id, ApiCacheObject obj, bool forceCache = false)
        {

            // forceCache only skips ShouldCache. The object still gets a normal lifespan-based
            // expiry.
            if (!obj.ShouldCache() && !forceCache) return false;

            // Expiry is taken from the clock here, before the lock is acquired.
            var entry = new CacheEntry(id, obj);
            lock (cache)
            {
                if (cache.Remove(id))
                {
                    // The old queue item is removed using the new entry. This works only because
                    // Equals matches on id alone.
                    expiryQueue.Remove(entry);
                }

                cache.Add(id, entry);
                expiryQueue.Push(entry);
                // Written back so the object carries the same expiry second as its cache entry.
                obj.ExpiryTime = entry.expiry;
            }

            return true;
        }

        /// <summary>
        /// Invalidate the cache by the supplied ID
        /// </summary>
        /// Invalidating an object removes it from the cache, meaning the next fetch to try to fetch it - will fail.
        /// <param name="id"></param>
        /// <seealso cref="ApiCache.Fetch{T}(string, out T)"/>
        /// <seealso cref="ApiCache.Save(string, ApiCacheObject, bool)"/>
        public static void Invalidate(string id)
        {
            lock (cache)
            {
                // An unknown id does nothing. A null id makes Dictionary.TryGetValue throw
                // ArgumentNullException.
                if (cache.TryGetValue(id, out var entry))
                {
                    cache.Remove(id);
                    expiryQueue.Remove(entry);
                }
            }
        }

        /// <summary>
        /// Ordered by TTL but equal by id. All TTLs subtract the same current time, so ordering by
        /// TTL matches ordering by expiry.
        /// </summary>
        internal struct CacheEntry : IComparable<CacheEntry>, IEquatable<CacheEntry>
        {
            public ApiCacheObject obj;
            public string id;
            public long expiry;

            /// <summary>
            /// Lifespan is rounded up to whole seconds: 2.3 gives now+3 and 2.0 gives now+2.
            /// Anything under 0.001 past a whole second is dropped, so 2.0005 gives now+2.
            /// </summary>
            public CacheEntry(string id, ApiCacheObject obj)
            {
                this.id = id;
                this.obj = obj;
                // Low accuracy ceil
                this.expiry = ApiCache.TimeProvider() + (long)(obj.GetLifeSpan() + 0.999f);
            }

            public long TTL => expiry - ApiCache.TimeProvider();

            /// <summary>
            /// An entry becomes invalid at its expiry second itself, not one second after.
            /// </summary>
            public bool Valid => TTL > 0;

            public int CompareTo(CacheEntry other) => TTL.CompareTo(other.TTL);

            public bool Equals(CacheEntry other) => id.Equals(other.id);
        }

        /// <summary>
        /// The one instance is yielded on every pass, so the loop allocates nothing per iteration.
        /// The ten seconds are scaled game time.
        /// </summary>
        static readonly WaitForSeconds CleanupDelay = new WaitForSeconds(10);

        /// <summary>
        /// API Cache Cleanup Task
        /// </summary>
        /// <returns>Enumerator instance</returns>
        [PublicAPI]
        public static IEnumerator CleanupTask()
        {
            while(true)
            {
                try
                {
                    Cleanup();
                }
                catch(Exception err)
                {
                    Logger.LogError("Error in API Cache Cleanup: " + err);
                }
                yield return CleanupDelay;
            }
        }

        /// <summary>
        /// Removes all objects which have reached their TTL
        /// </summary>
        internal static void Cleanup()
        {
            lock (cache)
            {
                // The queue is ordered by TTL, so the first valid head means everything behind it
                // is still valid too.
                while (expiryQueue.Peek(out var entry))
                {
                    if (entry.Valid) break;

                    expiryQueue.Pop(out entry);
                    cache.Remove(entry.id);
                }
            }
        }

        /// <summary>
        /// (EXPERIMENTAL) Determines if a given file's version is not in the cache and invalidates it if true.
        /// </summary>
        /// <remarks>
        /// This may not work all the time, and it not using this method may be better depending on your use case.  
        /// Only use this method to try to update a currently loaded asset, or desc/meta.
        /// </remarks>
        /// <param name="assetUrl">The Uri of the file to check.</param>
        public static void InvalidateFileIfVersionUnknown(string assetUrl)
        {
            if (string.IsNullOrEmpty(assetUrl)) return;
            // Invalidates only when the URL parses, the file is cached and unexpired, and that
            // cached file has no entry for the version. Any failure leaves the cache as it is.
            if (!ApiFile.TryParseFileIdAndVersionFromFileAPIUrl(assetUrl, out string fileId, out int version)) return;
            if (!Fetch(fileId, out ApiFile file)) return;
            if (file.GetVersion(version) is not null) return;
            Invalidate(fileId);
        }

        /// <summary>
        /// Clear the api cache
        /// </summary>
        public static void Clear()
        {
            lock (cache)
            {
                cache.Clear();
                expiryQueue.Clear();
            }
        }
    }
}
