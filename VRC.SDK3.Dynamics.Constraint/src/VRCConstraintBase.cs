using System;
using UnityEngine;

namespace VRC.Dynamics
{
    /// <summary>
    /// Base of every constraint component: the settings all kinds share, the sources, and the
    /// steps of a solve. Each kind supplies the values it drives, how it blends its sources and
    /// which axes it affects. The result, with the offsets, is blended with the at-rest values by
    /// GlobalWeight and written to the affected axes of the effective target only; the other axes
    /// take their at-rest values. World space is used unless SolveInLocalSpace is set, in which
    /// case the local values of the sources and the target (their parents' space) are used.
    /// </summary>
    public abstract class VRCConstraintBase : MonoBehaviour
    {
        public enum WorldUpType
        {
            SceneUp,
            ObjectUp,
            ObjectRotationUp,
            VectorUp,
            None
        }

        [Flags]
        public enum BakeOptions
        {
            None = 0,
            RewriteAtRest = 1,
            RewriteOffset = 2
        }

        public bool IsActive;
        public float GlobalWeight = 1f;
        public Transform TargetTransform;
        public bool SolveInLocalSpace;
        public bool FreezeToWorld;
        public bool RebakeOffsetsWhenUnfrozen;
        public bool Locked;
        public VRCConstraintSourceKeyableList Sources = new VRCConstraintSourceKeyableList(Array.Empty<VRCConstraintSource>());

        private bool _frozen;
        private Vector3 _frozenPosition;
        private Quaternion _frozenRotation;
        private Vector3 _frozenScale;

        private void OnEnable()
        {
            VRCConstraintManager.Register(this);
        }

        private void OnDisable()
        {
            VRCConstraintManager.Unregister(this);
        }

        /// <summary>
        /// The transform the constraint drives: TargetTransform when set, else its own.
        /// </summary>
        public Transform GetEffectiveTargetTransform()
        {
            return TargetTransform != null ? TargetTransform : transform;
        }

