// Part of the Unity engine stand-in (stubs/UnityEngine): allows one component of the marked type per game object.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }
}
