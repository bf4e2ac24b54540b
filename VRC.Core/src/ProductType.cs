namespace VRC.Core
{
    /// <summary>
    /// Wire values are the lower-cased member names; a null product type reads as unknown.
    /// </summary>
    public enum ProductType
    {
        unknown
    }
}
