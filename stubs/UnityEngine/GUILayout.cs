// Part of the Unity engine stand-in (stubs/UnityEngine): automatically laid out GUI controls.
namespace UnityEngine
{
    public static class GUILayout
    {
        /// <summary>True in the pass where the host clicked it (GUIHost.Click with its text).</summary>
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return GUIHost.Control("Button", text, null, GUIHost.NextRect(GUIHost.LineHeight), false, false);
        }
    }
}
