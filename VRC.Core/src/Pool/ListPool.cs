/*
 * Pools of List instances, one static pool per element type through the generic nested class;
 * lists are cleared on release so Get returns them empty.
 */
using System.Collections.Generic;
using Collections.Pooled;

namespace VRC.Core.Pool;

public static class ListPool
{
    private static class ListPoolImpl<T>
    {
        public static readonly ObjectPool<List<T>> Pool = new(() => new List<T>(), null, delegate(List<T> list)
        {
            list.Clear();
        }, null, collectionCheck: true, 8, -1);
    }

    public static ObjectPool<List<T>> GetObjectPool<T>()
    {
        return ListPoolImpl<T>.Pool;
    }

    public static List<T> Get<T>()
    {
        return ListPoolImpl<T>.Pool.Get();
    }

    /// <summary>
    /// Hands back the list through value together with a PooledObject wrapper from the same pool.
    /// </summary>
    public static PooledObject<List<T>> Get<T>(out List<T> value)
    {
        return ListPoolImpl<T>.Pool.Get(out value);
    }

    public static void Release<T>(List<T> toRelease)
    {
        ListPoolImpl<T>.Pool.Release(toRelease);
    }
}
