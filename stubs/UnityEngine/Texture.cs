// Part of the Unity engine stand-in (stubs/UnityEngine): the base class of textures (sizes only, nothing is rendered).
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
}
