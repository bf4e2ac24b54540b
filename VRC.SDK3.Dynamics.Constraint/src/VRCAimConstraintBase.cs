using UnityEngine;

namespace VRC.Dynamics.ManagedTypes
{
    /// <summary>
    /// Turns the target so that its AimAxis points at the sources and its UpAxis leans towards
    /// the world up that WorldUp selects: the scene's up; the direction to WorldUpTransform
    /// (ObjectUp, WorldUpVector without one); WorldUpVector in WorldUpTransform's frame
    /// (ObjectRotationUp); WorldUpVector (VectorUp); or none, the shortest turn of AimAxis.
    /// </summary>
    public abstract class VRCAimConstraintBase : VRCWorldUpConstraintBase
    {
        public Vector3 AimAxis = Vector3.forward;
        public Vector3 UpAxis = Vector3.up;
        public WorldUpType WorldUp = WorldUpType.SceneUp;
        public Vector3 WorldUpVector = Vector3.up;
        public bool AffectsRotationX = true;
        public bool AffectsRotationY = true;
        public bool AffectsRotationZ = true;

        protected override bool AffectsRotation(int axis)
        {
            return axis == 0 ? AffectsRotationX : axis == 1 ? AffectsRotationY : AffectsRotationZ;
        }

        protected override bool TryGetLookRotation(Transform target, out Quaternion rotation)
        {
            rotation = Quaternion.identity;
            if (!TryGetAimDirection(target, out Vector3 direction))
            {
                return false;
            }
            if (WorldUp == WorldUpType.None)
            {
                rotation = Quaternion.FromToRotation(AimAxis, direction);
                return true;
            }
            Vector3 worldUp = Vector3.up;
            if (WorldUp == WorldUpType.ObjectUp)
            {
                worldUp = WorldUpTransform != null ? ReadPosition(WorldUpTransform) - ReadPosition(target) : WorldUpVector;
            }
            else if (WorldUp == WorldUpType.ObjectRotationUp)
            {
                worldUp = WorldUpTransform != null ? ReadRotation(WorldUpTransform) * WorldUpVector : WorldUpVector;
            }
            else if (WorldUp == WorldUpType.VectorUp)
            {
                worldUp = WorldUpVector;
            }
            // Maps the aim and up axes onto the direction and the world up.
            rotation = Quaternion.LookRotation(direction, worldUp) * Quaternion.Inverse(Quaternion.LookRotation(AimAxis, UpAxis));
            return true;
        }
    }
}
