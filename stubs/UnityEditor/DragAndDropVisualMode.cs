// Part of the Unity editor stand-in (stubs/UnityEditor): the cursor a drag target shows.
namespace UnityEditor
{
    public enum DragAndDropVisualMode
    {
        None = 0,
        Generic = 4
    }
}
