// Part of the Unity editor stand-in (stubs/UnityEditor): one serialized field (or array element or size) of a SerializedObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    /// <summary>
    /// A path into the serialized data: field names, array indices and an array's size. Getters read the first
    /// target's copy; setters write every target's copy and mark the top-level field for ApplyModifiedProperties.
    /// </summary>
    public class SerializedProperty
    {
        private static readonly object SizeStep = new object();

        /// <summary>isExpanded, per object and property path, kept across serialized objects and draws.</summary>
        private static readonly ConditionalWeakTable<Object, Dictionary<string, bool>> Expanded =
            new ConditionalWeakTable<Object, Dictionary<string, bool>>();

        private readonly SerializedObject owner;
        private readonly object[] steps;

        /// <summary>The declared type of the value (int for an array size).</summary>
        internal readonly Type type;

        /// <summary>The field this property is; null for an array element or size.</summary>
        internal readonly FieldInfo declaringField;

        private SerializedProperty(SerializedObject owner, object[] steps, Type type, FieldInfo field, string path)
        {
            this.owner = owner;
            this.steps = steps;
            this.type = type;
            declaringField = field;
            propertyPath = path;
        }

        public SerializedObject serializedObject
        {
            get { return owner; }
        }

        /// <summary>Unity's path form, e.g. "Sources.source0.Weight", "list.Array.data[3]", "list.Array.size".</summary>
        public string propertyPath { get; }

        public SerializedPropertyType propertyType
        {
            get
            {
                if (steps[steps.Length - 1] == SizeStep)
                {
                    return SerializedPropertyType.ArraySize;
                }
                if (type == typeof(bool))
                {
                    return SerializedPropertyType.Boolean;
                }
                if (type == typeof(float) || type == typeof(double))
                {
                    return SerializedPropertyType.Float;
                }
                if (type.IsEnum)
                {
                    return SerializedPropertyType.Enum;
                }
                if (type.IsPrimitive)
                {
                    return SerializedPropertyType.Integer;
                }
                if (type == typeof(string))
                {
                    return SerializedPropertyType.String;
                }
                if (typeof(Object).IsAssignableFrom(type))
                {
                    return SerializedPropertyType.ObjectReference;
                }
                // Any other struct, such as Vector2 or Color, gives Generic in this stub, unlike
                // Unity, which reports its own property type for each of these.
                return type == typeof(Vector3) ? SerializedPropertyType.Vector3 : SerializedPropertyType.Generic;
            }
        }

        internal bool isArray
        {
            get { return steps[steps.Length - 1] != SizeStep && SerializedFields.ElementType(type) != null; }
        }

        /// <summary>The label Unity gives the field: "Element 3" for an element, else the nicified field name.</summary>
        internal string displayName
        {
            get
            {
                object last = steps[steps.Length - 1];
                if (last is int index)
                {
                    return "Element " + index;
                }
                return last == SizeStep ? "Size" : Nicify((string)last);
            }
        }

        /// <summary>False for a field marked [HideInInspector].</summary>
        internal bool isVisible
        {
            get { return declaringField == null || !declaringField.IsDefined(typeof(HideInInspector), false); }
        }

        public bool boolValue
        {
            get { return Read(0) is bool b && b; }
            set { Write(value); }
        }

        /// <summary>Also an enum's underlying value, or an array's size.</summary>
        public int intValue
        {
            get { return Convert.ToInt32(Read(0), CultureInfo.InvariantCulture); }
            set { Write(type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture)); }
        }

        public float floatValue
        {
            get { return Convert.ToSingle(Read(0), CultureInfo.InvariantCulture); }
            set { Write(Convert.ChangeType(value, type, CultureInfo.InvariantCulture)); }
        }

        public Vector3 vector3Value
        {
            get { return Read(0) is Vector3 v ? v : default; }
            set { Write(value); }
        }

        /// <summary>An object of another type than the field's is stored as null, as Unity's object field refuses it.</summary>
        public Object objectReferenceValue
        {
            get { return Read(0) as Object; }
            set { Write(type.IsInstanceOfType(value) ? value : null); }
        }

        /// <summary>A copy of the whole value (a struct, class, array or single value).</summary>
        public object boxedValue
        {
            get { return SerializedFields.Copy(Read(0), type); }
            set { Write(SerializedFields.Copy(value, type)); }
        }

        public int arraySize
        {
            get { return Read(0) is IList list ? list.Count : 0; }
            set { FindPropertyRelative("Array.size").Write(value); }
        }

        /// <summary>True when the targets hold different data here.</summary>
        public bool hasMultipleDifferentValues
        {
            get
            {
                for (int i = 1; i < owner.data.Length; i++)
                {
                    if (!SerializedFields.Same(Read(0), Read(i)))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool isExpanded
        {
            get { return Expanded.GetOrCreateValue(owner.targetObject).TryGetValue(propertyPath, out bool open) && open; }
            set { Expanded.GetOrCreateValue(owner.targetObject)[propertyPath] = value; }
        }

        public SerializedProperty FindPropertyRelative(string relativePropertyPath)
        {
            return Resolve(owner, new List<object>(steps), type, declaringField, propertyPath, relativePropertyPath);
        }

        /// <summary>Null when the index is past the end of the array.</summary>
        public SerializedProperty GetArrayElementAtIndex(int index)
        {
            return FindPropertyRelative("Array.data[" + index + "]");
        }

        public void ClearArray()
        {
            arraySize = 0;
        }

        internal static SerializedProperty Find(SerializedObject owner, string path)
        {
            return Resolve(owner, new List<object>(), owner.rootType, null, null, path);
        }

        /// <summary>The elements of an array, or the fields of a struct or class, in order.</summary>
        internal List<SerializedProperty> Children()
        {
            List<SerializedProperty> result = new List<SerializedProperty>();
            if (isArray)
            {
                for (int i = 0; i < arraySize; i++)
                {
                    result.Add(GetArrayElementAtIndex(i));
                }
            }
            else if (propertyType == SerializedPropertyType.Generic)
            {
                foreach (FieldInfo child in SerializedFields.Of(type))
                {
                    result.Add(FindPropertyRelative(child.Name));
                }
            }
            return result;
        }

        /// <summary>The property whose child this one is; null at the top level.</summary>
        internal SerializedProperty Parent()
        {
            if (steps.Length == 1)
            {
                return null;
            }
            int cut = steps[steps.Length - 1] is string ? propertyPath.LastIndexOf('.') : propertyPath.LastIndexOf(".Array.", StringComparison.Ordinal);
            return owner.FindProperty(propertyPath.Substring(0, cut));
        }

        private static SerializedProperty Resolve(SerializedObject owner, List<object> steps, Type type, FieldInfo field, string path, string relative)
        {
            string[] parts = relative.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                Type element = steps.Count > 0 && steps[steps.Count - 1] == SizeStep ? null : SerializedFields.ElementType(type);
                if (parts[i] == "Array" && element != null && i + 1 < parts.Length)
                {
                    string part = parts[++i];
                    if (part == "size")
                    {
                        steps.Add(SizeStep);
                        type = typeof(int);
                    }
                    else if (part.StartsWith("data[", StringComparison.Ordinal) && part.EndsWith("]", StringComparison.Ordinal)
                             && int.TryParse(part.Substring(5, part.Length - 6), NumberStyles.None, CultureInfo.InvariantCulture, out int index)
                             && TryWalk(owner.data[0], steps, out object list) && index < ((IList)list).Count)
                    {
                        steps.Add(index);
                        type = element;
                    }
                    else
                    {
                        return null;
                    }
                    field = null;
                    path += ".Array." + part;
                    continue;
                }
                if (element != null || SerializedFields.IsLeaf(type) && type != typeof(Vector3)
                    && !(steps.Count == 0 && typeof(Object).IsAssignableFrom(type)))
                {
                    return null;
                }
                field = SerializedFields.Find(type, parts[i]);
                if (field == null)
                {
                    return null;
                }
                steps.Add(field.Name);
                type = field.FieldType;
                path = path == null ? field.Name : path + "." + field.Name;
            }
            return new SerializedProperty(owner, steps.ToArray(), type, field, path);
        }

        private static bool TryWalk(object root, IList<object> steps, out object value)
        {
            value = root;
            foreach (object step in steps)
            {
                if (step is string name)
                {
                    if (value is Dictionary<string, object> fields)
                    {
                        if (!fields.TryGetValue(name, out value))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        value = SerializedFields.Find(value.GetType(), name).GetValue(value);
                    }
                }
                else if (step is int index)
                {
                    IList list = (IList)value;
                    if (index >= list.Count)
                    {
                        return false;
                    }
                    value = list[index];
                }
                else
                {
                    value = ((IList)value).Count;
                }
            }
            return true;
        }

        private object Read(int target)
        {
            return TryWalk(owner.data[target], steps, out object value) ? value : null;
        }

        /// <summary>Stores a copy of the value in every target's data; the field counts as modified if any target differed.</summary>
        private void Write(object value)
        {
            bool changed = false;
            for (int i = 0; i < owner.data.Length; i++)
            {
                if (TryWalk(owner.data[i], steps, out object old) && SerializedFields.Same(old, value))
                {
                    continue;
                }
                changed = true;
                WriteAt(owner.data[i], 0, value);
            }
            if (changed)
            {
                owner.MarkModified((string)steps[0]);
            }
        }

        /// <summary>Sets the value below container and returns the container (a new array when one was resized).</summary>
        private object WriteAt(object container, int depth, object value)
        {
            object step = steps[depth];
            if (step == SizeStep)
            {
                return SerializedFields.Resize((IList)container, container.GetType(), (int)value);
            }
            object child = value;
            if (depth < steps.Length - 1)
            {
                if (!TryWalk(container, new[] { step }, out object current))
                {
                    return container;
                }
                child = WriteAt(current, depth + 1, value);
            }
            else
            {
                child = SerializedFields.Copy(value, type);
            }
            if (step is int index)
            {
                IList list = (IList)container;
                if (index < list.Count)
                {
                    list[index] = child;
                }
            }
            else if (container is Dictionary<string, object> fields)
            {
                fields[(string)step] = child;
            }
            else
            {
                SerializedFields.Find(container.GetType(), (string)step).SetValue(container, child);
            }
            return container;
        }

        /// <summary>Unity's display form of a field name: "layerCollisionArr" is "Layer Collision Arr", "source0" "Source 0".</summary>
        internal static string Nicify(string name)
        {
            if (name.StartsWith("m_", StringComparison.Ordinal))
            {
                name = name.Substring(2);
            }
            name = name.TrimStart('_');
            if (name.Length > 1 && name[0] == 'k' && char.IsUpper(name[1]))
            {
                name = name.Substring(1);
            }
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                char previous = i > 0 ? name[i - 1] : ' ';
                bool wordStart = char.IsUpper(c) && (char.IsLower(previous) || (char.IsUpper(previous) && i + 1 < name.Length && char.IsLower(name[i + 1])))
                                 || char.IsDigit(c) && char.IsLetter(previous);
                if (i > 0 && wordStart)
                {
                    result.Append(' ');
                }
                result.Append(i == 0 ? char.ToUpperInvariant(c) : c);
            }
            return result.ToString();
        }
    }
}
