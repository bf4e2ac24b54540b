// Part of the Unity engine stand-in (stubs/UnityEngine): the kinds of GUI event a draw pass handles.
namespace UnityEngine
{
    public enum EventType
    {
        MouseUp = 1,
        Repaint = 7,
        DragUpdated = 9,
        DragPerform = 10,
        Used = 12,
        DragExited = 15
    }
}
