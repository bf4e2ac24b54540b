/*
 * Shared pools of Dictionary instances: each TKey/TValue pair gets its own static pool through the
 * generic nested class, and dictionaries are cleared on release so Get hands them out empty.
 */
using System.Collections.Generic;
using Collections.Pooled;

namespace VRC.Core.Pool;

public static class DictionaryPool
{
    private static class DictionaryPoolImpl<TKey, TValue>
    {
        /// <summary>
        /// Clearing on release means a caller must not keep using a dictionary after returning it,
        /// since its contents vanish.
        /// </summary>
        public static readonly ObjectPool<Dictionary<TKey, TValue>> Pool = new(() => new Dictionary<TKey, TValue>(), null, delegate(Dictionary<TKey, TValue> dict)
        {
            dict.Clear();
        }, null, collectionCheck: true, 8, -1);
    }

    public static ObjectPool<Dictionary<TKey, TValue>> GetObjectPool<TKey, TValue>()
    {
        return DictionaryPoolImpl<TKey, TValue>.Pool;
    }

    public static Dictionary<TKey, TValue> Get<TKey, TValue>()
    {
        return DictionaryPoolImpl<TKey, TValue>.Pool.Get();
    }

    public static PooledObject<Dictionary<TKey, TValue>> Get<TKey, TValue>(out Dictionary<TKey, TValue> value)
    {
        return DictionaryPoolImpl<TKey, TValue>.Pool.Get(out value);
    }

    public static void Release<TKey, TValue>(Dictionary<TKey, TValue> toRelease)
    {
        DictionaryPoolImpl<TKey, TValue>.Pool.Release(toRelease);
    }
}
