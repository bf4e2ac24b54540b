// Part of the Unity engine stand-in (stubs/UnityEngine): keeps the UnityEngine.Assertions namespace that code imports; none of its checks are called.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
