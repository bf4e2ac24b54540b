// Part of the Unity engine stand-in (stubs/UnityEngine): pixel formats of textures.
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5,
    }
}
