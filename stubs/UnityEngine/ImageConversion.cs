// Part of the Unity engine stand-in (stubs/UnityEngine): image loading into textures (PNG size only; pixels are not decoded).
namespace UnityEngine
{
    public static class ImageConversion
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>
        /// Takes the width and height from a PNG's IHDR header and, as Unity does for PNG, switches the texture to
        /// ARGB32. Data that is not a PNG with a valid header leaves the texture as it was and returns false.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < PngSignature.Length; i++)
            {
                if (data[i] != PngSignature[i])
                {
                    return false;
                }
            }
            // The first chunk must be IHDR: 4-byte length, "IHDR", then width and height as big-endian integers.
            if (data[12] != (byte)'I' || data[13] != (byte)'H' || data[14] != (byte)'D' || data[15] != (byte)'R')
            {
                return false;
            }
            int width = ReadBigEndian(data, 16);
            int height = ReadBigEndian(data, 20);
            if (width <= 0 || height <= 0)
            {
                return false;
            }
            tex.width = width;
            tex.height = height;
            tex.format = TextureFormat.ARGB32;
            return true;
        }

        private static int ReadBigEndian(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }
    }
}
