// Part of the Unity engine stand-in (stubs/UnityEngine): the base of every engine object.
namespace UnityEngine
{
    /// <summary>
    /// Base of engine objects. As in Unity, a destroyed object compares equal to null (and converts to false)
    /// although the reference itself is not null. Destroy takes effect at once: the stand-in has no frame loop.
    /// </summary>
    public class Object
    {
        private static int nextInstanceId;
        private readonly int instanceId = System.Threading.Interlocked.Increment(ref nextInstanceId);
        private string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value ?? ""; }
        }

        public static void Destroy(Object obj)
        {
            DestroyImmediate(obj);
        }

        public static void Destroy(Object obj, float t)
        {
            DestroyImmediate(obj);
        }

        /// <summary>A null or already destroyed object is left alone.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                obj.OnDestroyObject();
            }
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            DestroyImmediate(obj);
        }

        /// <summary>Marks the object destroyed; game objects and components also detach what hangs on them.</summary>
        internal virtual void OnDestroyObject()
        {
            destroyed = true;
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object))
            {
                return false;
            }
            return this == o;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }
    }
}
