/*
 * Exercises the shared request pipeline: API fetches and plain GET, POST, PUT and DELETE calls
 * against a StandInServer, the container types that parse each reply, ApiModel field mapping with
 * required-field validation, and ApiCache. Fetching a model fills a container and validates its
 * required fields. On success the model is saved in ApiCache under its id, so a second fetch
 * returns the same instance without a request. GET replies are reused from the cache per endpoint
 * and query, and the last test drives expiry through a replaced ApiCache.TimeProvider, which it
 * restores afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BestHTTP.JSON;
using Security.Tests.Support;
using VRC.Core;
using Xunit;
using static BestHTTP.JSON.Json;

namespace Security.Tests
{
    /// <summary>
    /// The request pipeline: API against the stand-in server, the containers, ApiModel's field
    /// mapping and ApiCache.
    /// </summary>
    [Collection(StandInServer.Collection)]
    public class PipelineTests
    {
        /// <summary>
        /// Full avatar style reply; a later test omits lastModifiedById and updated_at from a
        /// similar reply to make validation fail.
        /// </summary>
        const string Style = """
            {"avatarStyle/style_1": {"id": "style_1", "styleName": "Toon", "lastModifiedById": "usr_1",
             "lastModifiedByDisplayName": "Ann", "created_at": "2024-05-01T10:00:00Z", "updated_at": "2024-05-02T10:00:00Z"}}
            """;

        const string Bundle = """{"steamItemId": 1, "oculusSku": "o", "googleProductId": "g", "picoSku": "p", "amount": 499, "description": "d", "tokens": 500}""";

        [Fact]
        public async Task ModelFetchedByIdFillsItsFieldsAndIsServedFromTheCacheNextTime()
        {
            using var server = new StandInServer(Style);

            // Same id twice: the second call is answered from ApiCache, so one request is recorded
            // and both containers hold the same model instance.
            var first = await StandInServer.Call<ApiContainer>(done => API.Fetch<ApiAvatarStyle>("style_1", done, done));
            var again = await StandInServer.Call<ApiContainer>(done => API.Fetch<ApiAvatarStyle>("style_1", done, done));

            Assert.True(first.PassedValidation, first.Error);
            var style = Assert.IsType<ApiModelContainer<ApiAvatarStyle>>(first).Model as ApiAvatarStyle;
            Assert.Equal(("Toon", "usr_1", "Ann"), (style.styleName, style.lastModifiedById, style.lastModifiedByDisplayName));
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc), style.created_at);
            // Fetch stored the parsed model under its id, and ApiCache.Fetch hands back that very
            // object.
            Assert.True(ApiCache.Fetch("style_1", out ApiAvatarStyle cached) && ReferenceEquals(style, cached));
            Assert.Same(style, Assert.IsType<ApiModelContainer<ApiAvatarStyle>>(again).Model);
            Assert.Equal("avatarStyle/style_1", Assert.Single(server.Requests).Path);
        }

        [Fact]
        public async Task GetReplyIsCachedForItsLifetimeUnlessTheCallerDisablesTheCache()
        {
            using var server = new StandInServer("""{"config": {"n": 1}}""");

            // Five calls produce three requests: the second loop call is served from the cache,
            // disableCache forces a request, and the call with n=2 differs from the cached one.
            for (int i = 0; i < 2; i++)
                await StandInServer.Call<ApiContainer>(done => API.SendGetRequest("config", new ApiDictContainer { OnSuccess = done, OnError = done }));
            var fresh = await StandInServer.Call<ApiContainer>(done =>
                API.SendGetRequest("config", new ApiDictContainer { OnSuccess = done, OnError = done }, null, disableCache: true));
            // Sends nothing: a cacheLifetime of 0 on this call does not bypass the entry stored by
            // the first call.
            await StandInServer.Call<ApiContainer>(done =>
                API.SendGetRequest("config", new ApiDictContainer { OnSuccess = done, OnError = done }, null, false, cacheLifetime: 0));
            await StandInServer.Call<ApiContainer>(done =>
                API.SendGetRequest("config", new ApiDictContainer { OnSuccess = done, OnError = done }, new Dictionary<string, Token> { ["n"] = 2 }));

            Assert.True(fresh.PassedValidation);
            // Only the first call, the disableCache call and the call with parameters reach the
            // server.
            Assert.Equal(new[] { "", "", "?n=2" }, server.Requests.Select(r => r.Query));
        }

        [Fact]
        public async Task ListReplyIsReadAsABareArrayAndAsAPageWithItsTotal()
        {
            // The same kind of list is served two ways: tokenBundles as a bare array, variants as
            // an object with results and totalCount.
            using var server = new StandInServer($$"""
                {"tokenBundles": [{{Bundle}}],
                 "variants": {"results": [{"listingVariantId": "v1", "quantity": 2, "unitPriceTokens": 100, "nonRefundable": true,
                              "effectiveFrom": "2024-01-01T00:00:00Z"}], "totalCount": 7} }
                """);

            var bundles = await StandInServer.Call<IEnumerable<ApiTokenBundle>>(done => ApiTokenBundle.Fetch(done, _ => done(null)));
            // ApiModelListContainer reads its items from "results" and the page total from
            // "totalCount".
            var page = new ApiModelListContainer<ApiProductVariant>();
            // One delegate serves both outcomes; PassedValidation is checked afterwards.
            await StandInServer.Call<ApiContainer>(done => { page.OnSuccess = page.OnError = done; API.SendGetRequest("variants", page); });

            var bundle = Assert.Single(bundles);
            Assert.Equal((1, 499, 500, "p"), (bundle.steamItemId, bundle.amount, bundle.tokens, bundle.picoSku));
            Assert.True(page.PassedValidation, page.Error);
            Assert.Equal(7, page.TotalCount);
            var variant = Assert.Single(Assert.IsType<List<ApiProductVariant>>(page.ResponseModels));
            // Lower camel-case JSON names land in PascalCase properties, for example
            // listingVariantId in ListingVariantID.
            Assert.Equal(("v1", 2, 100, true), (variant.ListingVariantID, variant.Quantity, variant.UnitPriceTokens, variant.NonRefundable));
            Assert.Equal(new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc), variant.EffectiveFrom);
        }

        [Fact]
        public async Task ReplyWithoutARequiredFieldFailsAndSoDoesAListHoldingSuchAnItem()
        {
            // The style lacks lastModifiedById and updated_at, and the only bundle has nothing but
            // steamItemId.
            using var server = new StandInServer("""
                {"avatarStyle/style_2": {"id": "style_2", "styleName": "Toon", "lastModifiedByDisplayName": "Ann", "created_at": "2024-05-01T10:00:00Z"},
                 "tokenBundles": [{"steamItemId": 1}]}
                """);

            var single = await StandInServer.Call<ApiContainer>(done => API.Fetch<ApiAvatarStyle>("style_2", done, done));
            var listError = await StandInServer.Call<string>(done => ApiTokenBundle.Fetch(_ => done(null), done));

            Assert.False(single.PassedValidation);
            // Every missing required field is named in one message, comma-separated.
            Assert.Equal("Response was missing lastModifiedById, updated_at.", single.Error);
            // A model that failed validation is not saved in ApiCache.
            Assert.False(ApiCache.Fetch("style_2", out ApiAvatarStyle _));
            // One invalid item makes the whole list fail and reach the error callback.
            Assert.NotNull(listError);
        }

        [Fact]
        public async Task HttpErrorReachesOnErrorWithItsCodeMessageAndBody()
        {
            using var server = new StandInServer("""{"POST account/upgrade": {"error": {"message": "Slow down", "error_code": "RATE", "status_code": 429}}}""");

            // A path with no canned reply gets 404, and Error reads "METHOD /path: nothing here".
            var missing = await StandInServer.Call<ApiContainer>(done =>
                API.SendGetRequest("nothing/here", new ApiStringContainer { OnSuccess = done, OnError = done }));
            var refused = await StandInServer.Call<ApiContainer>(done =>
                API.SendPostRequest("account/upgrade", new ApiDictContainer { OnSuccess = done, OnError = done }));
            // BaseUrl is pointed at an address the test expects nothing to answer on.
            API.BaseUrl = "http://127.0.0.1:9/";
            var unreachable = await StandInServer.Call<ApiContainer>(done =>
                API.SendGetRequest("nothing", new ApiContainer { OnSuccess = done, OnError = done }));

            Assert.Equal((false, 404, "GET /nothing/here: nothing here"), (missing.PassedValidation, missing.Code, missing.Error));
            // Error comes from error.message in the reply body, and Data keeps the whole body as
            // nested Dictionary<string, object>.
            Assert.Equal((429, "Slow down"), (refused.Code, refused.Error));
            var error = Assert.IsType<Dictionary<string, object>>(Assert.IsType<Dictionary<string, object>>(refused.Data)["error"]);
            Assert.Equal("RATE", error["error_code"]);
            // A connection failure has no HTTP status, so Code stays 0 while Error is still
            // filled.
            Assert.Equal((false, 0), (unreachable.PassedValidation, unreachable.Code));
            Assert.False(string.IsNullOrEmpty(unreachable.Error));
        }

        [Fact]
        public async Task StringBytesStringArrayAndDictionaryRepliesFillTheirContainers()
        {
            using var server = new StandInServer("""{"text": {"a": "b"}, "names": ["a", "b"], "config": {"id": "c", "n": 3}, "notList": {"a": 1}}""");

            var text = new ApiStringContainer();
            var bytes = new ApiByteContainer();
            var names = new ApiStringArrayContainer();
            var notNames = new ApiStringArrayContainer();
            // dict requires the keys id and n, both present in the config reply; missingKey
            // requires "other", which the names array cannot supply.
            var dict = new ApiDictContainer("id", "n");
            var missingKey = new ApiDictContainer("id", "other");
            // The fourth argument disables the cache, so every pair gets its own request even
            // though "text" and "names" are each requested twice for different containers.
            foreach (var (endpoint, container) in new (string, ApiContainer)[] { ("text", text), ("text", bytes), ("names", names), ("notList", notNames), ("config", dict), ("names", missingKey) })
                await StandInServer.Call<ApiContainer>(done => { container.OnSuccess = container.OnError = done; API.SendGetRequest(endpoint, container, null, true); });

            // The string container keeps the raw reply text even when it is a JSON object, and the
            // byte container holds that text's UTF-8 bytes.
            Assert.Equal("{\"a\":\"b\"}", text.ResponseString);
            Assert.Equal(Encoding.UTF8.GetBytes("{\"a\":\"b\"}"), bytes.ResponseBytes);
            Assert.Equal(new[] { "a", "b" }, names.responseArray);
            // The string-array container fails when the reply is an object.
            Assert.False(notNames.PassedValidation);
            Assert.True(dict.PassedValidation, dict.Error);
            Assert.Equal(3, dict.ResponseDictionary["n"].Number);
            // On success Data holds the JObject itself, unlike the Dictionary<string, object> seen
            // in the error test.
            Assert.IsAssignableFrom<JObject>(dict.Data);
            Assert.StartsWith("Could not decode dictionary from:", missingKey.Error);
        }

        [Fact]
        public async Task ModelIsSavedAndDeletedThroughItsEndpoint()
        {
            using var server = new StandInServer("{}");

            // SendModeration POSTs to auth/user/avatarmoderations with the type in lower case, and
            // the returned model carries the target and type.
            var saved = await StandInServer.Call<ApiAvatarModeration>(done =>
                ApiAvatarModeration.SendModeration("avtr_1", ApiAvatarModeration.ModerationType.Block, done, _ => done(null)));
            // DeleteModeration sends the same two values as query parameters of a DELETE.
            var deleted = await StandInServer.Call<string>(done =>
                ApiAvatarModeration.DeleteModeration("avtr_1", ApiAvatarModeration.ModerationType.Block, _ => done("deleted"), done));

            Assert.Equal(("avtr_1", ApiAvatarModeration.ModerationType.Block), (saved.targetAvatarId, saved.moderationType));
            var (post, delete) = (server.Requests[0], server.Requests[1]);
            Assert.Equal(("POST", "auth/user/avatarmoderations"), (post.Method, post.Path));
            Assert.Equal("""{"avatarModerationType":"block","targetAvatarId":"avtr_1"}""", post.Body);
            Assert.Equal(("DELETE", "?targetAvatarId=avtr_1&avatarModerationType=block"), (delete.Method, delete.Query));
            Assert.Equal("deleted", deleted);
        }

        [Fact]
        public async Task ModelIsPutWithItsFieldsAndServerOnlyFieldsAreNeverSent()
        {
            using var server = new StandInServer("""{"POST moderationReports": {"evidenceRequired": true, "supportRequired": false}}""");
            var list = new FavoriteListModel();
            string error = null;
            // Fills the model from decoded JSON; the error text comes back through the ref
            // argument and is shown if the call fails.
            Assert.True(list.SetApiFieldsFromJson(Decode("""
                {"ownerId": "usr_1", "ownerDisplayName": "Ann", "name": "avatars1", "displayName": "Old", "type": "avatar",
                 "visibility": "private", "tags": ["avatars1"]}
                """).Object, ref error), error);
            // contentName is set locally but must not reach the POST body, as the last assertion
            // checks.
            var report = new ApiReport { type = "user", category = "c", reason = "r", contentId = "usr_2", description = "d", contentName = "Bob" };

            // The PUT goes to favorite/group/{type}/{name}/{ownerId} and carries displayName,
            // visibility in lower case and type.
            var put = await StandInServer.Call<ApiContainer>(done => list.SetNameAndPrivacy("New", FavoritePrivacy.Public, done, done));
            var response = await StandInServer.Call<ApiReportResponse>(done => ApiReport.AddReport(report, done, _ => done(null)));

            Assert.True(put.PassedValidation, put.Error);
            var putRequest = server.Requests[0];
            Assert.Equal(("PUT", "favorite/group/avatar/avatars1/usr_1"), (putRequest.Method, putRequest.Path));
            var body = Decode(putRequest.Body).Object;
            Assert.Equal(("New", "public", "avatar"), ((string)body["displayName"], (string)body["visibility"], (string)body["type"]));
            // After a successful PUT the local list takes the new values; a refused one is rolled
            // back, as SocialTests checks.
            Assert.Equal(("New", FavoritePrivacy.Public), (list.displayName, list.visibility));
            Assert.True(response.evidenceRequired);
            var sent = Decode(server.Requests[1].Body).Object;
            Assert.Equal("usr_2", (string)sent["contentId"]);
            Assert.False(sent.ContainsKey("contentName"));
        }

        [Fact]
        public async Task FormPostSendsItsFieldsAndTheFilePart()
        {
            using var server = new StandInServer("{}");
            var png = new byte[] { 137, 80, 78, 71, 0, 255 };

            var reply = await StandInServer.Call<ApiModelContainer<APIEmoji>>(done =>
                APIEmoji.UploadEmoji(png, "aura", null, 4, 12, "linear", done, _ => done(null)));

            // StandInServer records the multipart form as JSON, with the file part reduced to its
            // name, content type and length; 6 is the length of png.
            var form = Decode(Assert.Single(server.Requests).Body).Object;
            var file = form["file"].Object;
            Assert.Equal(("emoji", "image/png", 6.0), ((string)file["name"], (string)file["type"], file["length"].Number));
            // Frame counts travel as strings, and the tag is "emojianimated".
            Assert.Equal(("emojianimated", "4", "12"), ((string)form["tag"], (string)form["frames"], (string)form["framesOverTime"]));
            Assert.False(form.ContainsKey("maskTag"));
            var emoji = (APIEmoji)reply.Model;
            Assert.Equal(("aura", 4, 12, "linear"), (emoji.animationStyle, emoji.frames, emoji.framesOverTime, emoji.loopStyle));
        }

        [Fact]
        public void CacheKeepsObjectsUntilTheirExpiryOrInvalidationAndReportsTheNextExpiry()
        {
            var clock = 1000L;
            // Kept so finally can restore the real clock, which stops a failing assertion from
            // leaving the fake one in place for later tests.
            var realClock = ApiCache.TimeProvider;
            ApiCache.TimeProvider = () => clock;
            try
            {
                // Starts from an empty cache so Count and NextExpiryTTL reflect only the entries
                // saved here.
                ApiCache.Clear();
                var style = new ApiAvatarStyle { id = "style_1" };
                var reply = new ApiDictContainer { cacheLifetime = 119.5f };

                Assert.True(ApiCache.Save("style_1", style));
                Assert.True(ApiCache.Save("reply", reply));
                // Save refuses an ApiAvatarModeration, so it adds nothing.
                Assert.False(ApiCache.Save("mod", new ApiAvatarModeration()));
                // style_1 gets a 60-second lifetime, 1000 + 60 = 1060; the reply's 119.5 seconds
                // end at 1120 once the half second is rounded.
                Assert.Equal((1060L, 1120L), (style.ExpiryTime, reply.ExpiryTime));
                // NextExpiryTTL is the time to the nearest expiry: 1060 - 1000 = 60.
                Assert.Equal(60f, ApiCache.NextExpiryTTL);
                Assert.True(ApiCache.Fetch("style_1", out ApiAvatarStyle found) && found == style);

                ApiCache.Invalidate("style_1");
                Assert.False(ApiCache.Fetch("style_1", out ApiAvatarStyle _));
                // With style_1 gone, the nearest expiry is the reply's: 1120 - 1000 = 120.
                Assert.Equal(120f, ApiCache.NextExpiryTTL);

                // At exactly its expiry time the reply is gone, and with the cache empty Count is
                // 0 and NextExpiryTTL is infinite.
                clock = 1120;
                Assert.False(ApiCache.Fetch("reply", out ApiDictContainer _));
                Assert.Equal((0, float.PositiveInfinity), (ApiCache.Count, ApiCache.NextExpiryTTL));
            }
            finally
            {
                ApiCache.TimeProvider = realClock;
            }
        }
    }
}
