using UnityEngine;

namespace VRC.Core
{
    /// <summary>
    /// The project's physics settings asset, edited through VRCProjectSettingsEditor: the layer count, the
    /// layer-collision matrix (see UpdateLayers) and whether queries hit triggers.
    /// </summary>
    public class VRCProjectSettings : ScriptableObject
    {
        public int numLayers;

        public bool[] layerCollisionArr;

        public bool queriesHitTriggers;
    }
}
