// Part of the Unity engine stand-in (stubs/UnityEngine): facts about the running host.
using System;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>False: the stand-in plays the editor in edit mode.</summary>
        public static bool isPlaying { get; }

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
