// Part of the Unity engine stand-in (stubs/UnityEngine): a data object that lives outside game objects.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        /// <summary>Creates the instance and, as Unity does, calls its Awake and OnEnable when it has them.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Debug.LogError("Instance of " + type + " couldn't be created because it is not a non-abstract ScriptableObject.");
                return null;
            }
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            GameObject.SendMessageTo(instance, "Awake");
            GameObject.SendMessageTo(instance, "OnEnable");
            return instance;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }
}
