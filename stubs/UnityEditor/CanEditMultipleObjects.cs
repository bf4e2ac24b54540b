// Part of the Unity editor stand-in (stubs/UnityEditor): marks an Editor that edits several selected objects at once.
using System;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CanEditMultipleObjects : Attribute
    {
    }
}
