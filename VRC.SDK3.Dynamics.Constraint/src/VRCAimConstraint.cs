using VRC.Dynamics.ManagedTypes;

namespace VRC.SDK3.Dynamics.Constraint.Components
{
    /// <summary>
    /// Aim constraint: turns its target to aim at the sources.
    /// </summary>
    public class VRCAimConstraint : VRCAimConstraintBase
    {
    }
}
