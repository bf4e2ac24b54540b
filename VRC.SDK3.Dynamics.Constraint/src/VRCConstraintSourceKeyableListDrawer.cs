/*
 * Draws a source list that is serialized as sixteen fixed fields, source0 to source15, plus an
 * overflow array for any further items and a totalLength count. It shows them as one reorderable
 * list. The list control's backing list holds only positions, and each element is drawn by mapping
 * its position to a fixed field or an overflow element. Every structural edit goes through
 * ModifyKeyableList: adding, removing, reordering, typing a new size, or dropping objects on the
 * header. For each selected object, that method reads the items into a
 * VRCConstraintSourceKeyableList, applies the given change and writes every item back. List
 * controls are cached per property path and resized to match totalLength each time they are
 * fetched.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;
using VRC.Dynamics;

namespace VRC.SDK3.Dynamics.Constraint
{
    // we are forced to reference the list by path because we cannot store serialized property references directly

    [CustomPropertyDrawer(typeof(VRCConstraintSourceKeyableList))]
    public class VRCConstraintSourceKeyableListDrawer : PropertyDrawer
    {
        /// <summary>
        /// Keyed by propertyPath, so one drawer instance drawing several properties keeps a
        /// separate list control, with its own selection, for each.
        /// </summary>
        private readonly Dictionary<string, ReorderableList> _guiStateDictionary = new Dictionary<string, ReorderableList>();

        private const string TotalLengthPath = "totalLength";
        private const string ConstraintSourceTransformPath = "SourceTransform";
        private const string ConstraintSourceWeightPath = "Weight";
        private const string ConstraintSourceParentPositionOffsetPath = "ParentPositionOffset";
        private const string ConstraintSourceParentRotationOffsetPath = "ParentRotationOffset";
        private const string OverflowListPath = "overflowList";

        /// <summary>
        /// Holds the field names of the first sixteen items, in index order.
        /// </summary>
        private static readonly string[] FlatItemPropertyPaths = Enumerable.Range(0, 16)
            .Select(i => $"source{i}")
            .ToArray();

        /// <summary>
        /// Builds a source from its four sub-fields. A non-Transform object reference becomes null
        /// because of the as cast.
        /// </summary>
        private static VRCConstraintSource GetValueSingle(SerializedProperty item)
        {
            return new VRCConstraintSource(item.FindPropertyRelative(ConstraintSourceTransformPath).objectReferenceValue as Transform,
                item.FindPropertyRelative(ConstraintSourceWeightPath).floatValue,
                item.FindPropertyRelative(ConstraintSourceParentPositionOffsetPath).vector3Value,
                item.FindPropertyRelative(ConstraintSourceParentRotationOffsetPath).vector3Value);
        }

        /// <summary>
        /// Add and remove are blocked in Play mode and while animation mode is active.
        /// </summary>
        private static bool ModificationsAllowed => !Application.isPlaying && !AnimationMode.InAnimationMode();

        /// <summary>
        /// Each target object gets its own SerializedObject, so in a multi-selection every object's
        /// own list is read, changed and written back independently. This holds even when the lists
        /// differ in length.
        /// </summary>
        private static void ModifyKeyableList(SerializedProperty property, Func<VRCConstraintSourceKeyableList, VRCConstraintSourceKeyableList> modifyAction)
        {
            foreach (UnityEngine.Object targetObject in property.serializedObject.targetObjects)
            {
                using (SerializedObject serializedObjectInner = new SerializedObject(targetObject))
                {
                    SerializedProperty baseProperty = serializedObjectInner.FindProperty(property.propertyPath);

                    SerializedProperty totalLength = baseProperty.FindPropertyRelative(TotalLengthPath);

                    VRCConstraintSourceKeyableList keyableList
                        = new VRCConstraintSourceKeyableList(Enumerable.Range(0, totalLength.intValue)
                            .Select(i =>
                            {
                                // Items 0 to 15 come from the fixed fields and later items from
                                // the overflow array. With totalLength 18, items 16 and 17 are
                                // overflow elements 0 and 1.
                                SerializedProperty item = i < 16
                                    ? baseProperty.FindPropertyRelative(FlatItemPropertyPaths[i])
                                    : baseProperty.FindPropertyRelative(OverflowListPath).GetArrayElementAtIndex(i - 16);

                                return GetValueSingle(item);
                            })
                            .ToList());

                    keyableList = modifyAction(keyableList);

                    // Writes at most sixteen items into the fixed fields. Fixed fields past the
                    // new count keep their old values, and totalLength decides how many of them
                    // are read.
                    for (int i = 0; i < keyableList.Count && i < 16; ++i)
                    {
                        SerializedProperty item = baseProperty.FindPropertyRelative(FlatItemPropertyPaths[i]);
                        item.FindPropertyRelative(ConstraintSourceTransformPath).objectReferenceValue = keyableList[i].SourceTransform;
                        item.FindPropertyRelative(ConstraintSourceWeightPath).floatValue = keyableList[i].Weight;
                        item.FindPropertyRelative(ConstraintSourceParentPositionOffsetPath).vector3Value = keyableList[i].ParentPositionOffset;
                        item.FindPropertyRelative(ConstraintSourceParentRotationOffsetPath).vector3Value = keyableList[i].ParentRotationOffset;
                    }

                    // With 20 items this gives an overflow of 4. With 16 or fewer it is zero or
                    // negative, and the overflow array is cleared.
                    int overflowListSize = keyableList.Count - 16;
                    SerializedProperty overflowList = baseProperty.FindPropertyRelative(OverflowListPath);
                    if (overflowListSize > 0)
                    {
                        overflowList.arraySize = overflowListSize;
                        for (int i = 0; i < overflowListSize; ++i)
                        {
                            // boxedValue assigns the whole source to the array element in one
                            // step.
                            overflowList.GetArrayElementAtIndex(i).boxedValue =
                                keyableList[i + 16];
                        }
                    }
                    else
                    {
                        overflowList.ClearArray();
                    }

                    // The count is written last, after the items it covers.
                    totalLength.intValue = keyableList.Count;

                    // Applies this object's changes before moving on to the next selected object.
                    serializedObjectInner.ApplyModifiedProperties();
                }
            }

            // Refreshes the drawer's own serialized object so it sees the values written through
            // the inner copies.
            property.serializedObject.Update();
        }

        /// <summary>
        /// Maps a list position to its serialized item. For example, index 3 gives field source3
        /// and index 17 gives overflow element 1.
        /// </summary>
        private static SerializedProperty FindItemPropertyAtIndex(SerializedProperty containingProperty, int index)
        {
            if (index < 16)
            {
                return containingProperty.FindPropertyRelative(FlatItemPropertyPaths[index]);
            }

            SerializedProperty overflowList = containingProperty.FindPropertyRelative(OverflowListPath);
            int overflowIndex = index - 16;
            return overflowList.GetArrayElementAtIndex(overflowIndex);
        }

        /// <summary>
        /// Builds the list control the first time a property path is seen. The int list it wraps
        /// only tracks how many rows exist.
        /// </summary>
        private ReorderableList GetListControl(SerializedProperty property)
        {
            SerializedProperty totalLengthProperty = property.FindPropertyRelative(TotalLengthPath);

            if (!_guiStateDictionary.TryGetValue(property.propertyPath, out ReorderableList listControl))
            {
                List<int> indexList = Enumerable.Range(0, totalLengthProperty.intValue).ToList();

                listControl = new ReorderableList(indexList, typeof(int));
                listControl.headerHeight = Styles.MinHeaderHeight;

                float spacing = EditorGUIUtility.standardVerticalSpacing / 2;

                listControl.drawElementCallback += (rect, index, active, focused) =>
                {
                    // Each row is one line high, shifted down by half the standard spacing. The
                    // source drawer uses the rect's position and sizes the rest itself.
                    rect = new Rect(rect) { height = EditorGUIUtility.singleLineHeight, y = rect.y + spacing };
                    // Elements are drawn by their position, not by the int stored in the list. A
                    // reorder that permutes the stored ints therefore does not affect what is
                    // shown.
                    VRCConstraintSourcePropertyDrawer.DoGUI(rect, FindItemPropertyAtIndex(property, index),
                        new GUIContent($"Element {index}"));
                };

                // Row height comes from the source drawer, so expanded sources get more room.
                listControl.elementHeightCallback += index =>
                {
                    SerializedProperty constraintSourceProperty = FindItemPropertyAtIndex(property, index);
                    return VRCConstraintSourcePropertyDrawer.CalculateRequiredVerticalHeight(constraintSourceProperty);
                };

                listControl.onCanAddCallback += list => ModificationsAllowed;
                listControl.onCanRemoveCallback += list => ModificationsAllowed;

                listControl.onAddCallback += list =>
                {
                    ModifyKeyableList(property, keyableList =>
                    {
                        // The insert position is the selected index, or the last item when nothing
                        // valid is selected, and never below 0. With 3 items and no selection,
                        // item 2 is duplicated at position 2, giving 4 items. On an empty list the
                        // position is 0 and a default source is inserted.
                        int clampedSafeIndex = Math.Max(0, (list.index < 0 || list.index >= keyableList.Count)
                            ? keyableList.Count - 1 : list.index);

                        keyableList.Insert(clampedSafeIndex, clampedSafeIndex < keyableList.Count ? keyableList[clampedSafeIndex] : VRCConstraintSource.CreateDefault());
                        return keyableList;
                    });
                };

                listControl.onRemoveCallback += list =>
                {
                    ModifyKeyableList(property, keyableList =>
                    {
                        // Removes the selected item, or the last one when nothing is selected.
                        int clampedSafeIndex = Math.Max(0, list.index < 0 ? keyableList.Count - 1 : list.index);
                        keyableList.RemoveAt(clampedSafeIndex);
                        return keyableList;
                    });
                };

                // Performs the move the user dragged in the list on the serialized data, by taking
                // the source out at srcIndex and inserting it at dstIndex.
                listControl.onReorderCallbackWithDetails += (list, srcIndex, dstIndex) =>
                {
                    ModifyKeyableList(property, keyableList =>
                    {
                        VRCConstraintSource item = keyableList[srcIndex];
                        keyableList.RemoveAt(srcIndex);
                        keyableList.Insert(dstIndex, item);
                        return keyableList;
                    });
                };

                _guiStateDictionary[property.propertyPath] = listControl;
            }

            // The cached control is brought into line with totalLength on every call, so changes
            // made outside this control still show the right number of rows.
            IList indices = listControl.list;

            // not resize-synchronised, but if list count doesn't equal keyable list totalLength, resize the list
            while (indices.Count < totalLengthProperty.intValue)
            {
                indices.Add(indices.Count);
            }

            while (indices.Count > totalLengthProperty.intValue)
            {
                indices.RemoveAt(indices.Count - 1);
            }

            return listControl;
        }

        public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {
            // A collapsed list takes only the 18-pixel header. An expanded one adds the header
            // padding and the list's own height.
            return Styles.DefaultFoldoutHeaderHeight + (property.isExpanded
                ? Styles.HeaderPadding + GetListControl(property).GetHeight()
                : 0f);
        }

        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            ReorderableList listControl = GetListControl(property);

            Rect headerRect = new Rect(position) { height = EditorGUIUtility.singleLineHeight };
            // The size field occupies the rightmost 50 pixels of the header line.
            Rect sizeRect = new Rect(headerRect) { xMin = headerRect.xMax - Styles.ArraySizeWidth };

            EventType eventType = Event.current.type;
            // A mouse-up over the size field is briefly marked Used so the foldout header does not
            // toggle on that click.
            if (Event.current.type == EventType.MouseUp && sizeRect.Contains(Event.current.mousePosition))
            {
                Event.current.type = EventType.Used;
            }

            property.isExpanded = EditorGUI.BeginFoldoutHeaderGroup(headerRect, property.isExpanded, label);
            EditorGUI.EndFoldoutHeaderGroup();

            // The original event type is restored afterwards, so the size field below still
            // receives the click.
            if (Event.current.type == EventType.Used && sizeRect.Contains(Event.current.mousePosition))
            {
                Event.current.type = eventType;
            }

            // A delayed field commits only when editing ends, so typing a multi-digit size does
            // not resize the list on each keystroke.
            int newLength = EditorGUI.DelayedIntField(sizeRect, listControl.count);

            // Negative values and unchanged sizes are ignored.
            bool lengthChanged = newLength >= 0 && newLength != listControl.count;

            // Draws an empty label over the size field, whose only content is the Length tooltip.
            EditorGUI.LabelField(sizeRect, Styles.SizeLabel);

            // Handle drag-and-drop
            if (headerRect.Contains(Event.current.mousePosition)
                && (Event.current.type == EventType.DragUpdated
                    || Event.current.type == EventType.DragPerform))
            {
                OnDropObjects(property, DragAndDrop.objectReferences, listControl);
                DragAndDrop.AcceptDrag();
                Event.current.Use();
            }

            // Reset the drag visual once the drag has ended
            if (Event.current.type == EventType.DragExited)
            {
                DragAndDrop.visualMode = DragAndDropVisualMode.None;
                Event.current.Use();
            }

            // The list is laid out below the header plus padding, matching GetPropertyHeight.
            if (property.isExpanded)
            {
                listControl.DoList(new Rect(position) { yMin = headerRect.yMax + Styles.HeaderPadding });
            }

            // The resize is applied after the list has been drawn at its old size. GetListControl
            // picks up the new count on the next pass.
            if (lengthChanged)
            {
                ModifyKeyableList(property, keyableList =>
                {
                    keyableList.SetLength(newLength);
                    return keyableList;
                });
            }
        }

        /// <summary>
        /// Only GameObjects and Components are accepted, and each resolves to its Transform. Any
        /// other dragged object is skipped and does not change the drag visual.
        /// </summary>
        private static void OnDropObjects(SerializedProperty property, UnityEngine.Object[] objectReferences, ReorderableList listControl)
        {
            foreach (UnityEngine.Object item in objectReferences)
            {
                GameObject gameObject = item as GameObject;
                Component component = item as Component;
                if (gameObject == null && component == null)
                {
                    continue;
                }

                DragAndDrop.visualMode = DragAndDropVisualMode.Generic;

                Transform sourceTransform = component == null ? gameObject.transform : component.transform;

                if (Event.current.type == EventType.DragPerform)
                {
                    // Each dropped object is appended in its own ModifyKeyableList call. It copies
                    // the weight and offsets of the current last item, or uses weight 1 and zero
                    // offsets when the list is empty, so later drops copy earlier ones.
                    ModifyKeyableList(property, keyableList =>
                    {
                        float weight = keyableList.Count == 0 ? 1f : keyableList[keyableList.Count - 1].Weight;
                        Vector3 parentPositionOffset = keyableList.Count == 0 ? Vector3.zero : keyableList[keyableList.Count - 1].ParentPositionOffset;
                        Vector3 parentRotationOffset = keyableList.Count == 0 ? Vector3.zero : keyableList[keyableList.Count - 1].ParentRotationOffset;
                        keyableList.Add(new VRCConstraintSource(sourceTransform, weight, parentPositionOffset, parentRotationOffset));
                        return keyableList;
                    });

                    // to keep the internal list in 'sync' we can just add directly to it rather than use the built-in add functions
                    // as they operate through callbacks rather than directly through list access
                    listControl.list.Add(listControl.list.Count);
                }
            }
        }

        
        /// <summary>
        /// Layout sizes in pixels for the header, the padding, and the width of the size field.
        /// </summary>
        private static class Styles
        {
            public const float MinHeaderHeight = 2f;
            public const float HeaderPadding = 3f;
            public const float ArraySizeWidth = 50f;
            public const float DefaultFoldoutHeaderHeight = 18f;

            public static readonly GUIContent SizeLabel = EditorGUIUtility.TrTextContent("", "Length");
        }
    }
}
