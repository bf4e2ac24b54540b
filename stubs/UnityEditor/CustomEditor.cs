// Part of the Unity editor stand-in (stubs/UnityEditor): names the object type an Editor class inspects.
using System;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CustomEditor : Attribute
    {
        public CustomEditor(Type inspectedType) : this(inspectedType, false)
        {
        }

        public CustomEditor(Type inspectedType, bool editorForChildClasses)
        {
            this.inspectedType = inspectedType;
            this.editorForChildClasses = editorForChildClasses;
        }

        internal Type inspectedType { get; }

        internal bool editorForChildClasses { get; }
    }
}
