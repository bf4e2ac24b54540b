// Part of the Unity editor stand-in (stubs/UnityEditor): the kind of value a serialized property holds.
namespace UnityEditor
{
    public enum SerializedPropertyType
    {
        Generic = -1,
        Integer = 0,
        Boolean = 1,
        Float = 2,
        String = 3,
        ObjectReference = 5,
        Enum = 7,
        Vector3 = 9,
        ArraySize = 12
    }
}
