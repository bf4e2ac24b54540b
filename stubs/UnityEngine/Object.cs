// Part of the Unity engine stand-in (stubs/UnityEngine): the base of every engine object.
namespace UnityEngine
{
    /// <summary>Base of engine objects. Nothing is destroyed in this host, so equality is plain reference equality.</summary>
    public class Object
    {
        private string objectName = "";

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value ?? ""; }
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }
    }
}