        public bool AffectsAnyAxis()
        {
            for (int axis = 0; axis < 3; ++axis)
            {
                if (AffectsPosition(axis) || AffectsRotation(axis) || AffectsScale(axis))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps the current pose: bakes it into the at-rest values and the offsets, then sets
        /// IsActive and Locked.
        /// </summary>
        public void ActivateConstraint()
        {
            Transform target = GetEffectiveTargetTransform();
            if (target != null)
            {
                Bake(target, BakeOptions.RewriteAtRest | BakeOptions.RewriteOffset);
            }
            IsActive = true;
            Locked = true;
        }

        /// <summary>
        /// Resets the at-rest values and the offsets, snaps the target onto its sources, then sets
        /// IsActive and Locked.
        /// </summary>
        public void ZeroConstraint()
        {
            ResetAtRestAndOffsets();
            Transform target = GetEffectiveTargetTransform();
            if (target != null)
            {
                SolveConstraint(target);
            }
            IsActive = true;
            Locked = true;
        }

        /// <summary>
        /// Re-derives the at-rest values and/or the offsets from the current pose, so that moving
        /// an unlocked constraint's target keeps it where it was put. Does nothing while locked,
        /// inactive or playing (a playing constraint is always locked). True when a value changed.
        /// </summary>
        public bool TryBakeCurrentOffsets(BakeOptions options)
        {
            if (Locked || !IsActive || Application.isPlaying)
            {
                return false;
            }
            Transform target = GetEffectiveTargetTransform();
            return target != null && Bake(target, options);
        }

        /// <summary>
        /// One update: a locked (or playing) constraint drives its target, holding the affected
        /// axes at their world pose while FreezeToWorld is on; an unlocked one in edit mode
        /// rebakes its values from the pose instead.
        /// </summary>
        internal void Solve()
        {
            if (!Locked && !Application.isPlaying)
            {
                TryBakeCurrentOffsets(BakeOptions.RewriteAtRest | BakeOptions.RewriteOffset);
                return;
            }
            Transform target = GetEffectiveTargetTransform();
            if (target == null)
            {
                return;
            }
            if (FreezeToWorld && AffectsAnyAxis())
            {
                if (!_frozen)
                {
                    _frozen = true;
                    _frozenPosition = target.position;
                    _frozenRotation = target.rotation;
                    _frozenScale = target.lossyScale;
                }
                SolveConstraint(target);
                HoldFrozenAxes(target);
                return;
            }
            if (_frozen)
            {
                _frozen = false;
                if (RebakeOffsetsWhenUnfrozen)
                {
                    Bake(target, BakeOptions.RewriteOffset);
                }
            }
            SolveConstraint(target);
        }

        protected abstract void SolveConstraint(Transform target);

        protected abstract bool Bake(Transform target, BakeOptions options);

        protected abstract void ResetAtRestAndOffsets();

        protected virtual bool AffectsPosition(int axis)
        {
            return false;
        }

        protected virtual bool AffectsRotation(int axis)
        {
            return false;
        }

        protected virtual bool AffectsScale(int axis)
        {
            return false;
        }

        private void HoldFrozenAxes(Transform target)
        {
            if (AffectsPosition(0) || AffectsPosition(1) || AffectsPosition(2))
            {
                target.position = Pick(_frozenPosition, target.position, AffectsPosition);
            }
            if (AffectsRotation(0) || AffectsRotation(1) || AffectsRotation(2))
            {
                target.rotation = PickRotation(_frozenRotation, target.rotation, AffectsRotation);
            }
            if (AffectsScale(0) || AffectsScale(1) || AffectsScale(2))
            {
                SetWorldScale(target, Pick(_frozenScale, target.lossyScale, AffectsScale));
            }
        }

        protected Vector3 ReadPosition(Transform t)
        {
            return SolveInLocalSpace ? t.localPosition : t.position;
        }

        protected Quaternion ReadRotation(Transform t)
        {
            return SolveInLocalSpace ? t.localRotation : t.rotation;
        }

        protected Vector3 ReadScale(Transform t)
        {
            return SolveInLocalSpace ? t.localScale : t.lossyScale;
        }

        /// <summary>
        /// Writes the blend of the at-rest position (local) and the constrained one to the
        /// affected axes, the at-rest value to the others.
        /// </summary>
        protected void DrivePosition(Transform target, Vector3 atRest, bool solved, Vector3 constrained)
        {
            Transform parent = target.parent;
            Vector3 rest = SolveInLocalSpace || parent == null ? atRest : parent.TransformPoint(atRest);
            Vector3 value = Pick(solved ? Vector3.LerpUnclamped(rest, constrained, GlobalWeight) : rest, rest, AffectsPosition);
            if (SolveInLocalSpace)
            {
                target.localPosition = value;
            }
            else
            {
                target.position = value;
            }
        }

        protected void DriveRotation(Transform target, Vector3 atRestEuler, bool solved, Quaternion constrained)
        {
            Transform parent = target.parent;
            Quaternion rest = SolveInLocalSpace || parent == null ? Quaternion.Euler(atRestEuler) : parent.rotation * Quaternion.Euler(atRestEuler);
            Quaternion value = PickRotation(solved ? Quaternion.SlerpUnclamped(rest, constrained, GlobalWeight) : rest, rest, AffectsRotation);
            if (SolveInLocalSpace)
            {
                target.localRotation = value;
            }
            else
            {
                target.rotation = value;
            }
        }

        protected void DriveScale(Transform target, Vector3 atRest, bool solved, Vector3 constrained)
        {
            Transform parent = target.parent;
            Vector3 rest = SolveInLocalSpace || parent == null ? atRest : Vector3.Scale(parent.lossyScale, atRest);
            Vector3 value = Pick(solved ? Vector3.LerpUnclamped(rest, constrained, GlobalWeight) : rest, rest, AffectsScale);
            if (SolveInLocalSpace)
            {
                target.localScale = value;
            }
            else
            {
                SetWorldScale(target, value);
            }
        }

        /// <summary>
        /// The weighted average of a value read from each source that has a transform; false when
        /// no such source carries weight.
        /// </summary>
        protected bool TryBlendVectors(Func<VRCConstraintSource, Vector3> read, out Vector3 result)
        {
            Vector3 sum = Vector3.zero;
            float total = 0f;
            for (int i = 0; i < Sources.Count; ++i)
            {
                VRCConstraintSource source = Sources[i];
                if (source.SourceTransform == null)
                {
                    continue;
                }
                sum += read(source) * source.Weight;
                total += source.Weight;
            }
            result = total > 0f ? sum / total : Vector3.zero;
            return total > 0f;
        }

        /// <summary>
        /// The weighted (normalised) average of a rotation read from each source that has a
        /// transform; false when no such source carries weight.
        /// </summary>
        protected bool TryBlendRotations(Func<VRCConstraintSource, Quaternion> read, out Quaternion result)
        {
            Quaternion sum = new Quaternion(0f, 0f, 0f, 0f);
            Quaternion first = Quaternion.identity;
            bool any = false;
            float total = 0f;
            for (int i = 0; i < Sources.Count; ++i)
            {
                VRCConstraintSource source = Sources[i];
                if (source.SourceTransform == null)
                {
                    continue;
                }
                Quaternion q = read(source);
                if (!any)
                {
                    first = q;
                    any = true;
                }
                // q and -q are the same rotation; the one nearer the first source is summed.
                float signedWeight = Quaternion.Dot(first, q) < 0f ? -source.Weight : source.Weight;
                sum = new Quaternion(sum.x + q.x * signedWeight, sum.y + q.y * signedWeight, sum.z + q.z * signedWeight, sum.w + q.w * signedWeight);
                total += source.Weight;
            }
            float length = Mathf.Sqrt(sum.x * sum.x + sum.y * sum.y + sum.z * sum.z + sum.w * sum.w);
            result = length > 1e-6f ? new Quaternion(sum.x / length, sum.y / length, sum.z / length, sum.w / length) : first;
            return total > 0f;
        }

        /// <summary>
        /// Stores a baked vector unless it is already (nearly) the stored one; true when stored.
        /// </summary>
        protected static bool BakeVector(ref Vector3 field, Vector3 value)
        {
            if ((field - value).sqrMagnitude < 1e-10f)
            {
                return false;
            }
            field = value;
            return true;
        }

        /// <summary>
        /// Stores a baked rotation as Euler degrees unless the stored angles already give it.
        /// </summary>
        protected static bool BakeEuler(ref Vector3 field, Quaternion value)
        {
            Quaternion stored = Quaternion.Euler(field);
            float sign = Quaternion.Dot(stored, value) < 0f ? -1f : 1f;
            if (Mathf.Abs(stored.x - sign * value.x) < 1e-5f && Mathf.Abs(stored.y - sign * value.y) < 1e-5f
                && Mathf.Abs(stored.z - sign * value.z) < 1e-5f && Mathf.Abs(stored.w - sign * value.w) < 1e-5f)
            {
                return false;
            }
            field = value.eulerAngles;
            return true;
        }

        private static Vector3 Pick(Vector3 affected, Vector3 other, Func<int, bool> affects)
        {
            return new Vector3(affects(0) ? affected.x : other.x, affects(1) ? affected.y : other.y, affects(2) ? affected.z : other.z);
        }

        /// <summary>
        /// Takes the affected Euler axes from one rotation and the rest from the other.
        /// </summary>
        private static Quaternion PickRotation(Quaternion affected, Quaternion other, Func<int, bool> affects)
        {
            bool all = affects(0) && affects(1) && affects(2);
            bool none = !affects(0) && !affects(1) && !affects(2);
            return all ? affected : none ? other : Quaternion.Euler(Pick(affected.eulerAngles, other.eulerAngles, affects));
        }

        private static void SetWorldScale(Transform target, Vector3 worldScale)
        {
            Vector3 parentScale = target.parent != null ? target.parent.lossyScale : Vector3.one;
            target.localScale = new Vector3(
                parentScale.x != 0f ? worldScale.x / parentScale.x : worldScale.x,
                parentScale.y != 0f ? worldScale.y / parentScale.y : worldScale.y,
                parentScale.z != 0f ? worldScale.z / parentScale.z : worldScale.z);
        }
    }
}
