// Part of the Unity engine stand-in (stubs/UnityEngine): facts about the running host.
using System;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>False (edit mode) unless the host sets it; the setter is the host's hook, Unity's own is read-only.</summary>
        public static bool isPlaying { get; set; }

        public static string unityVersion
        {
            get { return "2022.3.22f1"; }
        }

        /// <summary>The stand-in plays the editor, so this is the editor of the operating system it runs on.</summary>
        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    return RuntimePlatform.WindowsEditor;
                }
                return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXEditor : RuntimePlatform.LinuxEditor;
            }
        }
    }
}
