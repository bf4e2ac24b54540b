// Stand-in for the BestHTTP Timings namespace, which the code imports but takes no type from.
namespace BestHTTP.Timings
{
    internal static class NamespaceAnchor
    {
    }
}
