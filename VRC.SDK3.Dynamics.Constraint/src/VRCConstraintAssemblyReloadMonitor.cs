/*
 * Starts the constraint manager when the editor loads and stops it before each assembly reload;
 * the reload reruns this initializer.
 */
using UnityEditor;
using VRC.Dynamics;

namespace VRC.SDK3.Dynamics.Constraint
{
    public static class VRCConstraintAssemblyReloadMonitor
    {
        [InitializeOnLoadMethod]
        private static void InitializeEditorPlayback()
        {
            // Start playback with the editor.
            VRCConstraintManager.Initialize();

            // Removing first keeps exactly one registration if this runs again.
            AssemblyReloadEvents.beforeAssemblyReload -= HandlePreAssemblyReload;
            AssemblyReloadEvents.beforeAssemblyReload += HandlePreAssemblyReload;
        }

        private static void HandlePreAssemblyReload()
        {
            VRCConstraintManager.UnInitialize();
        }
    }
}
