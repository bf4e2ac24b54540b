// Part of the Unity editor stand-in (stubs/UnityEditor): prefab queries (plain: the stand-in has no prefabs).
using UnityEngine;

namespace UnityEditor
{
    public static class PrefabUtility
    {
        public static bool IsPartOfAnyPrefab(Object componentOrGameObject)
        {
            return false;
        }

        public static void RecordPrefabInstancePropertyModifications(Object targetObject)
        {
        }
    }
}
