// Part of the Unity editor stand-in (stubs/UnityEditor): editor controls at given rectangles, logged and fed by the host (see UnityEngine.GUIHost).
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public sealed class EditorGUI
    {
        public enum PropertyVisibility
        {
            All,
            OnlyVisible
        }

        private static readonly Stack<bool> ChangeChecks = new Stack<bool>();
        private static readonly Stack<bool> DisabledGroups = new Stack<bool>();

        public static int indentLevel
        {
            get { return GUIHost.indentLevel; }
            set { GUIHost.indentLevel = value; }
        }

        /// <summary>As in Unity: GUI.changed is cleared here and, at EndChangeCheck, merged back into the outer check.</summary>
        public static void BeginChangeCheck()
        {
            ChangeChecks.Push(GUI.changed);
            GUI.changed = false;
        }

        /// <summary>True if a control since the matching BeginChangeCheck changed its value.</summary>
        public static bool EndChangeCheck()
        {
            bool changed = GUI.changed;
            GUI.changed = changed || (ChangeChecks.Count > 0 && ChangeChecks.Pop());
            return changed;
        }

        /// <summary>Controls up to EndDisabledGroup are greyed out and take no input; groups nest.</summary>
        public static void BeginDisabledGroup(bool disabled)
        {
            DisabledGroups.Push(GUI.enabled);
            GUI.enabled = GUI.enabled && !disabled;
        }

        public static void EndDisabledGroup()
        {
            GUI.enabled = DisabledGroups.Count == 0 || DisabledGroups.Pop();
        }

        /// <summary>
        /// Only hands back the label; Unity also sets up prefab-override display and the
        /// mixed-value state here.
        /// </summary>
        public static GUIContent BeginProperty(Rect totalPosition, GUIContent label, SerializedProperty property)
        {
            return label;
        }

        public static void EndProperty()
        {
        }

        /// <summary>Draws the property with the [CustomPropertyDrawer] for its type, else as a plain field (with its children when expanded).</summary>
        public static bool PropertyField(Rect position, SerializedProperty property, GUIContent label)
        {
            label = label ?? new GUIContent(property.displayName);
            PropertyDrawer drawer = PropertyDrawer.For(property);
            if (drawer != null)
            {
                drawer.OnGUI(position, property, label);
                return false;
            }
            return DrawPlain(position, property, label);
        }

        public static bool Foldout(Rect position, bool foldout, GUIContent content)
        {
            return GUIHost.Control("Foldout", content.text, null, position, foldout, false);
        }

        public static bool ToggleLeft(Rect position, string label, bool value)
        {
            return GUIHost.Control("Toggle", label, null, position, value, false);
        }

        public static float FloatField(Rect position, string label, float value)
        {
            return GUIHost.Control("Float", label, null, position, value, false);
        }

        /// <summary>A 0..1-style slider for a float property; the value taken is clamped to the range.</summary>
        public static void Slider(Rect position, SerializedProperty property, float leftValue, float rightValue, GUIContent label)
        {
            BeginChangeCheck();
            float value = GUIHost.Control("Slider", label.text, property.propertyPath, position, property.floatValue, property.hasMultipleDifferentValues);
            if (EndChangeCheck())
            {
                property.floatValue = Math.Clamp(value, leftValue, rightValue);
            }
        }

        public static int DelayedIntField(Rect position, int value)
        {
            // No delay here: the host's value is returned at once, whereas Unity returns it only
            // after Enter or losing focus.
            return GUIHost.Control("Int", "", null, position, value, false);
        }

        public static void LabelField(Rect position, GUIContent label)
        {
            GUIHost.Write("Label", label.text, null, string.IsNullOrEmpty(label.tooltip) ? "" : " (" + label.tooltip + ")");
        }

        public static bool BeginFoldoutHeaderGroup(Rect position, bool foldout, GUIContent content)
        {
            return GUIHost.Control("FoldoutHeader", content.text, null, position, foldout, false);
        }

        public static void EndFoldoutHeaderGroup()
        {
        }

        public static float GetPropertyHeight(SerializedPropertyType type, GUIContent label)
        {
            // Both arguments are ignored; Unity gives more than one line for some types, such as
            // Rect or Bounds.
            return EditorGUIUtility.singleLineHeight;
        }

        /// <summary>One labelled row: the given property and the (visible) siblings after it, one per sub-label.</summary>
        public static void MultiPropertyField(Rect position, GUIContent[] subLabels, SerializedProperty valuesIterator, GUIContent label, PropertyVisibility visibility)
        {
            GUIHost.Write("MultiField", label.text, null, "");
            SerializedProperty parent = valuesIterator.Parent();
            List<SerializedProperty> siblings = parent == null ? valuesIterator.serializedObject.RootProperties() : parent.Children();
            int start = siblings.FindIndex(p => p.propertyPath == valuesIterator.propertyPath);
            float width = position.width / subLabels.Length;
            int drawn = 0;
            GUIHost.depth++;
            for (int i = start; i < siblings.Count && drawn < subLabels.Length; i++)
            {
                if (i == start || visibility == PropertyVisibility.All || siblings[i].isVisible)
                {
                    DrawPlain(new Rect(position.x + width * drawn, position.y, width, position.height), siblings[i], subLabels[drawn]);
                    drawn++;
                }
            }
            GUIHost.depth--;
        }

        /// <summary>The height PropertyField needs: the drawer's, one line, or a line per child when expanded.</summary>
        internal static float GetHeight(SerializedProperty property, GUIContent label)
        {
            PropertyDrawer drawer = PropertyDrawer.For(property);
            if (drawer != null)
            {
                return drawer.GetPropertyHeight(property, label ?? new GUIContent(property.displayName));
            }
            float height = EditorGUIUtility.singleLineHeight;
            if (property.propertyType == SerializedPropertyType.Generic && property.isExpanded)
            {
                foreach (SerializedProperty child in ChildRows(property))
                {
                    height += GetHeight(child, null) + EditorGUIUtility.standardVerticalSpacing;
                }
            }
            return height;
        }

        internal static void ResetState()
        {
            ChangeChecks.Clear();
            DisabledGroups.Clear();
        }

        private static bool DrawPlain(Rect position, SerializedProperty property, GUIContent label)
        {
            switch (property.propertyType)
            {
                case SerializedPropertyType.Boolean:
                    return Field("Toggle", position, property, label, property.boolValue, v => property.boolValue = v);
                case SerializedPropertyType.Integer:
                case SerializedPropertyType.ArraySize:
                    return Field("Int", position, property, label, property.intValue, v => property.intValue = v);
                case SerializedPropertyType.Float:
                    return Field("Float", position, property, label, property.floatValue, v => property.floatValue = v);
                case SerializedPropertyType.Enum:
                    return Field("Enum", position, property, label, Enum.ToObject(property.type, property.intValue), v => property.intValue = Convert.ToInt32(v));
                case SerializedPropertyType.ObjectReference:
                    return Field("Object", position, property, label, property.objectReferenceValue, v => property.objectReferenceValue = v);
                case SerializedPropertyType.Vector3:
                    return Field("Vector3", position, property, label, property.vector3Value, v => property.vector3Value = v);
                case SerializedPropertyType.String:
                    return Field("Text", position, property, label, property.boxedValue, v => property.boxedValue = v);
            }
            string kind = property.isArray ? "Array(" + property.arraySize + ")" : "Foldout";
            Rect line = new Rect(position) { height = EditorGUIUtility.singleLineHeight };
            property.isExpanded = GUIHost.Control(kind, label.text, property.propertyPath, line, property.isExpanded, false);
            // Children are drawn here, whereas Unity's PropertyField without includeChildren draws
            // only the foldout line.
            if (property.isExpanded)
            {
                float y = line.yMax + EditorGUIUtility.standardVerticalSpacing;
                GUIHost.depth++;
                foreach (SerializedProperty child in ChildRows(property))
                {
                    float height = GetHeight(child, null);
                    PropertyField(new Rect(position.x, y, position.width, height), child, null);
                    y += height + EditorGUIUtility.standardVerticalSpacing;
                }
                GUIHost.depth--;
            }
            return property.isExpanded;
        }

        /// <summary>What an expanded generic property shows: an array's size then its elements, or the visible fields.</summary>
        private static List<SerializedProperty> ChildRows(SerializedProperty property)
        {
            List<SerializedProperty> rows = property.Children().FindAll(p => p.isVisible);
            if (property.isArray)
            {
                rows.Insert(0, property.FindPropertyRelative("Array.size"));
            }
            return rows;
        }

        /// <summary>A single-value field: logs it and stores the host's new value in the property (all targets).</summary>
        private static bool Field<T>(string kind, Rect position, SerializedProperty property, GUIContent label, T value, Action<T> store)
        {
            BeginChangeCheck();
            T result = GUIHost.Control(kind, label.text, property.propertyPath, position, value, property.hasMultipleDifferentValues);
            if (EndChangeCheck())
            {
                store(result);
            }
            return false;
        }
    }
}
