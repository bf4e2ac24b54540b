using UnityEngine;

namespace VRC.Dynamics.ManagedTypes
{
    /// <summary>
    /// Base of the constraints that turn the target towards the weighted average position of its
    /// sources, keeping an up direction; the kind gives that look rotation, RotationOffset (Euler
    /// degrees) follows it in the target's own frame.
    /// </summary>
    public abstract class VRCWorldUpConstraintBase : VRCConstraintBase
    {
        public Vector3 RotationAtRest;
        public Vector3 RotationOffset;
        public Transform WorldUpTransform;

        /// <summary>
        /// The rotation that faces the sources from the target, before the offset; false when
        /// there is nothing to face.
        /// </summary>
        protected abstract bool TryGetLookRotation(Transform target, out Quaternion rotation);

        protected bool TryGetAimDirection(Transform target, out Vector3 direction)
        {
            bool any = TryBlendVectors(source => ReadPosition(source.SourceTransform), out Vector3 position);
            direction = position - ReadPosition(target);
            return any && direction.sqrMagnitude > 1e-12f;
        }

        protected override void SolveConstraint(Transform target)
        {
            bool solved = TryGetLookRotation(target, out Quaternion rotation);
            DriveRotation(target, RotationAtRest, solved, rotation * Quaternion.Euler(RotationOffset));
        }

        protected override bool Bake(Transform target, BakeOptions options)
        {
            bool changed = (options & BakeOptions.RewriteAtRest) != 0 && BakeEuler(ref RotationAtRest, target.localRotation);
            if ((options & BakeOptions.RewriteOffset) != 0 && TryGetLookRotation(target, out Quaternion rotation))
            {
                changed |= BakeEuler(ref RotationOffset, Quaternion.Inverse(rotation) * ReadRotation(target));
            }
            return changed;
        }

        protected override void ResetAtRestAndOffsets()
        {
            RotationAtRest = Vector3.zero;
            RotationOffset = Vector3.zero;
        }
    }
}
