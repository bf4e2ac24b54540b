using VRC.Dynamics.ManagedTypes;

namespace VRC.SDK3.Dynamics.Constraint.Components
{
    /// <summary>
    /// Look-at constraint: turns its target to look at the sources.
    /// </summary>
    public class VRCLookAtConstraint : VRCLookAtConstraintBase
    {
    }
}
