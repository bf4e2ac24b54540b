using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VRC.Core
{
    /// <summary>
    /// Plain static methods: the extension forms live in the global ExtensionMethods shim, which forwards here.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Puts the transform back at its parent's origin: local position zero, rotation identity, scale one.
        /// </summary>
        public static void Reset(Transform t)
        {
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
        }

        public static T GetOrAddComponent<T>(GameObject go) where T : Component
        {
            T component = go.GetComponent<T>();
            if (component == null)
            {
                component = go.AddComponent<T>();
            }
            return component;
        }

        /// <summary>
        /// The names from the top of the path down to t, joined by '/'. The top is relativeTransform when it is
        /// t or one of t's ancestors, otherwise the root. For example "Avatar/Armature/Hips", or "Armature/Hips"
        /// relative to Armature.
        /// </summary>
        public static string GetHierarchyPath(Transform t, Transform relativeTransform)
        {
            return string.Join("/", GetPathNames(t, relativeTransform));
        }

        /// <summary>
        /// The same path without its top element, as animation paths are written: "Armature/Hips" for Hips under
        /// the root Avatar, "Hips" relative to Armature, and "" for the top itself.
        /// </summary>
        public static string GetShortHierarchyPath(Transform t, Transform relativeTransform)
        {
            return string.Join("/", GetPathNames(t, relativeTransform).Skip(1));
        }

        private static List<string> GetPathNames(Transform t, Transform relativeTransform)
        {
            Transform top = relativeTransform != null && t.IsChildOf(relativeTransform) ? relativeTransform : t.root;
            List<string> names = new List<string>();
            for (Transform current = t; current != null; current = current.parent)
            {
                names.Add(current.name);
                if (current == top)
                {
                    break;
                }
            }
            names.Reverse();
            return names;
        }

        /// <summary>
        /// The type's name as C# writes it, e.g. "Dictionary&lt;String, List&lt;Int32&gt;&gt;", or with every name
        /// namespace-qualified when includeNamespaces is set.
        /// </summary>
        public static string GetFriendlyGenericTypeName(Type t, bool includeNamespaces)
        {
            if (t.IsArray)
            {
                return GetFriendlyGenericTypeName(t.GetElementType(), includeNamespaces) + "[" + new string(',', t.GetArrayRank() - 1) + "]";
            }
            if (t.IsGenericParameter)
            {
                return t.Name;
            }
            string name = t.Name;
            int tick = name.IndexOf('`');
            if (tick >= 0)
            {
                name = name.Substring(0, tick);
            }
            Type[] arguments = t.IsGenericType ? t.GetGenericArguments() : Type.EmptyTypes;
            int inherited = 0;
            if (t.IsNested)
            {
                // A nested type carries its declaring types' arguments first; each type shows its own.
                Type declaring = t.DeclaringType;
                inherited = declaring.IsGenericTypeDefinition ? declaring.GetGenericArguments().Length : 0;
                if (inherited > 0)
                {
                    declaring = declaring.MakeGenericType(arguments.Take(inherited).ToArray());
                }
                name = GetFriendlyGenericTypeName(declaring, includeNamespaces) + "." + name;
            }
            else if (includeNamespaces && !string.IsNullOrEmpty(t.Namespace))
            {
                name = t.Namespace + "." + name;
            }
            if (arguments.Length > inherited)
            {
                name += "<" + string.Join(", ", arguments.Skip(inherited).Select(a => GetFriendlyGenericTypeName(a, includeNamespaces))) + ">";
            }
            return name;
        }
    }
}
