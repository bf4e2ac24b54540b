namespace VRC.Core
{
    /// <summary>
    /// The region an instance runs in; US is the zero value, so an instance with no region tag is
    /// in the US.
    /// </summary>
    public enum NetworkRegion
    {
        US,
        USEast,
        Europe,
        Japan
    }
}
