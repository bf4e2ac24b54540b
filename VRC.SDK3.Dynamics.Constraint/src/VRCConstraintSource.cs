using System;
using UnityEngine;

namespace VRC.Dynamics
{
    /// <summary>
    /// One source of a constraint: the transform it follows, its weight in the blend and, for
    /// parent constraints, the position and rotation (Euler degrees) offsets from that source.
    /// </summary>
    [Serializable]
    public struct VRCConstraintSource
    {
        public Transform SourceTransform;
        public float Weight;
        public Vector3 ParentPositionOffset;
        public Vector3 ParentRotationOffset;

        public VRCConstraintSource(Transform sourceTransform, float weight, Vector3 parentPositionOffset, Vector3 parentRotationOffset)
        {
            SourceTransform = sourceTransform;
            Weight = weight;
            ParentPositionOffset = parentPositionOffset;
            ParentRotationOffset = parentRotationOffset;
        }

        /// <summary>
        /// An empty source at full weight with no offsets.
        /// </summary>
        public static VRCConstraintSource CreateDefault()
        {
            return new VRCConstraintSource(null, 1f, Vector3.zero, Vector3.zero);
        }
    }
}
