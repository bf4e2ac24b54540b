/*
 * Shared base for editors of constraints that have a world-up transform. It supplies the rotation
 * at-rest and offset fields and an at-rest apply that sets local rotation from Euler angles. It
 * fetches the world-up property without drawing it, so a subclass such as the look-at editor
 * chooses where it appears.
 */
using UnityEditor;
using UnityEngine;
using VRC.Dynamics.ManagedTypes;

namespace VRC.SDK3.Dynamics.Constraint
{
    public abstract class VRCWorldUpConstraintEditor<T> : VRCConstraintEditor<T>
        where T : VRCWorldUpConstraintBase
    {
        private SerializedProperty _propRotationAtRest;
        private SerializedProperty _propRotationOffset;

        /// <summary>
        /// Protected so subclasses can draw it; it is assigned in OnEnable, so it is unset before
        /// that runs.
        /// </summary>
        protected SerializedProperty PropWorldUpTransform;

        protected override void OnEnable()
        {
            base.OnEnable();

            _propRotationAtRest = serializedObject.FindProperty(nameof(VRCWorldUpConstraintBase.RotationAtRest));
            _propRotationOffset = serializedObject.FindProperty(nameof(VRCWorldUpConstraintBase.RotationOffset));
            PropWorldUpTransform = serializedObject.FindProperty(nameof(VRCWorldUpConstraintBase.WorldUpTransform));
        }

        protected override void DrawAtRest()
        {
            EditorGUILayout.PropertyField(
                _propRotationAtRest,
                new GUIContent("Rotation At Rest"));
        }

        protected override void DrawOffset()
        {
            EditorGUILayout.PropertyField(
                _propRotationOffset,
                new GUIContent("Rotation Offset"));
        }

        protected override void ApplyAtRest(Transform targetTransform)
        {
            targetTransform.localRotation = Quaternion.Euler(_propRotationAtRest.vector3Value);
        }
    }
}
