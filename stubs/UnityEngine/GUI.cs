// Part of the Unity engine stand-in (stubs/UnityEngine): the GUI state the controls share.
namespace UnityEngine
{
    public static class GUI
    {
        /// <summary>Set by a control whose value the host changed (or a clicked button); change checks read it.</summary>
        public static bool changed { get; set; }

        /// <summary>False inside a disabled group: controls are drawn greyed out and take no input.</summary>
        public static bool enabled { get; set; } = true;
    }
}
