// Part of the Unity editor stand-in (stubs/UnityEditor): script reload events (the host raises them through EditorHost).
namespace UnityEditor
{
    public static class AssemblyReloadEvents
    {
        public delegate void AssemblyReloadCallback();

        public static event AssemblyReloadCallback beforeAssemblyReload;

        internal static void RaiseBeforeAssemblyReload()
        {
            beforeAssemblyReload?.Invoke();
        }
    }
}
