/*
 * Interval units; Undefined is the zero value, so a default interval reads as Undefined.
 */
namespace VRC.Core
{
    public enum TimeInterval
    {
        Undefined,
        Months,
        Forevers
    }
}
