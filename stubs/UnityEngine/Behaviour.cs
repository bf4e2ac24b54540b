// Part of the Unity engine stand-in (stubs/UnityEngine): a component that can be enabled and disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool isEnabled = true;

        /// <summary>Switching it calls the component's OnEnable or OnDisable, as Unity does.</summary>
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                if (owner != null && !destroyed)
                {
                    GameObject.SendMessageTo(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return isEnabled && owner != null && !destroyed; }
        }
    }
}
