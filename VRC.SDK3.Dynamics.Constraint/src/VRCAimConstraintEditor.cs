/*
 * Provides the inspector for aim constraints by filling in the drawing hooks of the shared
 * constraint editor. OnEnable caches the serialized fields once the base editors have set up
 * theirs. DrawEarlyProperties draws the aim and up vectors, the world-up type, and only the
 * world-up fields that type uses. DrawFreezeAxesToggles draws the three rotation-axis checkboxes
 * inside the base editor's Constraint Settings foldout.
 */
using UnityEditor;
using UnityEngine;
using VRC.Dynamics;
using VRC.Dynamics.ManagedTypes;

namespace VRC.SDK3.Dynamics.Constraint
{
    /// <summary>
    /// The second argument makes this editor apply to subclasses of VRCAimConstraintBase as well.
    /// Multi-object editing means a field can hold different values across the selection, which
    /// DrawEarlyProperties checks for.
    /// </summary>
    [CustomEditor(typeof(VRCAimConstraintBase), true)]
    [CanEditMultipleObjects]
    public class VRCAimConstraintEditor : VRCWorldUpConstraintEditor<VRCAimConstraintBase>
    {
        private FreezeAxesProperty _propRotationAxes;
        private SerializedProperty _propAimAxis;
        private SerializedProperty _propUpAxis;
        private SerializedProperty _propWorldUp;
        private SerializedProperty _propWorldUpVector;

        protected override void OnEnable()
        {
            // The base editors' OnEnable runs first, so their shared properties are found before
            // this class adds its own.
            base.OnEnable();

            // MultiPropertyField in FreezeAxesProperty starts at AffectsRotationX and steps
            // through the properties after it, one per X, Y and Z label. The Y and Z flags must
            // therefore follow it in serialized order.
            _propRotationAxes = new FreezeAxesProperty(serializedObject, "Freeze Rotation Axes", "AffectsRotationX");
            _propAimAxis = serializedObject.FindProperty("AimAxis");
            _propUpAxis = serializedObject.FindProperty("UpAxis");
            _propWorldUp = serializedObject.FindProperty("WorldUp");
            _propWorldUpVector = serializedObject.FindProperty("WorldUpVector");
        }

        protected override void DrawFreezeAxesToggles()
        {
            _propRotationAxes.Draw();
        }

        protected override void DrawEarlyProperties()
        {
            EditorGUILayout.PropertyField(_propAimAxis, new GUIContent("Aim Vector"));
            EditorGUILayout.PropertyField(_propUpAxis, new GUIContent("Up Vector"));

            EditorGUILayout.PropertyField(_propWorldUp, new GUIContent("World Up Type"));
            // If the selection mixes world-up types, neither dependent field is drawn, because
            // intValue would reflect only one of the selected objects.
            if (!_propWorldUp.hasMultipleDifferentValues)
            {
                // The world-up type is stored as an enum, so its integer value is cast back to
                // compare it against the named types.
                VRCConstraintBase.WorldUpType currentValue = (VRCConstraintBase.WorldUpType)_propWorldUp.intValue;
                // The up vector is only shown for the ObjectRotationUp and VectorUp types.
                if (currentValue == VRCConstraintBase.WorldUpType.ObjectRotationUp || currentValue == VRCConstraintBase.WorldUpType.VectorUp)
                {
                    EditorGUILayout.PropertyField(_propWorldUpVector, new GUIContent("World Up Vector"));
                }

                // The up object is only shown for ObjectUp and ObjectRotationUp; ObjectRotationUp
                // shows both fields.
                if (currentValue == VRCConstraintBase.WorldUpType.ObjectUp || currentValue == VRCConstraintBase.WorldUpType.ObjectRotationUp)
                {
                    EditorGUILayout.PropertyField(PropWorldUpTransform, new GUIContent("World Up Object"));
                }
            }
        }
    }
}
