using UnityEngine;

namespace VRC.Dynamics.ManagedTypes
{
    /// <summary>
    /// Turns the target's forward (Z) axis to the sources. Its up leans towards WorldUpTransform's
    /// up when UseUpTransform is on, else towards the scene's up, turned by Roll degrees about
    /// the forward axis. It affects every rotation axis.
    /// </summary>
    public abstract class VRCLookAtConstraintBase : VRCWorldUpConstraintBase
    {
        public bool UseUpTransform;
        public float Roll;

        protected override bool AffectsRotation(int axis)
        {
            return true;
        }

        protected override bool TryGetLookRotation(Transform target, out Quaternion rotation)
        {
            rotation = Quaternion.identity;
            if (!TryGetAimDirection(target, out Vector3 direction))
            {
                return false;
            }
            if (UseUpTransform)
            {
                rotation = Quaternion.LookRotation(direction, WorldUpTransform != null ? ReadRotation(WorldUpTransform) * Vector3.up : Vector3.up);
            }
            else
            {
                rotation = Quaternion.LookRotation(direction, Vector3.up) * Quaternion.AngleAxis(Roll, Vector3.forward);
            }
            return true;
        }
    }
}
