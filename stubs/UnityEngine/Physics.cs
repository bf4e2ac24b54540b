// Part of the Unity engine stand-in (stubs/UnityEngine): the physics settings (the layer-collision matrix; nothing is simulated).
using System;

namespace UnityEngine
{
    public static class Physics
    {
        private static readonly uint[] ignoredLayers = new uint[32];

        /// <summary>Makes the two layers ignore (or again meet) each other; the matrix stays symmetric.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            CheckLayer(layer1);
            CheckLayer(layer2);
            if (ignore)
            {
                ignoredLayers[layer1] |= 1u << layer2;
                ignoredLayers[layer2] |= 1u << layer1;
            }
            else
            {
                ignoredLayers[layer1] &= ~(1u << layer2);
                ignoredLayers[layer2] &= ~(1u << layer1);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            CheckLayer(layer1);
            CheckLayer(layer2);
            return (ignoredLayers[layer1] & (1u << layer2)) != 0;
        }

        private static void CheckLayer(int layer)
        {
            if (layer < 0 || layer > 31)
            {
                throw new ArgumentException("Layer numbers must be between 0 and 31.");
            }
        }
    }
}
