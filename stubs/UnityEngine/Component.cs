// Part of the Unity engine stand-in (stubs/UnityEngine): a component attached to a game object.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner == null ? null : owner.transform; }
        }

        /// <summary>As in Unity, a component's name is its game object's name.</summary>
        public override string name
        {
            get { return owner == null ? base.name : owner.name; }
            set
            {
                if (owner == null)
                {
                    base.name = value;
                }
                else
                {
                    owner.name = value;
                }
            }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return owner.GetComponent(type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            return owner.TryGetComponent(out component);
        }

        public T[] GetComponents<T>()
        {
            return owner.GetComponents<T>();
        }

        public Component[] GetComponents(Type type)
        {
            return owner.GetComponents(type);
        }

        internal override void OnDestroyObject()
        {
            if (this is Transform && owner != null && !owner.destroyed)
            {
                // Unity refuses to destroy a transform on its own.
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            if (owner != null)
            {
                owner.RemoveComponent(this);
            }
            base.OnDestroyObject();
        }
    }
}
