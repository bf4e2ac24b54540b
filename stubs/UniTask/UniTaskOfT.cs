// Stands in for Cysharp UniTask's UniTask<T>: an awaitable result over a System.Threading.Tasks.Task<T>.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> task;

        public UniTask(Task<T> task)
        {
            this.task = task;
        }

        public TaskAwaiter<T> GetAwaiter()
        {
            return (task ?? Task.FromResult(default(T))).GetAwaiter();
        }
    }
}
