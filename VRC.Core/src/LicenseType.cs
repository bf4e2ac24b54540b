namespace VRC.Core
{
    /// <summary>
    /// Sent and read as the lower-cased member name, so Avatar is "avatar" on the wire.
    /// </summary>
    public enum LicenseType
    {
        Avatar
    }
}
