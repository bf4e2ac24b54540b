/*
 * Inspector for position constraints and their subclasses. It supplies the base editor's hooks
 * with position-only parts: at-rest and offset vectors, one freeze-axes group, and an at-rest
 * apply that sets only local position.
 */
using UnityEditor;
using UnityEngine;
using VRC.Dynamics.ManagedTypes;

namespace VRC.SDK3.Dynamics.Constraint
{
    [CustomEditor(typeof(VRCPositionConstraintBase), editorForChildClasses: true)]
    [CanEditMultipleObjects]
    public class VRCPositionConstraintEditor : VRCConstraintEditor<VRCPositionConstraintBase>
    {
        private SerializedProperty _propPositionAtRest;
        private SerializedProperty _propPositionOffset;
        private FreezeAxesProperty _propPositionAxes;

        protected override void OnEnable() {
            base.OnEnable();

            // The lookups use nameof so they follow the field names; a name with no matching
            // serialized field would leave the handle null.
            _propPositionAtRest = serializedObject.FindProperty(nameof(VRCPositionConstraintBase.PositionAtRest));

            _propPositionOffset = serializedObject.FindProperty(nameof(VRCPositionConstraintBase.PositionOffset));

            _propPositionAxes = new FreezeAxesProperty(
              serializedObject,
              "Freeze Position Axes",
              nameof(VRCPositionConstraintBase.AffectsPositionX));
        }

        protected override void DrawAtRest()
        {
            EditorGUILayout.PropertyField(
                _propPositionAtRest,
                new GUIContent("Position At Rest"));
        }

        protected override void DrawOffset()
        {
            EditorGUILayout.PropertyField(
                _propPositionOffset,
                new GUIContent("Position Offset"));
        }

        protected override void DrawFreezeAxesToggles()
        {
            _propPositionAxes.Draw();
        }

        protected override void ApplyAtRest(Transform targetTransform)
        {
            // Rotation and scale are left as they are; for example, (0, 1, 0) places the object
            // one unit along its parent's up axis from the parent's origin.
            targetTransform.localPosition = _propPositionAtRest.vector3Value;
        }
    }
}
