/*
 * Base for API area classes, each of which supplies its endpoint string.
 */
namespace VRC.Core
{
    public abstract class AreaBase
    {
        public abstract string Endpoint { get; }

        public AreaBase()
        {
        }
    }
}
