// Stands in for Cysharp UniTask's non-generic UniTask: Delay and SwitchToMainThread over System.Threading.Tasks.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public readonly struct UniTask
    {
        private readonly Task task;

        public UniTask(Task task)
        {
            this.task = task;
        }

        public TaskAwaiter GetAwaiter()
        {
            return (task ?? Task.CompletedTask).GetAwaiter();
        }

        /// <summary>
        /// There is no frame loop here, so every delay type waits in real time.
        /// </summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType, PlayerLoopTiming delayTiming)
        {
            return new UniTask(Task.Delay(delayTimeSpan));
        }

        /// <summary>
        /// The host has no main-thread player loop, so the continuation goes on where it is.
        /// </summary>
        public static SwitchToMainThreadAwaitable SwitchToMainThread()
        {
            return new SwitchToMainThreadAwaitable();
        }
    }

    public readonly struct SwitchToMainThreadAwaitable
    {
        public Awaiter GetAwaiter()
        {
            return new Awaiter();
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => true;

            public void GetResult() { }

            public void OnCompleted(Action continuation)
            {
                continuation();
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                continuation();
            }
        }
    }
}
