// Part of the Unity engine stand-in (stubs/UnityEngine): a coroutine's wait, in scaled seconds.
namespace UnityEngine
{
    public sealed class WaitForSeconds
    {
        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }

        /// <summary>How long the coroutine waits; read by whoever runs the coroutine (Unity keeps it internal).</summary>
        public float seconds { get; }
    }
}
