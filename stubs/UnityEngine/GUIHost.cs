// Part of the Unity engine stand-in (stubs/UnityEngine): the host's side of the immediate-mode GUI (input queue, log, layout).
//
// Host API (its editor half is UnityEditor.EditorHost):
//   EditorHost.Draw(editor)            one draw pass of an inspector: restarts layout and GUI state, calls OnInspectorGUI
//   EditorHost.Draw(editor, type)      the same pass for another Event.current.type (e.g. EventType.DragPerform)
//   GUIHost.Click(key)                 queue a click: a button returns true, a toggle or foldout flips;
//                                      on a ReorderableList "+" adds and "-" removes an element
//   GUIHost.SetValue(key, value)       queue a new value for a field (bool, int, float, enum, string, Vector3, Object or null);
//                                      on a ReorderableList "Select" takes an index, "Reorder" a (from, to) tuple
//       key: the control's label, or for a property's field its property path (e.g. "AffectsPositionX",
//       "Sources.source0.Weight"); an unlabelled control has the label "". Each queued input goes to the first
//       control drawn with that key, then is gone; a disabled control swallows it unused.
//   GUIHost.Log, PrintLog(), ClearLog() the lines drawn: indent, kind, "label", = value, [disabled], "<- host" when input applied
//   GUIHost.ClearInput()               drop the inputs no control took
//   GUIHost.RectOf(label)              where the last control with that label was drawn (to aim Event.current.mousePosition)
//   GUIHost.ScreenWidth                the width Screen.width reports (default 400)
//   A drop: Event.current.mousePosition into RectOf("Sources"), DragAndDrop.objectReferences = ..., then
//       EditorHost.Draw(editor, EventType.DragPerform)
//   EditorHost.RaiseInitializeOnLoadMethods(), EditorHost.RaiseBeforeAssemblyReload(): the editor's load and reload hooks
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("UnityEditor")]

namespace UnityEngine
{
    public static class GUIHost
    {
        internal const float LineHeight = 18f;
        internal const float Spacing = 2f;
        private const float LeftMargin = 18f;

        private static readonly object ClickInput = new object();
        private static readonly List<KeyValuePair<string, object>> inputs = new List<KeyValuePair<string, object>>();
        private static readonly List<string> lines = new List<string>();
        private static readonly Dictionary<string, Rect> rects = new Dictionary<string, Rect>();

        private static float layoutY;
        private static int horizontal;
        private static float rowX;
        private static float rowHeight;

        /// <summary>EditorGUI.indentLevel.</summary>
        internal static int indentLevel;

        /// <summary>Nesting of children, list elements and multi-fields, added to the indent of the log.</summary>
        internal static int depth;

        public static int ScreenWidth { get; } = 400;

        public static IReadOnlyList<string> Log
        {
            get { return lines; }
        }

        public static void Click(string key)
        {
            inputs.Add(new KeyValuePair<string, object>(key, ClickInput));
        }

        public static void SetValue(string key, object value)
        {
            inputs.Add(new KeyValuePair<string, object>(key, value));
        }

        public static void ClearInput()
        {
            inputs.Clear();
        }

        public static void PrintLog()
        {
            foreach (string line in lines)
            {
                Console.WriteLine(line);
            }
        }

        public static void ClearLog()
        {
            lines.Clear();
        }

        public static Rect RectOf(string label)
        {
            return rects.TryGetValue(label, out Rect rect) ? rect : default;
        }

        /// <summary>Starts a draw pass: the layout restarts at the top and the GUI state is reset.</summary>
        internal static void BeginPass(EventType type)
        {
            layoutY = 0f;
            horizontal = 0;
            indentLevel = 0;
            depth = 0;
            GUI.changed = false;
            GUI.enabled = true;
            Event.current.type = type;
        }

        /// <summary>The next layout slot: one line down, or the next cell of a horizontal row.</summary>
        internal static Rect NextRect(float height)
        {
            if (horizontal > 0)
            {
                Rect cell = new Rect(rowX, layoutY, 80f, height);
                rowX += 84f;
                rowHeight = Math.Max(rowHeight, height);
                return cell;
            }
            Rect rect = new Rect(LeftMargin, layoutY, ScreenWidth - LeftMargin - 4f, height);
            layoutY += height + Spacing;
            return rect;
        }

        internal static void BeginHorizontal()
        {
            if (horizontal++ == 0)
            {
                rowX = LeftMargin;
                rowHeight = 0f;
            }
        }

        internal static void EndHorizontal()
        {
            if (--horizontal == 0)
            {
                layoutY += rowHeight + Spacing;
            }
        }

        internal static void Space(float pixels)
        {
            layoutY += pixels;
        }

        /// <summary>Takes the first queued input for this label or property path; a click comes back as isClick.</summary>
        internal static bool TakeInput(string label, string path, out object value, out bool isClick)
        {
            for (int i = 0; i < inputs.Count; i++)
            {
                string key = inputs[i].Key;
                if (key == label || (path != null && key == path))
                {
                    value = inputs[i].Value;
                    isClick = ReferenceEquals(value, ClickInput);
                    inputs.RemoveAt(i);
                    return true;
                }
            }
            value = null;
            isClick = false;
            return false;
        }

        /// <summary>
        /// One control: logs it and returns the host's input for it, or the value it was given. Input that changes
        /// the value (or is given to a control showing mixed values) sets GUI.changed; a disabled control takes none.
        /// </summary>
        internal static T Control<T>(string kind, string label, string path, Rect rect, T value, bool mixed)
        {
            label = label ?? "";
            rects[label] = rect;
            object result = value;
            string note = GUI.enabled ? "" : " [disabled]";
            if (TakeInput(label, path, out object input, out bool isClick))
            {
                if (!GUI.enabled)
                {
                    note = " [disabled, input ignored]";
                }
                else
                {
                    Type type = typeof(T) == typeof(object) && value != null ? value.GetType() : typeof(T);
                    result = isClick ? (value is bool b ? !b : value) : ConvertTo(input, type);
                    if (mixed || !Equals(result, value))
                    {
                        GUI.changed = true;
                    }
                    mixed = false;
                    note = " <- host";
                }
            }
            Write(kind, label, mixed ? "\u2014" : Format(result), note);
            return (T)result;
        }

        internal static void Write(string kind, string label, string value, string note)
        {
            lines.Add(new string(' ', 2 * Math.Max(0, indentLevel + depth)) + kind + " \"" + label + "\""
                      + (value == null ? "" : " = " + value) + note);
        }

        internal static string Format(object value)
        {
            switch (value)
            {
                case null:
                    return "None";
                case bool b:
                    return b ? "true" : "false";
                case Object o:
                    return o == null ? "None" : o.name + " (" + o.GetType().Name + ")";
                case Vector3 v:
                    return v.ToString("0.###");
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        private static object ConvertTo(object input, Type type)
        {
            if (input == null || type.IsInstanceOfType(input))
            {
                return input;
            }
            if (type.IsEnum)
            {
                return input is string name ? Enum.Parse(type, name) : Enum.ToObject(type, input);
            }
            return Convert.ChangeType(input, type, CultureInfo.InvariantCulture);
        }
    }
}
