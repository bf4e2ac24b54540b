/*
 * Inspector for scale constraints and their subclasses. It supplies the base editor's hooks with
 * scale-only parts: at-rest and offset vectors, one freeze-axes group, and an at-rest apply that
 * sets only local scale.
 */
using UnityEditor;
using UnityEngine;
using VRC.Dynamics.ManagedTypes;

namespace VRC.SDK3.Dynamics.Constraint
{
    [CustomEditor(typeof(VRCScaleConstraintBase), editorForChildClasses: true)]
    [CanEditMultipleObjects]
    public class VRCScaleConstraintEditor : VRCConstraintEditor<VRCScaleConstraintBase>
    {
        private SerializedProperty _propScaleAtRest;
        private SerializedProperty _propScaleOffset;
        private FreezeAxesProperty _propScaleAxes;

        protected override void OnEnable()
        {
            base.OnEnable();

            _propScaleAtRest = serializedObject.FindProperty(nameof(VRCScaleConstraintBase.ScaleAtRest));

            _propScaleOffset = serializedObject.FindProperty(nameof(VRCScaleConstraintBase.ScaleOffset));

            // The freeze group is built from the name of the X-axis scale flag.
            _propScaleAxes = new FreezeAxesProperty(
              serializedObject,
              "Freeze Scale Axes",
              nameof(VRCScaleConstraintBase.AffectsScaleX));
        }

        protected override void DrawAtRest()
        {
            EditorGUILayout.PropertyField(
                _propScaleAtRest,
                new GUIContent("Scale At Rest"));
        }

        protected override void DrawOffset()
        {
            EditorGUILayout.PropertyField(
                _propScaleOffset,
                new GUIContent("Scale Offset"));
        }

        protected override void DrawFreezeAxesToggles()
        {
            _propScaleAxes.Draw();
        }

        protected override void ApplyAtRest(Transform targetTransform)
        {
            // Sets local scale directly, so (2, 2, 2) doubles the object's size relative to its
            // parent, and the offset vector plays no part here.
            targetTransform.localScale = _propScaleAtRest.vector3Value;
        }
    }
}
