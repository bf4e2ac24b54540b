/*
 * Draws one constraint source in the inspector as a foldout. Its label adds the source transform's
 * name when one is set. When expanded it shows the transform field and a weight slider, plus
 * position and rotation offsets only when the inspected object is a parent constraint. Layout is
 * counted in rows: GetPropertyHeight reserves them through CalculateRequiredVerticalHeight, and
 * DoGUI places each field with GetPropertyRect, so both must agree on the row count. Any offset
 * edit sets the static OffsetChanged flag, which is shared by every drawer and stays set until
 * ResetOffsetChangedCheck clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEditor;
using VRC.Dynamics;
using VRC.SDK3.Dynamics.Constraint.Components;

namespace VRC.SDK3.Dynamics.Constraint
{
    [CustomPropertyDrawer(typeof(VRCConstraintSource))]
    public class VRCConstraintSourcePropertyDrawer : PropertyDrawer
    {
        /// <summary>
        /// Free-edit toggle per source, keyed by property path, so each list element keeps its own
        /// state across repaints.
        /// </summary>
        private static readonly Dictionary<string, bool> _freeEditStates = new Dictionary<string, bool>();
        /// <summary>
        /// In a narrow inspector a vector field wraps onto a second row, so both the layout and the
        /// height consult this.
        /// </summary>
        private static bool IsInspectorThin => Screen.width < 332;

        /// <summary>
        /// Keep track of an individual editor instance receiveing an Offset change.
        /// </summary>
        public static bool OffsetChanged
        {
            get;
            private set;
        }

        public override void OnGUI(Rect fullRect, SerializedProperty property, GUIContent label)
        {
            // Paired with EndProperty in the finally block, so the property scope stays balanced
            // even if drawing throws.
            EditorGUI.BeginProperty(fullRect, label, property);

            try
            {
                DoGUI(fullRect, property, label);
            }
            finally
            {
                EditorGUI.EndProperty();
            }
        }

        internal static void DoGUI(Rect fullRect, SerializedProperty property, GUIContent label)
        {
            // Handle case of the entire element being disposed of while the property is being drawn.
            var propertyTransform = property.FindPropertyRelative(nameof(VRCConstraintSource.SourceTransform));
            if (propertyTransform == null)
            {
                return;
            }

            var storePath = property.propertyPath;

            fullRect.xMin += 12f;

            var freeEditSlider = new ConstraintFreeEditSlider(property.FindPropertyRelative(nameof(VRCConstraintSource.Weight)), "Weight");

            // When collapsed, the foldout gets the whole rect, which is one row tall according to
            // CalculateRequiredVerticalHeight.
            var srcTransformLabelRect = property.isExpanded ? GetPropertyRect(fullRect, rowUnderCurrent: 0) : fullRect;

            Transform srcTransformRef = propertyTransform.objectReferenceValue as Transform;
            // Falls back to the plain label when no transform is set or the selected objects
            // disagree; otherwise a label "Element 0" with transform "Hand" becomes "Element 0
            // [Hand]".
            GUIContent labelContent =
                srcTransformRef == null || propertyTransform.hasMultipleDifferentValues ?
                label : new GUIContent(label.text + " [" + srcTransformRef.name + "]");

            property.isExpanded = EditorGUI.Foldout(srcTransformLabelRect, property.isExpanded, labelContent);
            if (property.isExpanded)
            {
                int oldIndent = EditorGUI.indentLevel;
                // Indent is zeroed so the nested fields line up with the shifted rect, and it is
                // restored after the expanded block.
                EditorGUI.indentLevel = 0;
                EditorGUI.PropertyField(
                    GetPropertyRect(fullRect, rowUnderCurrent: 1),
                    propertyTransform,
                    new GUIContent("Source Transform"));

                Rect freeEditRect = GetPropertyRect(fullRect, rowUnderCurrent: 2);
                // The first time a path is seen, free edit starts on if the stored weight lies
                // outside the slider's range, so that value stays editable; after that the state
                // the slider returns is kept.
                _freeEditStates.TryAdd(storePath, freeEditSlider.IsValueOutOfRange);
                _freeEditStates[storePath] = freeEditSlider.Draw(freeEditRect, _freeEditStates[storePath]);

                // offsetPropDisabled is true when the parent constraint is locked, which greys the
                // offsets out without hiding them.
                if (GetShouldDrawOffsets(property, out bool offsetPropDisabled))
                {
                    EditorGUI.BeginChangeCheck();
                    EditorGUI.BeginDisabledGroup(offsetPropDisabled);

                    // Rows 0 to 2 hold the foldout, transform and weight, so the offsets start at
                    // row 3.
                    int rowUnderCurrentOffset = 3;

                    EditorGUI.PropertyField(
                        GetPropertyRect(fullRect, rowUnderCurrent: rowUnderCurrentOffset++),
                        property.FindPropertyRelative(nameof(VRCConstraintSource.ParentPositionOffset)),
                        new GUIContent("Position Offset"));

                    // The skipped row gives the wrapped position offset rows 3 and 4, which moves
                    // rotation to rows 5 and 6, matching the 7 rows reserved for a thin inspector.
                    if (IsInspectorThin)
                    {
                        rowUnderCurrentOffset++;
                    }

                    EditorGUI.PropertyField(
                        GetPropertyRect(fullRect, rowUnderCurrent: rowUnderCurrentOffset++),
                        property.FindPropertyRelative(nameof(VRCConstraintSource.ParentRotationOffset)),
                        new GUIContent("Rotation Offset"));

                    EditorGUI.EndDisabledGroup();

                    // Report if there is an actual change to an offset in the displayed constraint property.
                    OffsetChanged |= EditorGUI.EndChangeCheck();
                }

                EditorGUI.indentLevel = oldIndent;
            }
        }

        /// <summary>
        /// This is the only place the flag is cleared, since drawing only ORs true into it.
        /// </summary>
        public static void ResetOffsetChangedCheck()
        {
            OffsetChanged = false;
        }

        private static bool GetShouldDrawOffsets(SerializedProperty property, out bool disabled)
        {
            // When several objects are edited, only the first target decides whether offsets are
            // shown.
            var constraint = property.serializedObject.targetObject as VRCParentConstraint;
            if (constraint != null)
            {
                disabled = constraint.Locked;
                return true;
            }
            else
            {
                disabled = false;
                return false;
            }
        }

        /// <summary>
        /// Row counts are 1 when collapsed, 3 when expanded without offsets, 5 with offsets, and 7
        /// with offsets in a thin inspector. At 21.6 pixels per row, 5 rows give 108 pixels.
        /// </summary>
        internal static float CalculateRequiredVerticalHeight(SerializedProperty property)
        {
            int rows;

            if (property.isExpanded == false)
            {
                rows = 1;
            }
            else
            {

                if (GetShouldDrawOffsets(property, out _) == false)
                {
                    rows = 3;
                }
                else if (IsInspectorThin)
                {
                    rows = 7;
                }
                else
                {
                    rows = 5;
                }
            }

            return 21.6f * rows;
        }

        /// <summary>
        /// Rows start 22 pixels apart and are 18 tall; for example, row 3 begins 66 pixels below
        /// the top of the rect.
        /// </summary>
        private static Rect GetPropertyRect(Rect fullRect, int rowUnderCurrent)
        {
            return new Rect(
                fullRect.x,
                fullRect.y + 22f * rowUnderCurrent,
                fullRect.width,
                18);
        }

        public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {
            return CalculateRequiredVerticalHeight(property);
        }
    }
}
