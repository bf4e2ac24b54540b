/*
 * A listing type whose only member, Unknown, is also its zero value.
 */
namespace VRC.Core
{
    public enum ListingType
    {
        Unknown
    }
}
