// Part of the Unity editor stand-in (stubs/UnityEditor): names the field type a PropertyDrawer draws.
using System;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CustomPropertyDrawer : Attribute
    {
        public CustomPropertyDrawer(Type type)
        {
            this.type = type;
        }

        internal Type type { get; }
    }
}
