// Part of the Unity engine stand-in (stubs/UnityEngine): marks a script that also runs in edit mode.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
