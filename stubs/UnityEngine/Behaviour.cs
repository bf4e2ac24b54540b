// Part of the Unity engine stand-in (stubs/UnityEngine): a component that is enabled; nothing in this host disables one.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        public bool isActiveAndEnabled
        {
            get { return owner != null; }
        }
    }
}
