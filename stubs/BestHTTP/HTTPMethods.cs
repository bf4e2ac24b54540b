// Stand-in for BestHTTP's request methods: the four the API client sends.
namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Post,
        Put,
        Delete
    }
}
