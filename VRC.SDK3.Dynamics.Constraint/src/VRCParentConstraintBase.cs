/*
 * Solves by mapping each source's offsets through that source's pose into a candidate position and
 * rotation, blending the candidates by weight, and passing them with the at-rest values to the
 * base Drive methods. Bake works the other way round: it sets each source's offsets so that the
 * source alone reproduces the target's current pose. ResetAtRestAndOffsets zeroes the at-rest
 * values and every offset. Sources and target are read in world or local space, as
 * SolveInLocalSpace selects.
 */
using UnityEngine;

namespace VRC.Dynamics.ManagedTypes
{
    /// <summary>
    /// Moves and turns the target as if it were a child of each source: every source carries its
    /// own position and rotation offsets in its frame, and the poses they give are blended by
    /// weight.
    /// </summary>
    public abstract class VRCParentConstraintBase : VRCConstraintBase
    {
        public Vector3 PositionAtRest;
        public Vector3 RotationAtRest;
        public bool AffectsPositionX = true;
        public bool AffectsPositionY = true;
        public bool AffectsPositionZ = true;
        public bool AffectsRotationX = true;
        public bool AffectsRotationY = true;
        public bool AffectsRotationZ = true;

        protected override bool AffectsPosition(int axis)
        {
            return axis == 0 ? AffectsPositionX : axis == 1 ? AffectsPositionY : AffectsPositionZ;
        }

        protected override bool AffectsRotation(int axis)
        {
            return axis == 0 ? AffectsRotationX : axis == 1 ? AffectsRotationY : AffectsRotationZ;
        }

        protected override void SolveConstraint(Transform target)
        {
            // solved is taken from the position blend only. The rotation blend reads the same
            // sources with the same weights, so both have the same total and succeed or fail
            // together.
            bool solved = TryBlendVectors(
                source => ReadPosition(source.SourceTransform) + ReadRotation(source.SourceTransform) * source.ParentPositionOffset,
                out Vector3 position);
            TryBlendRotations(
                source => ReadRotation(source.SourceTransform) * Quaternion.Euler(source.ParentRotationOffset),
                out Quaternion rotation);
            // When no source carries weight, solved is false and both calls write the at-rest
            // values.
            DriveRotation(target, RotationAtRest, solved, rotation);
            DrivePosition(target, PositionAtRest, solved, position);
        }

        /// <summary>
        /// Each source's offsets are set so that this source alone would give the current pose.
        /// </summary>
        protected override bool Bake(Transform target, BakeOptions options)
        {
            bool changed = false;
            if ((options & BakeOptions.RewriteAtRest) != 0)
            {
                // At-rest values are always baked from local values, because the Drive methods
                // treat them as values in the parent's space.
                changed |= BakeVector(ref PositionAtRest, target.localPosition);
                changed |= BakeEuler(ref RotationAtRest, target.localRotation);
            }
            if ((options & BakeOptions.RewriteOffset) == 0)
            {
                return changed;
            }
            for (int i = 0; i < Sources.Count; ++i)
            {
                VRCConstraintSource source = Sources[i];
                if (source.SourceTransform == null)
                {
                    continue;
                }
                Quaternion inverse = Quaternion.Inverse(ReadRotation(source.SourceTransform));
                // Example: a source at (0,0,2) with no rotation and a target at (1,0,2) give the
                // offset (1,0,0). Solving then yields (0,0,2) + (1,0,0), the target again.
                bool sourceChanged = BakeVector(ref source.ParentPositionOffset, inverse * (ReadPosition(target) - ReadPosition(source.SourceTransform)));
                sourceChanged |= BakeEuler(ref source.ParentRotationOffset, inverse * ReadRotation(target));
                if (sourceChanged)
                {
                    // source is a copy of the struct, so only this write-back stores the new
                    // offsets.
                    Sources[i] = source;
                    changed = true;
                }
            }
            return changed;
        }

        protected override void ResetAtRestAndOffsets()
        {
            PositionAtRest = Vector3.zero;
            RotationAtRest = Vector3.zero;
            for (int i = 0; i < Sources.Count; ++i)
            {
                VRCConstraintSource source = Sources[i];
                source.ParentPositionOffset = Vector3.zero;
                source.ParentRotationOffset = Vector3.zero;
                Sources[i] = source;
            }
        }
    }
}
