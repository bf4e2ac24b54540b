// Stand-in for the BestHTTP LitJson namespace, which the code imports but takes no type from.
namespace BestHTTP.JSON.LitJson
{
    internal static class NamespaceAnchor
    {
    }
}
