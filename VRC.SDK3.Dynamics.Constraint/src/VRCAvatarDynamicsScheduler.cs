using UnityEngine;

namespace VRC.Dynamics
{
    /// <summary>
    /// Runs the constraint updates.
    /// </summary>
    public static class VRCAvatarDynamicsScheduler
    {
        /// <summary>
        /// Solves every active, enabled constraint now, in the order they were enabled, when the
        /// manager is running and, in edit mode, when the edit-mode setting allows it.
        /// </summary>
        public static void UpdateConstraints()
        {
            if (!VRCConstraintManager.IsInitialized
                || (!Application.isPlaying && !VRCConstraintManager.CanExecuteConstraintJobsInEditMode))
            {
                return;
            }
            foreach (VRCConstraintBase constraint in VRCConstraintManager.GetConstraints())
            {
                if (constraint.IsActive && constraint.isActiveAndEnabled)
                {
                    constraint.Solve();
                }
            }
        }
    }
}
