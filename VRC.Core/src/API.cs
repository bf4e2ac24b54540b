using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BestHTTP;
using BestHTTP.Forms;
using BestHTTP.SecureProtocol.Org.BouncyCastle.Asn1.X509;
using UpdateDelegator;
using static BestHTTP.JSON.Json;

namespace VRC.Core
{
    /// <summary>
    /// The client of the platform's web API. Every Send* call returns at once; the request runs
    /// on the thread pool with HttpClient against BaseUrl, and the container's OnSuccess or
    /// OnError is then called on that pool thread (a reply served from the cache is also called
    /// back on the pool, never before Send* returns). A caller that must wait completes a
    /// TaskCompletionSource from those callbacks.
    /// GET and DELETE carry their parameters as the query (a list repeats its key), POST and PUT
    /// as a JSON object body, form posts as multipart/form-data. The reply goes through the
    /// container's Validate; Code is the HTTP status (0 when no reply came) and Error the server's
    /// error.message. A successful GET reply is kept in ApiCache under its URL for cacheLifetime
    /// seconds unless disableCache, and served from there without a request while it lasts.
    /// useCookies sends and keeps the session cookies; the Send* forms other than SendRequest
    /// always do. Requests start at once in any priority; the arguments the callers pass only
    /// in one fixed form (the unused* ones) are taken and not used.
    /// </summary>
    public static class API
    {
        /// <summary>
        /// Seconds a GET reply is kept when the caller gives no lifetime.
        /// </summary>
        public const float DefaultCacheLifetime = 10f;

        /// <summary>
        /// The address every endpoint is appended to.
        /// </summary>
        public static string BaseUrl { get; set; } = "https://api.service.example/api/1/";

        /// <summary>
        /// The signed-in user's favorite lists.
        /// </summary>
        public static FavoriteLists Favorites { get; } = new FavoriteLists();

        private static readonly HttpClient cookieClient = new HttpClient(Verified(new HttpClientHandler { CookieContainer = new CookieContainer() }));

        private static readonly HttpClient plainClient = new HttpClient(Verified(new HttpClientHandler { UseCookies = false }));

        /// <summary>
        /// Creates the certificate verifier once and has it judge the server's chain on every HTTPS connection.
        /// </summary>
        private static HttpClientHandler Verified(HttpClientHandler handler)
        {
            if (ApiCertificateVerifier.Instance == null) ApiCertificateVerifier.Initialize();
            handler.ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => ApiCertificateVerifier.Instance.IsValid(request.RequestUri,
                chain.ChainElements.Select(element => X509CertificateStructure.GetInstance(element.Certificate.RawData)).ToArray());
            return handler;
        }

        /// <summary>
        /// Request parameters as SendRequest takes them.
        /// </summary>
        public struct ApiRequestData
        {
            public ApiRequestData(Dictionary<string, Token> parameters)
            {
                Parameters = parameters;
            }

            public Dictionary<string, Token> Parameters { get; }

            public static implicit operator ApiRequestData(Dictionary<string, Token> parameters) => new ApiRequestData(parameters);
        }

        public sealed class FavoriteLists
        {
            public List<FavoriteListModel> Lists { get; } = new List<FavoriteListModel>();

            /// <summary>
            /// The list of this type holding the favorite, or null.
            /// </summary>
            public FavoriteListModel FindListContainingFavoriteId(FavoriteType type, string favoriteId)
            {
                return Lists.Find(list => list.type == type && list.ContainsFavoriteByFavoriteId(favoriteId));
            }
        }

        public static void SendGetRequest<T>(string endpoint, T responseContainer, Dictionary<string, Token> requestParams = null, bool disableCache = false,
            float cacheLifetime = DefaultCacheLifetime, Action<Token> unusedCallback = null, bool unusedFlag = false, JobPriority priority = JobPriority.Normal,
            object unusedState = null) where T : ApiContainer
        {
            Send(HTTPMethods.Get, endpoint, responseContainer, requestParams, null, true, disableCache, cacheLifetime);
        }

        public static void SendPostRequest(string endpoint, ApiContainer responseContainer, Dictionary<string, Token> requestParams = null, object unusedState = null,
            bool unusedFlag = false, int unusedCount = 2, JobPriority priority = JobPriority.Normal, object unusedContext = null)
        {
            Send(HTTPMethods.Post, endpoint, responseContainer, requestParams, null, true, true, 0);
        }

        public static void SendPutRequest<T>(string endpoint, T responseContainer, Dictionary<string, Token> requestParams = null, object unusedState = null,
            bool unusedFlag = false, JobPriority priority = JobPriority.Normal, float unusedNumber = 0, object unusedContext = null) where T : ApiContainer
        {
            Send(HTTPMethods.Put, endpoint, responseContainer, requestParams, null, true, true, 0);
        }

        public static void SendDeleteRequest<T>(string endpoint, T responseContainer, Dictionary<string, Token> requestParams = null, object unusedState = null,
            bool unusedFlag = false, JobPriority priority = JobPriority.Normal, object unusedContext = null) where T : ApiContainer
        {
            Send(HTTPMethods.Delete, endpoint, responseContainer, requestParams, null, true, true, 0);
        }

