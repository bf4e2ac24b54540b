/*
 * Marker attribute for any declaration, not inherited, optionally carrying a note; JetBrains
 * analysis treats marked members as used.
 */
using System;
using JetBrains.Annotations;

namespace VRC.Core.Annotations;

[MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
[AttributeUsage(AttributeTargets.All, Inherited = false)]
internal sealed class WeldaRiaInternalAPI : Attribute
{
    [CanBeNull]
    public string Comment { get; }

    public WeldaRiaInternalAPI()
    {
    }

    public WeldaRiaInternalAPI([NotNull] string comment)
    {
        Comment = comment;
    }
}
