/*
 * Inspector for parent constraints and their subclasses. It fills the base editor's hooks for both
 * position and rotation: two at-rest fields, one freeze-axes group for each, and an at-rest apply
 * that writes local position and rotation together. It draws no offset fields of its own.
 */
using UnityEditor;
using VRC.Dynamics.ManagedTypes;
using UnityEngine;

namespace VRC.SDK3.Dynamics.Constraint
{
    [CustomEditor(typeof(VRCParentConstraintBase), editorForChildClasses: true)]
    [CanEditMultipleObjects]
    public class VRCParentConstraintEditor : VRCConstraintEditor<VRCParentConstraintBase>
    {
        private SerializedProperty _propPositionAtRest;
        private FreezeAxesProperty _propPositionAxes;

        private SerializedProperty _propRotationAtRest;
        private FreezeAxesProperty _propRotationAxes;

        protected override void OnEnable()
        {
            base.OnEnable();

            _propPositionAtRest = serializedObject.FindProperty(nameof(VRCParentConstraintBase.PositionAtRest));
            // Each freeze group is built from the name of its X-axis flag, giving one group for
            // position and one for rotation.
            _propPositionAxes = new FreezeAxesProperty(
              serializedObject,
              "Freeze Position Axes",
              nameof(VRCParentConstraintBase.AffectsPositionX));

            _propRotationAtRest = serializedObject.FindProperty(nameof(VRCParentConstraintBase.RotationAtRest));
            _propRotationAxes = new FreezeAxesProperty(
              serializedObject,
              "Freeze Rotation Axes",
              nameof(VRCParentConstraintBase.AffectsRotationX));
        }

        protected override void DrawAtRest()
        {
            EditorGUILayout.PropertyField(
                _propPositionAtRest,
                new GUIContent("Position At Rest"));

            EditorGUILayout.PropertyField(
                _propRotationAtRest,
                new GUIContent("Rotation At Rest"));
        }

        protected override void DrawOffset()
        {
            // This editor does not have any more Offset properties to draw.
        }

        protected override void DrawFreezeAxesToggles()
        {
            _propPositionAxes.Draw();

            _propRotationAxes.Draw();
        }

        protected override void ApplyAtRest(Transform targetTransform)
        {
            // Local values are written, so the result is relative to the transform's parent.
            targetTransform.localPosition = _propPositionAtRest.vector3Value;
            // The stored vector is Euler angles in degrees; for example, (0, 90, 0) gives a
            // quarter turn about the parent's Y axis.
            targetTransform.localRotation = Quaternion.Euler(_propRotationAtRest.vector3Value);
        }
    }
}
