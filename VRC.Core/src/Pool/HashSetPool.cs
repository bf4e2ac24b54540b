/*
 * Pools of HashSet instances, one static pool per element type through the generic nested class;
 * sets are cleared on release so Get returns them empty.
 */
using System.Collections.Generic;
using Collections.Pooled;

namespace VRC.Core.Pool;

public static class HashSetPool
{
    private static class HashSetPoolImpl<T>
    {
        public static readonly ObjectPool<HashSet<T>> Pool = new(() => new HashSet<T>(), null, delegate(HashSet<T> set)
        {
            set.Clear();
        }, null, collectionCheck: true, 8, -1);
    }

    public static ObjectPool<HashSet<T>> GetObjectPool<T>()
    {
        return HashSetPoolImpl<T>.Pool;
    }

    public static HashSet<T> Get<T>()
    {
        return HashSetPoolImpl<T>.Pool.Get();
    }

    public static PooledObject<HashSet<T>> Get<T>(out HashSet<T> value)
    {
        return HashSetPoolImpl<T>.Pool.Get(out value);
    }

    /// <summary>
    /// Released sets are cleared and reused by later Get calls, so callers must drop their
    /// reference.
    /// </summary>
    public static void Release<T>(HashSet<T> toRelease)
    {
        HashSetPoolImpl<T>.Pool.Release(toRelease);
    }
}
