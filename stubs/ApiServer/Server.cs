// Stand-in for the platform's web API server: JSON documents in memory by path, on loopback only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace ApiServer
{
    /// <summary>
    /// Serves http://127.0.0.1:port/ from the caller's seed (path -> JSON value; "METHOD path" ->
    /// the reply to that method on that path, sent with the status_code of an error reply).
    /// GET answers the document or 404; POST stores the body and PUT merges it into the document;
    /// DELETE removes the document; each answers with the document. One line is printed per
    /// request. It holds nothing that the seed did not give it or a request did not store.
    /// </summary>
    public sealed class Server : IDisposable
    {
        readonly Dictionary<string, JsonNode> documents = new Dictionary<string, JsonNode>();
        readonly Dictionary<string, JsonNode> replies = new Dictionary<string, JsonNode>();
        readonly List<ServerRequest> requests = new List<ServerRequest>();
        readonly HttpListener listener = new HttpListener();
        readonly TextWriter log;

        /// <summary>
        /// Port 0 takes a free one.
        /// </summary>
        public Server(string seedJson, int port = 0, TextWriter log = null)
        {
            foreach (var pair in JsonNode.Parse(seedJson).AsObject())
            {
                var space = pair.Key.IndexOf(' ');
                if (space > 0) replies[pair.Key.Substring(0, space).ToUpperInvariant() + " " + Normalize(pair.Key.Substring(space + 1))] = pair.Value;
                else documents[Normalize(pair.Key)] = pair.Value;
            }
            Port = port != 0 ? port : FreePort();
            this.log = log ?? Console.Out;
            listener.Prefixes.Add(Url);
        }

        public int Port { get; }

        public string Url => $"http://127.0.0.1:{Port}/";

        public IReadOnlyList<ServerRequest> Requests
        {
            get { lock (requests) return requests.ToList(); }
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Listen);
        }

        public void Dispose() => listener.Close();

        async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string method = request.HttpMethod.ToUpperInvariant();
            string path = Normalize(request.Url.AbsolutePath);
            string query = request.Url.Query;
            byte[] raw;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                raw = buffer.ToArray();
            }
            var body = ReadBody(raw, request.ContentType);
            var seen = new ServerRequest(method, path, query, body?.ToJsonString() ?? (raw.Length > 0 ? Encoding.UTF8.GetString(raw) : ""));
            lock (requests) requests.Add(seen);
            log.WriteLine(string.Join(" ", new[] { seen.Method, "/" + seen.Path, seen.Query, seen.Body }.Where(s => s.Length > 0)));

            var (status, reply) = Answer(method, path, query, body);
            var bytes = Encoding.UTF8.GetBytes(reply?.ToJsonString() ?? "null");
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }

        (int, JsonNode) Answer(string method, string path, string query, JsonNode body)
        {
            lock (documents)
            {
                if (replies.TryGetValue(method + " " + path, out var seeded))
                    return ((seeded as JsonObject)?["error"]?["status_code"]?.GetValue<int>() ?? 200, seeded?.DeepClone());
                documents.TryGetValue(path, out var document);
                switch (method)
                {
                    case "GET" when document != null:
                        return (200, Page(document.DeepClone(), query));
                    case "POST":
                        documents[path] = body?.DeepClone();
                        return (200, body);
                    case "PUT":
                        if (document is JsonObject target && body is JsonObject changes)
                            foreach (var change in changes.ToList()) target[change.Key] = change.Value?.DeepClone();
                        else documents[path] = body?.DeepClone();
                        return (200, documents[path]?.DeepClone());
                    case "DELETE" when document != null:
                        documents.Remove(path);
                        return (200, document);
                    default:
                        var message = $"{method} /{path}: nothing here";
                        return (404, new JsonObject { ["error"] = new JsonObject { ["message"] = message, ["status_code"] = 404 } });
                }
            }
        }

        /// <summary>
        /// An array read with n or offset in the query gives that page of it, as the API pages lists.
        /// </summary>
        static JsonNode Page(JsonNode document, string query)
        {
            var args = System.Web.HttpUtility.ParseQueryString(query);
            if (document is not JsonArray items || args["n"] == null && args["offset"] == null) return document;
            int offset = int.TryParse(args["offset"], out var skip) ? skip : 0;
            int count = int.TryParse(args["n"], out var take) ? take : items.Count;
            return new JsonArray(items.Skip(offset).Take(count).Select(item => item?.DeepClone()).ToArray());
        }

        /// <summary>
        /// A JSON body as it is, a multipart form as an object of its fields (files as name, type
        /// and length), other text as a string.
        /// </summary>
        static JsonNode ReadBody(byte[] raw, string contentType)
        {
            if (raw.Length == 0) return null;
            if (contentType != null && contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                return ReadForm(raw, contentType.Split("boundary=")[1].Trim('"'));
            var text = Encoding.UTF8.GetString(raw);
            try { return JsonNode.Parse(text); }
            catch (JsonException) { return JsonValue.Create(text); }
        }

        static JsonObject ReadForm(byte[] raw, string boundary)
        {
            var form = new JsonObject();
            var latin = Encoding.Latin1.GetString(raw);
            foreach (var part in latin.Split("--" + boundary).Skip(1))
            {
                var split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0) continue;
                var headers = part.Substring(0, split);
                var content = part.Substring(split + 4);
                if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
                var name = HeaderValue(headers, "name");
                var fileName = HeaderValue(headers, "filename");
                if (fileName == null)
                {
                    form[name] = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(content));
                    continue;
                }
                var type = headers.Split("\r\n").FirstOrDefault(h => h.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase))?.Substring(13).Trim();
                form[name] = new JsonObject { ["name"] = fileName, ["type"] = type, ["length"] = content.Length };
            }
            return form;
        }

        static string HeaderValue(string headers, string key)
        {
            foreach (var piece in headers.Split(';', '\r', '\n'))
            {
                var item = piece.Trim();
                if (item.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase)) return item.Substring(key.Length + 1).Trim('"');
            }
            return null;
        }

        static string Normalize(string path) => Uri.UnescapeDataString(path.Trim().Trim('/'));

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
