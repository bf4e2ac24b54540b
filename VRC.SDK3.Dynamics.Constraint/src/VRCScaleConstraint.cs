using VRC.Dynamics.ManagedTypes;

namespace VRC.SDK3.Dynamics.Constraint.Components
{
    /// <summary>
    /// Scale constraint: scales its target with the sources.
    /// </summary>
    public class VRCScaleConstraint : VRCScaleConstraintBase
    {
    }
}
