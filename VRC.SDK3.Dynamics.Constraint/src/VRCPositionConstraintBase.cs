/*
 * Moves a target by its sources. SolveConstraint hands DrivePosition three things: the blended
 * source position plus PositionOffset, whether the blend succeeded, and PositionAtRest. Bake
 * writes the target's current state back into those fields, so a later solve reproduces it.
 */
using UnityEngine;

namespace VRC.Dynamics.ManagedTypes
{
    /// <summary>
    /// Moves the target to the weighted average position of its sources plus PositionOffset.
    /// </summary>
    public abstract class VRCPositionConstraintBase : VRCConstraintBase
    {
        public Vector3 PositionAtRest;
        public Vector3 PositionOffset;
        public bool AffectsPositionX = true;
        public bool AffectsPositionY = true;
        public bool AffectsPositionZ = true;

        protected override bool AffectsPosition(int axis)
        {
            return axis == 0 ? AffectsPositionX : axis == 1 ? AffectsPositionY : AffectsPositionZ;
        }

        protected override void SolveConstraint(Transform target)
        {
            bool solved = TryBlendVectors(source => ReadPosition(source.SourceTransform), out Vector3 position);
            DrivePosition(target, PositionAtRest, solved, position + PositionOffset);
        }

        protected override bool Bake(Transform target, BakeOptions options)
        {
            // The && skips BakeVector unless RewriteAtRest is set. When the blend below fails, the
            // offset is kept and only this step decides the result.
            bool changed = (options & BakeOptions.RewriteAtRest) != 0 && BakeVector(ref PositionAtRest, target.localPosition);
            if ((options & BakeOptions.RewriteOffset) != 0
                && TryBlendVectors(source => ReadPosition(source.SourceTransform), out Vector3 position))
            {
                // The offset is the target minus the blend, so the blend plus the offset gives the
                // target back: a blend of (1,1,1) and a target at (3,1,1) store (2,0,0).
                changed |= BakeVector(ref PositionOffset, ReadPosition(target) - position);
            }
            return changed;
        }

        protected override void ResetAtRestAndOffsets()
        {
            PositionAtRest = Vector3.zero;
            PositionOffset = Vector3.zero;
        }
    }
}
