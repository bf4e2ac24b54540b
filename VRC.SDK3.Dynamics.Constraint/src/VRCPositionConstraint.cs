using VRC.Dynamics.ManagedTypes;

namespace VRC.SDK3.Dynamics.Constraint.Components
{
    /// <summary>
    /// Position constraint: moves its target with the sources.
    /// </summary>
    public class VRCPositionConstraint : VRCPositionConstraintBase
    {
    }
}
