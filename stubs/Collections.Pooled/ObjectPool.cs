// Stands in for the pool library's ObjectPool<T>: keeps released objects on a stack and hands them out again.
using System;
using System.Collections.Generic;

namespace Collections.Pooled
{
    public class ObjectPool<T> where T : class
    {
        private readonly Stack<T> inactive;
        private readonly Func<T> createFunc;
        private readonly Action<T> actionOnGet;
        private readonly Action<T> actionOnRelease;
        private readonly Action<T> actionOnDestroy;
        private readonly bool collectionCheck;
        private readonly int maxSize;

        /// <summary>
        /// A negative maxSize keeps every released object; otherwise objects released while
        /// maxSize are already kept are destroyed.
        /// </summary>
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet, Action<T> actionOnRelease, Action<T> actionOnDestroy, bool collectionCheck, int defaultCapacity, int maxSize)
        {
            this.createFunc = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
            this.actionOnGet = actionOnGet;
            this.actionOnRelease = actionOnRelease;
            this.actionOnDestroy = actionOnDestroy;
            this.collectionCheck = collectionCheck;
            this.maxSize = maxSize;
            inactive = new Stack<T>(Math.Max(defaultCapacity, 0));
        }

        public T Get()
        {
            T element;
            lock (inactive)
            {
                element = inactive.Count > 0 ? inactive.Pop() : null;
            }

            element ??= createFunc();
            actionOnGet?.Invoke(element);
            return element;
        }

        public PooledObject<T> Get(out T value)
        {
            value = Get();
            return new PooledObject<T>(value, this);
        }

        public void Release(T element)
        {
            lock (inactive)
            {
                if (collectionCheck)
                {
                    foreach (T kept in inactive)
                    {
                        if (ReferenceEquals(kept, element))
                            throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
                    }
                }

                actionOnRelease?.Invoke(element);
                if (maxSize < 0 || inactive.Count < maxSize)
                {
                    inactive.Push(element);
                    return;
                }
            }

            actionOnDestroy?.Invoke(element);
        }
    }
}
