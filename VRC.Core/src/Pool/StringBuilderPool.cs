/*
 * A single shared pool of StringBuilder instances, not generic, whose builders are cleared on
 * release so each Get starts with empty text.
 */
using System.Text;
using Collections.Pooled;

namespace VRC.Core.Pool;

public static class StringBuilderPool
{
    private static readonly ObjectPool<StringBuilder> Pool = new(() => new StringBuilder(), null, delegate(StringBuilder sb)
    {
        // Clear resets the length only, so capacity grown by earlier use stays with the pooled
        // builder.
        sb.Clear();
    }, null, collectionCheck: true, 8, 16);

    public static ObjectPool<StringBuilder> GetObjectPool()
    {
        return Pool;
    }

    public static StringBuilder Get()
    {
        return Pool.Get();
    }

    public static PooledObject<StringBuilder> Get(out StringBuilder value)
    {
        return Pool.Get(out value);
    }

    public static void Release(StringBuilder toRelease)
    {
        Pool.Release(toRelease);
    }
}
