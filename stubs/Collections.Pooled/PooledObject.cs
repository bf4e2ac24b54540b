// Stands in for the pool library's PooledObject<T>: gives its object back to the pool when disposed.
using System;

namespace Collections.Pooled
{
    public readonly struct PooledObject<T> : IDisposable where T : class
    {
        private readonly T value;
        private readonly ObjectPool<T> pool;

        internal PooledObject(T value, ObjectPool<T> pool)
        {
            this.value = value;
            this.pool = pool;
        }

        public void Dispose()
        {
            pool.Release(value);
        }
    }
}
