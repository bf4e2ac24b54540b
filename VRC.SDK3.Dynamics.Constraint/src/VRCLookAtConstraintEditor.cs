/*
 * Inspector for look-at constraints and their subclasses, built on the world-up editor's rotation
 * fields. It draws no freeze-axes toggles. In the early section it shows either the world-up
 * object or the roll value, depending on the use-up flag.
 */
using UnityEditor;
using UnityEngine;
using VRC.Dynamics.ManagedTypes;

namespace VRC.SDK3.Dynamics.Constraint
{
    [CustomEditor(typeof(VRCLookAtConstraintBase), editorForChildClasses: true)]
    [CanEditMultipleObjects]
    public class VRCLookAtConstraintEditor : VRCWorldUpConstraintEditor<VRCLookAtConstraintBase>
    {
        private SerializedProperty _propUseUpTransform;
        private SerializedProperty _propRoll;

        protected override void OnEnable()
        {
            base.OnEnable();

            // The handles are looked up once per enable and reused by every draw call; a name that
            // matches no field would leave a handle null.
            _propUseUpTransform = serializedObject.FindProperty(nameof(VRCLookAtConstraintBase.UseUpTransform));
            _propRoll = serializedObject.FindProperty(nameof(VRCLookAtConstraintBase.Roll));
        }

        protected override void DrawFreezeAxesToggles()
        {
            // This editor does not support the axes toggles.
        }
        
        protected override void DrawEarlyProperties()
        {
            EditorGUILayout.PropertyField(
                _propUseUpTransform,
                new GUIContent("Use Up Object"));
            
            // Draw only the appropriate property for the bool.
            if (_propUseUpTransform.hasMultipleDifferentValues == false)
            {
                if (_propUseUpTransform.boolValue)
                {
                    EditorGUILayout.PropertyField(
                        PropWorldUpTransform,
                        new GUIContent("World Up Object"));
                }
                else
                {
                    EditorGUILayout.PropertyField(
                        _propRoll,
                        new GUIContent("Roll"));
                }
            }
        }
    }
}
