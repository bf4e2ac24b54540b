namespace VRC.Core;

/// <summary>
/// Specifies the environment where network requests will route to.
/// </summary>
public enum ApiServerEnvironment
{
    /// <summary>
    /// Explicit values keep each member's number fixed if members are reordered.
    /// </summary>
    Dev = 0,
    Release = 1,
    DevCE = 2,
}
