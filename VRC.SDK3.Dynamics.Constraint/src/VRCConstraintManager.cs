using System.Collections.Generic;

namespace VRC.Dynamics
{
    /// <summary>
    /// Keeps the enabled constraints and runs them once started. The editor starts it on every
    /// load and stops it before an assembly reload.
    /// </summary>
    public static class VRCConstraintManager
    {
        private static readonly List<VRCConstraintBase> Constraints = new List<VRCConstraintBase>();

        /// <summary>
        /// The SDK setting "Execute Constraints in Edit Mode"; when off, constraints only run in
        /// Play mode.
        /// </summary>
        public static bool CanExecuteConstraintJobsInEditMode { get; set; } = true;

        internal static bool IsInitialized { get; private set; }

        /// <summary>
        /// Starts running the constraints; a second call while running changes nothing.
        /// </summary>
        public static void Initialize()
        {
            IsInitialized = true;
        }

        public static void UnInitialize()
        {
            IsInitialized = false;
        }

        internal static void Register(VRCConstraintBase constraint)
        {
            if (!Constraints.Contains(constraint))
            {
                Constraints.Add(constraint);
            }
        }

        internal static void Unregister(VRCConstraintBase constraint)
        {
            Constraints.Remove(constraint);
        }

        /// <summary>
        /// The enabled constraints in the order they were enabled.
        /// </summary>
        internal static VRCConstraintBase[] GetConstraints()
        {
            Constraints.RemoveAll(constraint => constraint == null);
            return Constraints.ToArray();
        }
    }
}
