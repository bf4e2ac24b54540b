/*
 * Scales a target by its sources. SolveConstraint hands DriveScale three things: the blended
 * source scale multiplied axis by axis by ScaleOffset, whether the blend succeeded, and
 * ScaleAtRest. Bake writes the target's current state back into those fields, so a later solve
 * reproduces it.
 */
using UnityEngine;

namespace VRC.Dynamics.ManagedTypes
{
    /// <summary>
    /// Scales the target to the weighted average scale of its sources, multiplied axis by axis by
    /// ScaleOffset.
    /// </summary>
    public abstract class VRCScaleConstraintBase : VRCConstraintBase
    {
        /// <summary>
        /// Both fields default to one and reset to one, the identity for the per-axis product. An
        /// offset of zero would make that solved axis zero whatever the sources do.
        /// </summary>
        public Vector3 ScaleAtRest = Vector3.one;
        public Vector3 ScaleOffset = Vector3.one;
        public bool AffectsScaleX = true;
        public bool AffectsScaleY = true;
        public bool AffectsScaleZ = true;

        protected override bool AffectsScale(int axis)
        {
            return axis == 0 ? AffectsScaleX : axis == 1 ? AffectsScaleY : AffectsScaleZ;
        }

        protected override void SolveConstraint(Transform target)
        {
            bool solved = TryBlendVectors(source => ReadScale(source.SourceTransform), out Vector3 scale);
            DriveScale(target, ScaleAtRest, solved, Vector3.Scale(scale, ScaleOffset));
        }

        protected override bool Bake(Transform target, BakeOptions options)
        {
            bool changed = (options & BakeOptions.RewriteAtRest) != 0 && BakeVector(ref ScaleAtRest, target.localScale);
            if ((options & BakeOptions.RewriteOffset) != 0
                && TryBlendVectors(source => ReadScale(source.SourceTransform), out Vector3 scale))
            {
                // An axis the sources scale to zero gives no ratio; its offset is kept.
                Vector3 current = ReadScale(target);
                // Each axis stores current divided by blend, so blend times offset gives current
                // again: a blend of (2,0,4) and a current scale of (1,5,2) store (0.5, the old Y,
                // 0.5).
                changed |= BakeVector(ref ScaleOffset, new Vector3(
                    scale.x != 0f ? current.x / scale.x : ScaleOffset.x,
                    scale.y != 0f ? current.y / scale.y : ScaleOffset.y,
                    scale.z != 0f ? current.z / scale.z : ScaleOffset.z));
            }
            return changed;
        }

        protected override void ResetAtRestAndOffsets()
        {
            ScaleAtRest = Vector3.one;
            ScaleOffset = Vector3.one;
        }
    }
}
