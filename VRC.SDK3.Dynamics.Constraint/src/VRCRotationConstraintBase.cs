/*
 * Turns a target by its sources. SolveConstraint hands DriveRotation three things: the blended
 * source rotation followed by RotationOffset, whether the blend succeeded, and RotationAtRest.
 * Bake writes the target's current state back into those Euler-angle fields, so a later solve
 * reproduces it.
 */
using UnityEngine;

namespace VRC.Dynamics.ManagedTypes
{
    /// <summary>
    /// Turns the target to the weighted average rotation of its sources, then by RotationOffset
    /// (Euler degrees) in its own frame.
    /// </summary>
    public abstract class VRCRotationConstraintBase : VRCConstraintBase
    {
        public Vector3 RotationAtRest;
        public Vector3 RotationOffset;
        public bool AffectsRotationX = true;
        public bool AffectsRotationY = true;
        public bool AffectsRotationZ = true;

        protected override bool AffectsRotation(int axis)
        {
            return axis == 0 ? AffectsRotationX : axis == 1 ? AffectsRotationY : AffectsRotationZ;
        }

        protected override void SolveConstraint(Transform target)
        {
            bool solved = TryBlendRotations(source => ReadRotation(source.SourceTransform), out Quaternion rotation);
            // The offset multiplies on the right, so it turns about the blended rotation's own
            // axes rather than about world axes.
            DriveRotation(target, RotationAtRest, solved, rotation * Quaternion.Euler(RotationOffset));
        }

        protected override bool Bake(Transform target, BakeOptions options)
        {
            bool changed = (options & BakeOptions.RewriteAtRest) != 0 && BakeEuler(ref RotationAtRest, target.localRotation);
            if ((options & BakeOptions.RewriteOffset) != 0
                && TryBlendRotations(source => ReadRotation(source.SourceTransform), out Quaternion rotation))
            {
                // Inverse(blend) * current solves blend * offset = current: a blend with yaw 90
                // and a target with yaw 120 store a yaw of 30 degrees.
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
