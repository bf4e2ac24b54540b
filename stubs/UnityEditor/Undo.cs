// Part of the Unity editor stand-in (stubs/UnityEditor): the undo history (plain: the stand-in keeps none).
using UnityEngine;

namespace UnityEditor
{
    public static class Undo
    {
        public static void RecordObject(Object objectToUndo, string name)
        {
        }
    }
}