        public static void SendPostFormRequest(string endpoint, ApiContainer responseContainer, HTTPMultiPartForm form, object unusedState = null,
            bool unusedFlag = false, JobPriority priority = JobPriority.Normal, object unusedContext = null)
        {
            Send(HTTPMethods.Post, endpoint, responseContainer, null, form, true, true, 0);
        }

        public static void SendRequest(string endpoint, HTTPMethods method, ApiContainer responseContainer, ApiRequestData requestParams = default,
            bool useCookies = false, bool disableCache = false, float cacheLifetime = DefaultCacheLifetime)
        {
            Send(method, endpoint, responseContainer, requestParams.Parameters, null, useCookies, disableCache, cacheLifetime);
        }

        /// <summary>
        /// Fetches the model with this id, or takes it from ApiCache while it is cached there; the
        /// callbacks get an ApiModelContainer&lt;T&gt;.
        /// </summary>
        public static void Fetch<T>(string id, Action<ApiContainer> onSuccess, Action<ApiContainer> onError) where T : ApiModel, new()
        {
            if (ApiCache.Fetch(id, out T cached))
            {
                var hit = new ApiModelContainer<T>(cached) { OnSuccess = onSuccess, OnError = onError };
                Task.Run(() => hit.Complete(true));
                return;
            }
            var model = new T { id = id };
            var container = new ApiModelContainer<T>(model) { OnSuccess = onSuccess, OnError = onError };
            SendGetRequest(model.RequestEndpoint(HTTPMethods.Get), container, null, false, model.GetLifeSpan());
        }

        public static T FromCacheOrNew<T>(string id) where T : ApiModel, new()
        {
            return ApiCache.Fetch(id, out T cached) ? cached : new T { id = id };
        }

        /// <summary>
        /// One model per JSON object of the list. An item that is not an object, lacks a required
        /// field or does not fill is left out and marks the list malformed.
        /// </summary>
        public static IReadOnlyList<T> ConvertJsonListToModelList<T>(IReadOnlyList<object> list, out bool listMalformed) where T : ApiModel, new()
        {
            var models = new List<T>();
            listMalformed = false;
            foreach (var item in list)
            {
                var fields = item is Token token ? token.TryGetObject() : item as JObject;
                var model = new T();
                string error = null;
                if (fields == null || model.RequiredProperties.Any(key => !fields.ContainsKey(key)) || !model.SetApiFieldsFromJson(fields, ref error))
                {
                    listMalformed = true;
                    continue;
                }
                models.Add(model);
            }
            return models;
        }

        private static void Send(HTTPMethods method, string endpoint, ApiContainer container, Dictionary<string, Token> parameters, HTTPMultiPartForm form,
            bool useCookies, bool disableCache, float cacheLifetime)
        {
            bool inQuery = method == HTTPMethods.Get || method == HTTPMethods.Delete;
            string url = Url(endpoint, inQuery ? parameters : null);
            string cacheId = method == HTTPMethods.Get && !disableCache ? "GET " + url : null;
            Task.Run(async () =>
            {
                if (cacheId != null && ApiCache.Fetch(cacheId, out CachedReply cached))
                {
                    container.Receive(cached.Code, cached.Body);
                    return;
                }
                int code;
                byte[] body;
                string failure = null;
                try
                {
                    using var request = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), url);
                    if (!inQuery)
                        request.Content = form?.CreateContent() ?? new StringContent(Encode(parameters ?? new Dictionary<string, Token>()), Encoding.UTF8, "application/json");
                    using var response = await (useCookies ? cookieClient : plainClient).SendAsync(request);
                    code = (int)response.StatusCode;
                    body = await response.Content.ReadAsByteArrayAsync();
                }
                catch (Exception e)
                {
                    code = 0;
                    body = Array.Empty<byte>();
                    failure = e.Message;
                }
                if (cacheId != null && cacheLifetime > 0 && code >= 200 && code < 300)
                    ApiCache.Save(cacheId, new CachedReply(code, body, cacheLifetime));
                container.Receive(code, body, failure);
            });
        }

        private static string Url(string endpoint, Dictionary<string, Token> query)
        {
            string url = BaseUrl.TrimEnd('/') + "/" + endpoint.TrimStart('/');
            var pairs = new List<string>();
            foreach (var pair in query ?? new Dictionary<string, Token>())
            {
                if (pair.Value == null || pair.Value.IsNull) continue;
                var values = pair.Value.Type == TokenType.Array ? pair.Value.Array.Select(v => v.ToString()) : new[] { pair.Value.ToString() };
                pairs.AddRange(values.Select(v => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(v)));
            }
            return pairs.Count == 0 ? url : url + (url.Contains('?') ? "&" : "?") + string.Join("&", pairs);
        }

        /// <summary>
        /// A successful GET reply as ApiCache keeps it.
        /// </summary>
        private sealed class CachedReply : ApiCacheObject
        {
            public readonly int Code;
            public readonly byte[] Body;
            private readonly float lifetime;

            public CachedReply(int code, byte[] body, float lifetime)
            {
                Code = code;
                Body = body;
                this.lifetime = lifetime;
            }

            public long? ExpiryTime { get; set; }

            public bool ShouldCache() => true;

            public float GetLifeSpan() => lifetime;
        }
    }
}
