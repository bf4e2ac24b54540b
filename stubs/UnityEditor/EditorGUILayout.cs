// Part of the Unity editor stand-in (stubs/UnityEditor): editor controls laid out one under the other, logged and fed by the host.
using UnityEngine;

namespace UnityEditor
{
    public sealed class EditorGUILayout
    {
        public static void HelpBox(string message, MessageType type)
        {
            GUIHost.NextRect(2f * EditorGUIUtility.singleLineHeight);
            GUIHost.Write("HelpBox", message, null, " (" + type + ")");
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
            GUIHost.BeginHorizontal();
        }

        public static void EndHorizontal()
        {
            GUIHost.EndHorizontal();
        }

        public static bool PropertyField(SerializedProperty property, GUIContent label, params GUILayoutOption[] options)
        {
            return EditorGUI.PropertyField(GUIHost.NextRect(EditorGUI.GetHeight(property, label)), property, label);
        }

        public static Rect GetControlRect(bool hasLabel, params GUILayoutOption[] options)
        {
            return GUIHost.NextRect(EditorGUIUtility.singleLineHeight);
        }

        public static Rect GetControlRect(bool hasLabel, float height, params GUILayoutOption[] options)
        {
            return GUIHost.NextRect(height);
        }

        public static void Space()
        {
            GUIHost.Space(6f);
        }

        public static bool BeginFoldoutHeaderGroup(bool foldout, string content)
        {
            return GUIHost.Control("FoldoutHeader", content, null, GUIHost.NextRect(EditorGUIUtility.singleLineHeight), foldout, false);
        }

        public static void EndFoldoutHeaderGroup()
        {
        }
    }
}
