// Part of the Unity editor stand-in (stubs/UnityEditor): a copy of the serialized fields of one or several objects, edited through properties.
using System;
using System.Collections.Generic;
using System.Reflection;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    /// <summary>
    /// Holds each target's serialized data as read by Update(); properties read the first target's copy and write
    /// to every target's copy, and ApplyModifiedProperties() writes the changed fields back to the targets.
    /// </summary>
    public class SerializedObject : IDisposable
    {
        private readonly Object[] targets;
        private readonly List<string> modifiedFields = new List<string>();

        /// <summary>Per target: top-level field name to a copy of its value.</summary>
        internal Dictionary<string, object>[] data;

        public SerializedObject(Object obj) : this(new[] { obj })
        {
        }

        public SerializedObject(Object[] objs)
        {
            targets = (Object[])objs.Clone();
            Update();
        }

        public Object targetObject
        {
            get { return targets.Length > 0 ? targets[0] : null; }
        }

        public Object[] targetObjects
        {
            get { return (Object[])targets.Clone(); }
        }

        internal Type rootType
        {
            get { return targets[0].GetType(); }
        }

        public SerializedProperty FindProperty(string propertyPath)
        {
            return SerializedProperty.Find(this, propertyPath);
        }

        /// <summary>Reads the targets again; changes not yet applied are dropped.</summary>
        public void Update()
        {
            data = new Dictionary<string, object>[targets.Length];
            for (int i = 0; i < targets.Length; i++)
            {
                data[i] = new Dictionary<string, object>();
                foreach (FieldInfo field in SerializedFields.Of(targets[i].GetType()))
                {
                    data[i][field.Name] = SerializedFields.Copy(field.GetValue(targets[i]), field.FieldType);
                }
            }
            modifiedFields.Clear();
        }

        /// <summary>Writes every changed field back to every target; false when nothing changed.</summary>
        public bool ApplyModifiedProperties()
        {
            if (modifiedFields.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < targets.Length; i++)
            {
                foreach (string name in modifiedFields)
                {
                    FieldInfo field = SerializedFields.Find(targets[i].GetType(), name);
                    if (field != null && data[i].TryGetValue(name, out object value))
                    {
                        field.SetValue(targets[i], SerializedFields.Copy(value, field.FieldType));
                    }
                }
            }
            modifiedFields.Clear();
            return true;
        }

        internal void MarkModified(string field)
        {
            if (!modifiedFields.Contains(field))
            {
                modifiedFields.Add(field);
            }
        }

        /// <summary>The top-level properties, in serialization order.</summary>
        internal List<SerializedProperty> RootProperties()
        {
            List<SerializedProperty> result = new List<SerializedProperty>();
            foreach (FieldInfo field in SerializedFields.Of(rootType))
            {
                result.Add(FindProperty(field.Name));
            }
            return result;
        }

        public void Dispose()
        {
        }
    }
}
