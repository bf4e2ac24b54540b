// Stands in for the job scheduler's priorities (UpdateDelegator) that API requests are queued with.
namespace UpdateDelegator
{
    public enum JobPriority
    {
        Normal,
        ApiMetadata,
        ApiBlocking
    }
}
