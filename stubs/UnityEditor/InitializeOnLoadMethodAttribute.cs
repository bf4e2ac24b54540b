// Part of the Unity editor stand-in (stubs/UnityEditor): marks a static method the editor runs after each load (EditorHost.RaiseInitializeOnLoadMethods).
using System;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Method)]
    public class InitializeOnLoadMethodAttribute : Attribute
    {
    }
}
