// Stand-in for the platform's web API server: one request as the server got it.
namespace ApiServer
{
    /// <summary>
    /// The path without its leading slash, the query with its "?", and the body as JSON text (a
    /// form as an object of its fields).
    /// </summary>
    public record ServerRequest(string Method, string Path, string Query, string Body);
}
