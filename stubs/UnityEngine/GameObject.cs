// Part of the Unity engine stand-in (stubs/UnityEngine): a game object holding components, starting with its Transform.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private readonly Transform ownTransform;

        public GameObject(string name)
        {
            this.name = name;
            ownTransform = new Transform();
            ownTransform.owner = this;
            components.Add(ownTransform);
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        public T AddComponent<T>() where T : Component
        {
            return AddComponent(typeof(T)) as T;
        }

        /// <summary>
        /// Adds the components named by [RequireComponent] first, refuses a second component of a type marked
        /// [DisallowMultipleComponent] (logging an error and returning null), then calls Awake and OnEnable.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || componentType.IsGenericTypeDefinition)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            Type disallowed = FindDisallowMultiple(componentType);
            if (disallowed != null && GetComponent(disallowed) != null)
            {
                Debug.LogError("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                Type required = require.m_Type0;
                if (required != null && GetComponent(required) == null && AddComponent(required) == null)
                {
                    Debug.LogError("Can't add component '" + componentType.Name + "' to " + name + " because its required component '" + required.Name + "' could not be added.");
                    return null;
                }
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.owner = this;
            components.Add(component);
            // This stub calls Awake and then OnEnable at once, because its game object has no
            // active state. Unity runs them here only when the game object is active, and
            // otherwise waits until the object is activated.
            SendMessageTo(component, "Awake");
            SendMessageTo(component, "OnEnable");
            return component;
        }

        /// <summary>The type (the component's or a base's, Transform always) that allows one instance per object.</summary>
        private static Type FindDisallowMultiple(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return typeof(Transform);
            }
            for (Type t = componentType; t != null && t != typeof(Component); t = t.BaseType)
            {
                if (t.IsDefined(typeof(DisallowMultipleComponent), false))
                {
                    return t;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            return components.FindAll(type.IsInstanceOfType).ToArray();
        }

        /// <summary>Calls a parameterless instance method of that name (any access level, most derived first) if the object has one.</summary>
        internal static void SendMessageTo(Object target, string methodName)
        {
            for (Type t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(target, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        // As in Unity, an exception thrown by a message is logged and the caller goes on.
                        Debug.LogException(e.InnerException);
                    }
                    return;
                }
            }
        }
    }
}
