// Part of the Unity editor stand-in (stubs/UnityEditor): the base of inspectors, and the lookup of the custom editor for an object.
using System;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class Editor : ScriptableObject
    {
        private Object[] m_Targets = new Object[0];
        private SerializedObject m_SerializedObject;

        public Object target
        {
            get { return m_Targets.Length > 0 ? m_Targets[0] : null; }
        }

        public Object[] targets
        {
            get { return m_Targets; }
        }

        /// <summary>Over all targets, made on first use.</summary>
        public SerializedObject serializedObject
        {
            get { return m_SerializedObject ?? (m_SerializedObject = new SerializedObject(m_Targets)); }
        }

        public virtual void OnInspectorGUI()
        {
            DrawDefaultInspector();
        }

        /// <summary>The disabled Script field, then every visible serialized field; true if the host changed one.</summary>
        public bool DrawDefaultInspector()
        {
            SerializedObject obj = serializedObject;
            obj.Update();
            EditorGUI.BeginChangeCheck();
            if (target is MonoBehaviour || target is ScriptableObject)
            {
                GUIHost.NextRect(EditorGUIUtility.singleLineHeight);
                GUIHost.Write("Object", "Script", target.GetType().Name + " (MonoScript)", " [disabled]");
            }
            foreach (SerializedProperty property in obj.RootProperties())
            {
                if (property.isVisible)
                {
                    EditorGUILayout.PropertyField(property, null);
                }
            }
            obj.ApplyModifiedProperties();
            return EditorGUI.EndChangeCheck();
        }

        public static Editor CreateEditor(Object targetObject)
        {
            return CreateEditor(new[] { targetObject });
        }

        /// <summary>
        /// An instance of the [CustomEditor] class for the targets' type (the exact type first, else the nearest base
        /// one marked editorForChildClasses; the plain inspector without one), with its targets set and OnEnable called.
        /// </summary>
        public static Editor CreateEditor(Object[] targetObjects)
        {
            Type editorType = FindEditorType(targetObjects[0].GetType());
            Editor editor = (Editor)Activator.CreateInstance(editorType, true);
            editor.m_Targets = (Object[])targetObjects.Clone();
            for (Type t = editorType; t != null; t = t.BaseType)
            {
                MethodInfo onEnable = t.GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (onEnable != null)
                {
                    onEnable.Invoke(editor, null);
                    break;
                }
            }
            return editor;
        }

        private static Type FindEditorType(Type inspected)
        {
            Type best = typeof(Editor);
            int bestDistance = int.MaxValue;
            foreach (Type type in EditorHost.EditorTypes())
            {
                if (type.IsAbstract || !typeof(Editor).IsAssignableFrom(type))
                {
                    continue;
                }
                foreach (CustomEditor attribute in type.GetCustomAttributes<CustomEditor>(false))
                {
                    int distance = 0;
                    Type t = inspected;
                    while (t != null && t != attribute.inspectedType)
                    {
                        t = t.BaseType;
                        distance++;
                    }
                    if (t != null && (distance == 0 || attribute.editorForChildClasses) && distance < bestDistance)
                    {
                        best = type;
                        bestDistance = distance;
                    }
                }
            }
            return best;
        }
    }
}
