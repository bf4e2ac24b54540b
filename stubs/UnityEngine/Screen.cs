// Part of the Unity engine stand-in (stubs/UnityEngine): the size of the window the GUI is drawn in.
namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>The host's inspector width (GUIHost.ScreenWidth).</summary>
        public static int width
        {
            get { return GUIHost.ScreenWidth; }
        }
    }
}
