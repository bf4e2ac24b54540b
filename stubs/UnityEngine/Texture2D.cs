// Part of the Unity engine stand-in (stubs/UnityEngine): a 2D texture that knows its size and format (no pixels are kept).
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        public TextureFormat format { get; internal set; }
    }
}
