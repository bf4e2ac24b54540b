// Part of the Unity editor stand-in (stubs/UnityEditor): editor GUI metrics and content helpers.
using UnityEngine;

namespace UnityEditor
{
    public sealed class EditorGUIUtility
    {
        public static float singleLineHeight
        {
            get { return GUIHost.LineHeight; }
        }

        public static float standardVerticalSpacing
        {
            get { return GUIHost.Spacing; }
        }

        public static GUIContent TrTextContent(string text, string tooltip = null)
        {
            return new GUIContent(text) { tooltip = tooltip ?? "" };
        }
    }
}
