/*
 * Draws a shared inspector for constraint components, with subclasses supplying the type-specific
 * fields. OnInspectorGUI is sealed and keeps a fixed order: refresh the serialized object, draw
 * the Activate and Zero buttons, Is Active and weight, the subclass hooks, the sources and the
 * advanced settings, then apply the edits. After applying, it clears dangling source references.
 * It then runs exactly one action on each target, chosen in this priority: Activate, Zero, an
 * at-rest change, an offset change, or else a rebake of the current offsets. Offset changes are
 * detected both by a local change check and by a static flag on the source drawer, which is reset
 * after it is read.
 */
using System;
using UnityEditor;
using UnityEngine;
using VRC.Dynamics;

namespace VRC.SDK3.Dynamics.Constraint
{
    public abstract class VRCConstraintEditor<T> : Editor where T : VRCConstraintBase
    {
        private SerializedProperty _propIsActive;
        private ConstraintFreeEditSlider _globalWeightSlider;
        private SerializedProperty _propTargetTransform;
        private SerializedProperty _propSolveInLocalSpace;
        private SerializedProperty _propFreezeToWorld;
        private SerializedProperty _propRebakeOffsetsWhenUnfrozen;
        private SerializedProperty _propLocked;
        private SerializedProperty _propSources;

        /// <summary>
        /// Free-edit state lasts across redraws. OnEnable seeds it from IsValueOutOfRange, so a
        /// weight already outside 0 to 1 opens in the plain float field rather than the 0-to-1
        /// slider.
        /// </summary>
        private bool _freeEditEnabled;

        /// <summary>
        /// Both foldouts start collapsed and are remembered only for the life of this editor
        /// instance.
        /// </summary>
        private bool _constraintSettingsFoldoutState;
        private bool _advancedFoldoutState;

        protected virtual void OnEnable()
        {
            _propIsActive = serializedObject.FindProperty("IsActive");
            _globalWeightSlider = new ConstraintFreeEditSlider(serializedObject.FindProperty("GlobalWeight"), "Weight");
            // Reads the weight as it stands when the editor is enabled, before any drawing
            // happens.
            _freeEditEnabled = _globalWeightSlider.IsValueOutOfRange;
            _propTargetTransform = serializedObject.FindProperty("TargetTransform");
            _propSolveInLocalSpace = serializedObject.FindProperty("SolveInLocalSpace");
            _propFreezeToWorld = serializedObject.FindProperty("FreezeToWorld");
            _propRebakeOffsetsWhenUnfrozen = serializedObject.FindProperty("RebakeOffsetsWhenUnfrozen");
            _propLocked = serializedObject.FindProperty("Locked");
            _propSources = serializedObject.FindProperty("Sources");
        }

