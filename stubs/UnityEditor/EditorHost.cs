// Part of the Unity editor stand-in (stubs/UnityEditor): the host's editor hooks; the whole host API is listed in UnityEngine/GUIHost.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityEditor
{
    public static class EditorHost
    {
        private static int scannedAssemblies = -1;
        private static List<Type> editorTypes = new List<Type>();

        /// <summary>One draw pass of an inspector, handling a repaint.</summary>
        public static void Draw(Editor editor)
        {
            Draw(editor, EventType.Repaint);
        }

        /// <summary>One draw pass of an inspector for an event of this type: layout and GUI state restart, then OnInspectorGUI.</summary>
        public static void Draw(Editor editor, EventType type)
        {
            GUIHost.BeginPass(type);
            EditorGUI.ResetState();
            GUIHost.Write("Inspector", editor.GetType().Name, GUIHost.Format(editor.target), type == EventType.Repaint ? "" : " (" + type + ")");
            editor.OnInspectorGUI();
        }

        /// <summary>Runs every [InitializeOnLoadMethod] method of the loaded editor assemblies, as the editor does after a load.</summary>
        public static void RaiseInitializeOnLoadMethods()
        {
            foreach (Type type in EditorTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.IsDefined(typeof(InitializeOnLoadMethodAttribute), false))
                    {
                        method.Invoke(null, null);
                    }
                }
            }
        }

        /// <summary>Raises AssemblyReloadEvents.beforeAssemblyReload, as the editor does before it reloads scripts.</summary>
        public static void RaiseBeforeAssemblyReload()
        {
            AssemblyReloadEvents.RaiseBeforeAssemblyReload();
        }

        /// <summary>
        /// The types of the assemblies that use the editor. Unity loads every editor assembly; here the assemblies
        /// beside the program that the loaded ones reference are loaded first.
        /// </summary>
        internal static List<Type> EditorTypes()
        {
            Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
            if (loaded.Length == scannedAssemblies)
            {
                return editorTypes;
            }
            HashSet<string> seen = new HashSet<string>(loaded.Select(a => a.GetName().Name));
            Queue<Assembly> pending = new Queue<Assembly>(loaded.Where(a => !a.IsDynamic));
            while (pending.Count > 0)
            {
                foreach (AssemblyName reference in pending.Dequeue().GetReferencedAssemblies())
                {
                    if (seen.Add(reference.Name) && File.Exists(Path.Combine(AppContext.BaseDirectory, reference.Name + ".dll")))
                    {
                        pending.Enqueue(Assembly.Load(reference));
                    }
                }
            }
            loaded = AppDomain.CurrentDomain.GetAssemblies();
            List<Type> types = new List<Type>();
            foreach (Assembly assembly in loaded)
            {
                if (assembly == typeof(Editor).Assembly || assembly.GetReferencedAssemblies().Any(r => r.Name == typeof(Editor).Assembly.GetName().Name))
                {
                    try
                    {
                        types.AddRange(assembly.GetTypes());
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types.AddRange(e.Types.Where(t => t != null));
                    }
                }
            }
            editorTypes = types;
            scannedAssemblies = loaded.Length;
            return types;
        }
    }
}
