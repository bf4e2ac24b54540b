// Part of the Unity engine stand-in (stubs/UnityEngine): marks a non-public field that is serialized.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
