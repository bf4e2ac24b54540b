// Part of the Unity engine stand-in (stubs/UnityEngine): marks a serialized field the inspector does not draw.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}
