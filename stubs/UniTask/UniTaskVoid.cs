// Stands in for Cysharp UniTask's UniTaskVoid: a fire-and-forget async result whose Forget() reports a failure to the console.
using System;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    [System.Runtime.CompilerServices.AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        private readonly Task task;

        public UniTaskVoid(Task task)
        {
            this.task = task;
        }

        /// <summary>
        /// Nobody awaits the work, so an exception it ends with is written to the console instead
        /// of being lost.
        /// </summary>
        public void Forget()
        {
            task?.ContinueWith(t => Console.Error.WriteLine("UniTaskVoid failed: " + t.Exception?.GetBaseException()),
                TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
