// Part of the Unity editor stand-in (stubs/UnityEditor): a list control whose elements the caller draws; the host clicks
// "+" / "-" (GUIHost.Click), selects with GUIHost.SetValue("Select", index) and moves with GUIHost.SetValue("Reorder", (from, to)).
using System;
using System.Collections;
using UnityEditor;
using UnityEngine;

namespace UnityEditorInternal
{
    public class ReorderableList
    {
        public delegate void ElementCallbackDelegate(Rect rect, int index, bool isActive, bool isFocused);

        public delegate float ElementHeightCallbackDelegate(int index);

        public delegate bool CanAddCallbackDelegate(ReorderableList list);

        public delegate bool CanRemoveCallbackDelegate(ReorderableList list);

        public delegate void AddCallbackDelegate(ReorderableList list);

        public delegate void RemoveCallbackDelegate(ReorderableList list);

        public delegate void ReorderCallbackDelegateV2(ReorderableList list, int oldIndex, int newIndex);

        private const float FooterHeight = 20f;
        private const float ElementHeight = 21f;

        private readonly Type elementType;

        public ElementCallbackDelegate drawElementCallback;
        public ElementHeightCallbackDelegate elementHeightCallback;
        public CanAddCallbackDelegate onCanAddCallback;
        public CanRemoveCallbackDelegate onCanRemoveCallback;
        public AddCallbackDelegate onAddCallback;
        public RemoveCallbackDelegate onRemoveCallback;
        public ReorderCallbackDelegateV2 onReorderCallbackWithDetails;

        public float headerHeight = 20f;

        public ReorderableList(IList elements, Type elementType)
        {
            list = elements;
            this.elementType = elementType;
        }

        public IList list { get; set; }

        /// <summary>The selected element, -1 for none.</summary>
        public int index { get; set; } = -1;

        public int count
        {
            get { return list.Count; }
        }

        public float GetHeight()
        {
            float height = headerHeight + FooterHeight + 7f;
            for (int i = 0; i < count; i++)
            {
                height += ElementHeightOf(i);
            }
            return count == 0 ? height + ElementHeight : height;
        }

        /// <summary>
        /// Takes the host's selection and reorder input, draws the elements through drawElementCallback, then the
        /// "+" and "-" buttons (disabled when the can-add / can-remove callbacks say no, "-" also for an empty list).
        /// </summary>
        public void DoList(Rect rect)
        {
            index = Math.Min(index, count - 1);
            GUIHost.Write("List", "", count + " elements, selected " + index, GUI.enabled ? "" : " [disabled]");
            if (GUIHost.TakeInput("Select", null, out object selected, out _) && GUI.enabled)
            {
                index = Convert.ToInt32(selected);
            }
            if (GUIHost.TakeInput("Reorder", null, out object move, out _) && GUI.enabled)
            {
                (int from, int to) = ((int, int))move;
                object item = list[from];
                list.RemoveAt(from);
                list.Insert(to, item);
                index = to;
                onReorderCallbackWithDetails?.Invoke(this, from, to);
            }

            float y = rect.y + headerHeight;
            GUIHost.depth++;
            for (int i = 0; i < count; i++)
            {
                float height = ElementHeightOf(i);
                Rect elementRect = new Rect(rect.x + 20f, y, rect.width - 26f, height);
                if (drawElementCallback != null)
                {
                    // The stub passes isFocused the same as isActive; Unity passes whether the
                    // list itself has keyboard focus.
                    drawElementCallback(elementRect, i, i == index, i == index);
                }
                else
                {
                    GUIHost.Write("Label", "Element " + i, GUIHost.Format(list[i]), "");
                }
                y += height;
            }
            GUIHost.depth--;

            Rect addRect = new Rect(rect.xMax - 58f, y, 25f, FooterHeight);
            EditorGUI.BeginDisabledGroup(onCanAddCallback != null && !onCanAddCallback(this));
            bool add = GUIHost.Control("Button", "+", null, addRect, false, false);
            EditorGUI.EndDisabledGroup();
            // The stub enables "-" with nothing selected, and the default removal then drops the
            // last element; Unity disables the button when index is outside the list.
            EditorGUI.BeginDisabledGroup(count == 0 || (onCanRemoveCallback != null && !onCanRemoveCallback(this)));
            bool remove = GUIHost.Control("Button", "-", null, new Rect(addRect) { x = addRect.xMax + 4f }, false, false);
            EditorGUI.EndDisabledGroup();

            if (add)
            {
                if (onAddCallback != null)
                {
                    onAddCallback(this);
                }
                else
                {
                    list.Add(elementType.IsValueType ? Activator.CreateInstance(elementType) : null);
                    index = list.Count - 1;
                }
            }
            else if (remove)
            {
                if (onRemoveCallback != null)
                {
                    onRemoveCallback(this);
                }
                else
                {
                    list.RemoveAt(index < 0 ? count - 1 : index);
                    index = Math.Min(index, count - 1);
                }
            }
        }

        private float ElementHeightOf(int i)
        {
            return elementHeightCallback != null ? elementHeightCallback(i) : ElementHeight;
        }
    }
}
