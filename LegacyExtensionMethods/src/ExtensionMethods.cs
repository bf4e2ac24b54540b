/*
 * Keeps older extension-method calls compiling by forwarding each one, with its arguments
 * unchanged, to the same-named static method on VRC.Core.ExtensionMethods. The Obsolete attributes
 * make the compiler warn at every call site and name the replacement. The class has no namespace,
 * so these extensions need no using directive.
 */
using System;
using UnityEngine;
using VRC.Core;

public static class ExtensionMethods
{
    [Obsolete("Use VRC.Core.ExtensionMethods.Reset(Transform t) instead.")]
    public static void Reset(this Transform trans)
    {
        VRC.Core.ExtensionMethods.Reset(trans);
    }

    [Obsolete("Use VRC.Core.ExtensionMethods.GetOrAddComponent(GameObject go) instead.")]
    public static T GetOrAddComponent<T>(this GameObject go) where T : Component
    {
        return VRC.Core.ExtensionMethods.GetOrAddComponent<T>(go);
    }

    [Obsolete("Use VRC.Core.ExtensionMethods.GetHierarchyPath(Transform t, Transform relativeTransform) instead.")]
    public static string GetHierarchyPath(this Transform transform, Transform relativeTransform = null)
    {
        return VRC.Core.ExtensionMethods.GetHierarchyPath(transform, relativeTransform);
    }

    [Obsolete("Use VRC.Core.ExtensionMethods.GetShortHierarchyPath(Transform t, Transform relativeTransform) instead.")]
    public static string GetShortHierarchyPath(this Transform transform, Transform relativeTransform = null)
    {
        return VRC.Core.ExtensionMethods.GetShortHierarchyPath(transform, relativeTransform);
    }

    [Obsolete("Use VRC.Core.ExtensionMethods.GetFriendlyGenericTypeName(Type t, bool includeNamespaces) instead.")]
    public static string GetFriendlyGenericTypeName(this Type t, bool includeNamespaces = false)
    {
        return VRC.Core.ExtensionMethods.GetFriendlyGenericTypeName(t, includeNamespaces);
    }
}
