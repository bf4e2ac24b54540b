// Part of the Unity editor stand-in (stubs/UnityEditor): the icon of a help box.
namespace UnityEditor
{
    public enum MessageType
    {
        Warning
    }
}
