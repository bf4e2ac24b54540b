// Part of the Unity editor stand-in (stubs/UnityEditor): the base of drawers for fields of one type, and their lookup.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace UnityEditor
{
    public abstract class PropertyDrawer
    {
        /// <summary>One drawer instance per serialized object and property path, kept across draws as Unity does.</summary>
        private static readonly ConditionalWeakTable<SerializedObject, Dictionary<string, PropertyDrawer>> Instances =
            new ConditionalWeakTable<SerializedObject, Dictionary<string, PropertyDrawer>>();

        public virtual void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            EditorGUI.LabelField(position, new GUIContent(label.text + ": No GUI Implemented"));
        }

        public virtual float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {
            return EditorGUIUtility.singleLineHeight;
        }

        /// <summary>The drawer for the property's field type ([CustomPropertyDrawer]); null for arrays and types without one.</summary>
        internal static PropertyDrawer For(SerializedProperty property)
        {
            if (property.isArray || property.propertyType == SerializedPropertyType.ArraySize)
            {
                return null;
            }
            Dictionary<string, PropertyDrawer> drawers = Instances.GetOrCreateValue(property.serializedObject);
            if (!drawers.TryGetValue(property.propertyPath, out PropertyDrawer drawer))
            {
                foreach (Type type in EditorHost.EditorTypes())
                {
                    foreach (CustomPropertyDrawer attribute in type.GetCustomAttributes<CustomPropertyDrawer>(false))
                    {
                        if (attribute.type == property.type && typeof(PropertyDrawer).IsAssignableFrom(type) && !type.IsAbstract)
                        {
                            drawer = (PropertyDrawer)Activator.CreateInstance(type, true);
                        }
                    }
                }
                drawers[property.propertyPath] = drawer;
            }
            return drawer;
        }
    }
}
