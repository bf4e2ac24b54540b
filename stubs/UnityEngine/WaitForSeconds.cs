// Part of the Unity engine stand-in (stubs/UnityEngine): a coroutine's wait, in scaled seconds.
namespace UnityEngine
{
    public sealed class WaitForSeconds
    {
        /// <summary>This host runs no coroutines, so nothing reads how long the wait is.</summary>
        public WaitForSeconds(float seconds)
        {
        }
    }
}
