using VRC.Dynamics.ManagedTypes;

namespace VRC.SDK3.Dynamics.Constraint.Components
{
    /// <summary>
    /// Parent constraint: moves and turns its target as if it were a child of the sources.
    /// </summary>
    public class VRCParentConstraint : VRCParentConstraintBase
    {
    }
}
