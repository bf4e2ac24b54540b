using UnityEditor;
using UnityEngine;

namespace VRC.SDK3.Dynamics.Constraint
{
    /// <summary>
    /// Draws a weight field that is a 0..1 slider normally and an unclamped float field when free
    /// edit is on.
    /// </summary>
    public class ConstraintFreeEditSlider
    {
        private readonly SerializedProperty _floatProperty;
        private readonly string _floatPropertyLabel;

        private const int FreeEditToggleWidth = 70;
        private const int FreeEditToggleMargin = 5;

        public ConstraintFreeEditSlider(SerializedProperty floatProperty, string label)
        {
            _floatProperty = floatProperty;
            _floatPropertyLabel = label;
        }

        /// <summary>
        /// Draws the constraint slider property field and the free edit toggle onto the specified rect.
        /// The return value is a boolean specifying whether Free Edit has been enabled
        /// via the toggle this update or is already enabled due to an out of range value.
        /// Used to pass this state back into this method on future draw calls.
        /// </summary>
        public bool Draw(Rect fullWeightRect, bool freeEditEnabled)
        {
            Rect freeEditRect = new Rect(fullWeightRect.x + fullWeightRect.width - FreeEditToggleWidth, fullWeightRect.y, FreeEditToggleWidth,
                fullWeightRect.height);

            Rect weightPropertyRect = new Rect(fullWeightRect.x, fullWeightRect.y,
                fullWeightRect.width - FreeEditToggleWidth - FreeEditToggleMargin, fullWeightRect.height);

            // The toggle is drawn first so a click this frame already switches which field is
            // drawn below.
            freeEditEnabled = EditorGUI.ToggleLeft(freeEditRect, "Free edit", freeEditEnabled);

            if (freeEditEnabled)
            {
                // Writing floatValue directly allows values outside 0..1, which the slider below
                // would clamp.
                _floatProperty.floatValue = EditorGUI.FloatField(weightPropertyRect, _floatPropertyLabel, _floatProperty.floatValue);
            }
            else
            {
                EditorGUI.Slider(weightPropertyRect, _floatProperty, 0f, 1f, new GUIContent(_floatPropertyLabel));
            }

            return freeEditEnabled;
        }

        /// <summary>
        /// True when the stored weight lies outside 0..1, so free edit must stay on or the slider
        /// would clamp it.
        /// </summary>
        public bool IsValueOutOfRange
        {
            get
            {
                float value = _floatProperty.floatValue;
                return value < 0f || value > 1f;
            }
        }
    }
}
