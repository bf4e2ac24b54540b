// Part of the Unity editor stand-in (stubs/UnityEditor): the objects being dragged; the host sets them before a drag event pass.
using UnityEngine;

namespace UnityEditor
{
    public class DragAndDrop
    {
        public static Object[] objectReferences { get; set; } = new Object[0];

        public static DragAndDropVisualMode visualMode { get; set; }

        public static void AcceptDrag()
        {
        }
    }
}
