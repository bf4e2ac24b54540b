/*
 * Inspector for rotation constraints and their subclasses. It supplies the base editor's hooks
 * with rotation-only parts: at-rest and offset vectors, one freeze-axes group, and an at-rest
 * apply that sets only local rotation.
 */
using UnityEditor;
using UnityEngine;
using VRC.Dynamics.ManagedTypes;

namespace VRC.SDK3.Dynamics.Constraint
{
    [CustomEditor(typeof(VRCRotationConstraintBase), editorForChildClasses: true)]
    [CanEditMultipleObjects]
    public class VRCRotationConstraintEditor : VRCConstraintEditor<VRCRotationConstraintBase>
    {
        private SerializedProperty _propRotationAtRest;
        private SerializedProperty _propRotationOffset;
        private FreezeAxesProperty _propRotationAxes;

        protected override void OnEnable()
        {
            base.OnEnable();

            _propRotationAtRest = serializedObject.FindProperty(nameof(VRCRotationConstraintBase.RotationAtRest));

            // Found once per enable and drawn by DrawOffset; a name with no matching field would
            // leave this null.
            _propRotationOffset = serializedObject.FindProperty(nameof(VRCRotationConstraintBase.RotationOffset));

            _propRotationAxes = new FreezeAxesProperty(
              serializedObject,
              "Freeze Rotation Axes",
              nameof(VRCRotationConstraintBase.AffectsRotationX));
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

        protected override void DrawFreezeAxesToggles()
        {
            _propRotationAxes.Draw();
        }

        protected override void ApplyAtRest(Transform targetTransform)
        {
            // The stored vector is Euler angles in degrees, so (0, 0, 180) flips the object about
            // the parent's Z axis, while position and scale stay as they are.
            targetTransform.localRotation = Quaternion.Euler(_propRotationAtRest.vector3Value);
        }
    }
}
