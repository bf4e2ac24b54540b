// Part of the Unity engine stand-in (stubs/UnityEngine): a layout option (the stand-in's layout ignores them).
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
    }
}