        /// <summary>
        /// Sealed so subclasses can change the layout only through the abstract and virtual drawing
        /// hooks.
        /// </summary>
        public sealed override void OnInspectorGUI()
        {
            // Pulls the current component values into the serialized object before any field is
            // drawn.
            serializedObject.Update();

            // The typed copies are used after the serialized edits are applied, to call constraint
            // methods on the components directly.
            T[] targetConstraints = new T[targets.Length];
            for (int i = 0; i < targets.Length; ++i)
            {
                targetConstraints[i] = (T)targets[i];
            }

            // Shown only outside Play mode, and only when the manager reports that constraint jobs
            // cannot run in edit mode.
            if (!VRC.Dynamics.VRCConstraintManager.CanExecuteConstraintJobsInEditMode && !Application.isPlaying)
            {
                EditorGUILayout.HelpBox(
                    @"""Execute WeldaRia Constraints in Edit Mode"" is disabled in the SDK Control Panel. Constraints will only run during Play mode.",
                    MessageType.Warning);
            }

            EditorGUILayout.BeginHorizontal();
            // The button presses are only recorded here. They are acted on after
            // ApplyModifiedProperties, so the actions work on components that already hold this
            // frame's edits.
            bool activate = GUILayout.Button("Activate");
            bool zero = GUILayout.Button("Zero");
            EditorGUILayout.EndHorizontal();

            EditorGUILayout.PropertyField(_propIsActive, new GUIContent("Is Active"));
            // Reserves one labelled line. The slider splits that line between the weight field and
            // the free-edit toggle.
            Rect globalWeightRect = EditorGUILayout.GetControlRect(true);
            // Draw returns the toggle state, which is stored here and passed back in on the next
            // redraw.
            _freeEditEnabled = _globalWeightSlider.Draw(globalWeightRect, _freeEditEnabled);

            // The two flags report whether the at-rest or offset fields changed this frame, and
            // they decide the per-target action below.
            DrawProperties(out bool atRestChanged, out bool offsetChanged);
            
            EditorGUILayout.Space();

            _advancedFoldoutState = EditorGUILayout.BeginFoldoutHeaderGroup(_advancedFoldoutState, "Advanced Settings");
            if (_advancedFoldoutState)
            {
                EditorGUI.indentLevel++;
                // The target transform can be changed only outside Play mode.
                EditorGUI.BeginDisabledGroup(Application.isPlaying);
                EditorGUILayout.PropertyField(_propTargetTransform, new GUIContent("Target Transform"));
                EditorGUI.EndDisabledGroup();
                EditorGUILayout.PropertyField(_propSolveInLocalSpace, new GUIContent("Solve In Local Space"));
                EditorGUILayout.PropertyField(_propFreezeToWorld, new GUIContent("Freeze To World"));
                // The extra indent places Rebake Offsets When Unfrozen under Freeze To World.
                EditorGUI.indentLevel++;
                EditorGUILayout.PropertyField(_propRebakeOffsetsWhenUnfrozen, new GUIContent("Rebake Offsets When Unfrozen"));
                EditorGUI.indentLevel--;

                // The loop stops at the first misconfigured constraint, so at most one warning
                // appears. Its wording depends on how many objects are selected.
                foreach (T constraint in targetConstraints)
                {
                    if (constraint.FreezeToWorld && !constraint.AffectsAnyAxis())
                    {
                        EditorGUILayout.HelpBox(targetConstraints.Length > 1
                            ? "One or more of the selected constraints have Freeze To World enabled but are not configured to affect any axes under Constraint Settings. Freezing to the world won't have any affect unless at least one axis is affected."
                            : "Freeze To World is enabled, but this constraint is not configured to affect any axes under Constraint Settings. Freezing to the world won't have any affect unless at least one axis is affected.",
                            MessageType.Warning);
                        break;
                    }
                }

                EditorGUI.indentLevel--;
            }

            EditorGUILayout.EndFoldoutHeaderGroup();

            // Edits are written to the components before the direct calls below. Those calls then
            // see the new values, and a later apply cannot overwrite what they change.
            serializedObject.ApplyModifiedProperties();

            // remove all removed sources
            foreach (T target in targetConstraints)
            {
                // Walks every source of every selected target, not just the ones edited this
                // frame.
                for (int i = 0; i < target.Sources.Count; ++i)
                {
                    VRCConstraintSource source = target.Sources[i];
                    // Unity's overloaded == treats a destroyed object as null, while
                    // ReferenceEquals does not. The test therefore matches only references to
                    // destroyed transforms and replaces them with a true null.
                    if (!ReferenceEquals(source.SourceTransform, null) && source.SourceTransform == null)
                    {
                        source.SourceTransform = null;
                        // The updated source is stored back into the list at the same index.
                        target.Sources[i] = source;
                    }
                }
            }
            
            foreach (T target in targetConstraints)
            {
                // The else-if chain runs one action per target each redraw. Activate wins over
                // Zero, which wins over at-rest edits, which win over offset edits.
                if (activate)
                {
                    target.ActivateConstraint();
                }
                else if (zero)
                {
                    target.ZeroConstraint();
                }
                else if (atRestChanged)
                {
                    Transform effectiveTarget = target.GetEffectiveTargetTransform();
                    // ApplyAtRest is skipped for a target with no effective target transform.
                    if (effectiveTarget != null)
                    {
                        ApplyAtRest(effectiveTarget);
                    }
                }
                else if (offsetChanged)
                {
                    // Locked is forced true for the scheduler update and then restored to its
                    // earlier value. The edited offsets are evaluated with the constraint locked,
                    // and the stored lock setting stays as the user left it.
                    bool previousLockedState = target.Locked;
                    target.Locked = true;
                    VRCAvatarDynamicsScheduler.UpdateConstraints();
                    target.Locked = previousLockedState;
                }
                else
                {

                    // When nothing else happened, this branch runs on every inspector redraw. It
                    // asks the constraint to rewrite both its at-rest values and its offsets from
                    // the current state.
                    target.TryBakeCurrentOffsets(VRCConstraintBase.BakeOptions.RewriteAtRest |
                                                 VRCConstraintBase.BakeOptions.RewriteOffset);
                }

                // The direct changes above bypass the serialized object, so for prefab instances
                // they are recorded here as property modifications.
                if (PrefabUtility.IsPartOfAnyPrefab(target))
                {
                    PrefabUtility.RecordPrefabInstancePropertyModifications(target);
                }
            }
        }

        /// <summary>
        /// Both out flags are assigned on every path. They are false when the Constraint Settings
        /// foldout is collapsed, apart from offset changes reported by the source drawer.
        /// </summary>
        private void DrawProperties(out bool atRestChanged, out bool offsetChanged)
        {
            DrawEarlyProperties();

            _constraintSettingsFoldoutState = EditorGUILayout.BeginFoldoutHeaderGroup(_constraintSettingsFoldoutState, "Constraint Settings");
            if (_constraintSettingsFoldoutState)
            {
                EditorGUI.indentLevel++;
                EditorGUI.BeginDisabledGroup(Application.isPlaying);
                EditorGUILayout.PropertyField(_propLocked, new GUIContent("Lock"));
                EditorGUI.EndDisabledGroup();
                // While Lock is on, the at-rest and offset fields cannot be edited. With a mixed
                // selection, boolValue reflects only one of the objects.
                EditorGUI.BeginDisabledGroup(_propLocked.boolValue);

                // Separate change checks around DrawAtRest and DrawOffset tell the caller which
                // group was edited.
                EditorGUI.BeginChangeCheck();
                DrawAtRest();
                atRestChanged = EditorGUI.EndChangeCheck();

                EditorGUI.BeginChangeCheck();
                DrawOffset();
                offsetChanged = EditorGUI.EndChangeCheck();

                EditorGUI.EndDisabledGroup();

                // The freeze toggles sit outside the Lock disabled group, so they stay editable
                // when locked.
                DrawFreezeAxesToggles();
                EditorGUI.indentLevel--;
            }
            else
            {
                // this variable is initialised on all branches
                atRestChanged = false;
                offsetChanged = false;
            }

            EditorGUILayout.EndFoldoutHeaderGroup();
            EditorGUILayout.PropertyField(_propSources, new GUIContent("Sources"));

            // bitwise OR so offset changes made in the sources are also detected
            offsetChanged |= VRCConstraintSourcePropertyDrawer.OffsetChanged;
            // The flag is static and shared by every editor, so it is cleared right after being
            // read so the next redraw starts fresh.
            VRCConstraintSourcePropertyDrawer.ResetOffsetChangedCheck();
        }

        /// <summary>
        /// Empty by default. Subclasses override it to draw fields above the Constraint Settings
        /// foldout.
        /// </summary>
        protected virtual void DrawEarlyProperties()
        {
        }

        protected abstract void DrawAtRest();
        protected abstract void DrawOffset();
        protected abstract void DrawFreezeAxesToggles();
        protected abstract void ApplyAtRest(Transform targetTransform);

        /// <summary>
        /// Holds a prefix label, the serialized object and the name of the first axis property. The
        /// property is looked up again on every Draw.
        /// </summary>
        protected readonly struct FreezeAxesProperty
        {
            private readonly GUIContent _prefixLabel;
            private readonly SerializedObject _serializedObject;
            private readonly string _propX;
            
            private static readonly GUIContent[] SubLabels = 
                { new GUIContent("X"), new GUIContent("Y"), new GUIContent("Z") };

            public FreezeAxesProperty(SerializedObject serializedObject, 
                string prefixLabel, string propX)
            {
                _serializedObject = serializedObject;
                _prefixLabel = new GUIContent(prefixLabel);
                _propX = propX;
            }
            
            /// <summary>
            /// Draws a property containing multiple bool subproperties with a set of checkboxes.
            /// </summary>
            public void Draw()
            {
                // Starts from the height of a single boolean line.
                float propHeight = EditorGUI.GetPropertyHeight(SerializedPropertyType.Boolean,
                    _prefixLabel);

                // if window is too narrow, increase the size of the draw rect
                // to accommodate the controls to fit on separate lines
                if (Screen.width < 332)
                {
                    // Below 332 pixels of screen width the rect gets two lines, so
                    // MultiPropertyField has room to wrap the checkboxes under the label.
                    propHeight *= 2f;
                }

                Rect prop = EditorGUILayout.GetControlRect(true, propHeight);
                
                // Draws the named property and the ones after it as three checkboxes labelled X, Y
                // and Z. Only visible properties are included.
                EditorGUI.MultiPropertyField(prop, SubLabels, _serializedObject.FindProperty(_propX), 
                    _prefixLabel, EditorGUI.PropertyVisibility.OnlyVisible);
            }
        }
    }
}
