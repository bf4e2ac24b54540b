using UnityEngine;

namespace VRC.Core
{
    public static class UpdateLayers
    {
        /// <summary>Unity has 32 physics layers.</summary>
        private const int LayerCount = 32;

        /// <summary>
        /// The physics layer-collision matrix, layer by layer: entry [a * 32 + b] is true when layers a and b
        /// collide (Physics.GetIgnoreLayerCollision is false).
        /// </summary>
        public static bool[] GetLayerCollisionArray()
        {
            bool[] collisions = new bool[LayerCount * LayerCount];
            for (int a = 0; a < LayerCount; a++)
            {
                for (int b = 0; b < LayerCount; b++)
                {
                    collisions[a * LayerCount + b] = !Physics.GetIgnoreLayerCollision(a, b);
                }
            }
            return collisions;
        }
    }
}
