// Stands in for Cysharp UniTask's UniTaskCompletionSource<T>, over TaskCompletionSource<T>.
using System;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource<T>
    {
        /// <summary>
        /// Awaiters resume later, not inside TrySetResult as in UniTask.
        /// </summary>
        private readonly TaskCompletionSource<T> source = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        public UniTask<T> Task => new UniTask<T>(source.Task);

        public bool TrySetResult(T result)
        {
            return source.TrySetResult(result);
        }

        public bool TrySetException(Exception exception)
        {
            return source.TrySetException(exception);
        }
    }
}
