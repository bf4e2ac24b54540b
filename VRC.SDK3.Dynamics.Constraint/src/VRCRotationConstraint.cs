using VRC.Dynamics.ManagedTypes;

namespace VRC.SDK3.Dynamics.Constraint.Components
{
    /// <summary>
    /// Rotation constraint: turns its target with the sources.
    /// </summary>
    public class VRCRotationConstraint : VRCRotationConstraintBase
    {
    }
}
