/*
 * Calls the avatars service through IAvatarsService against a StandInServer and checks both the
 * parsed results and the query strings of the requests. UniTask results are awaited on the thread
 * pool with a ten-second limit. Queries are split into a dictionary, so the filter test compares
 * them without regard to order. The last test checks that listing styles fills a cache that the
 * single-style lookup then reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Security.Tests.Support;
using VRC.Core;
using VRC.Core.Services;
using Xunit;
using static BestHTTP.JSON.Json;
using Avatars = VRC.Core.ApiContentModel<VRC.Core.ApiAvatar>;

namespace Security.Tests
{
    /// <summary>
    /// The avatars service as a caller creates it, against the stand-in server.
    /// </summary>
    [Collection(StandInServer.Collection)]
    public class AvatarsServiceTests
    {
        const string Style = """
            {"id": "style_1", "styleName": "Toon", "lastModifiedById": "usr_1", "lastModifiedByDisplayName": "Ann",
             "created_at": "2024-05-01T10:00:00Z", "updated_at": "2024-05-02T10:00:00Z"}
            """;

        readonly IAvatarsService service = new AvatarsService();

        /// <summary>
        /// Runs the UniTask on the thread pool; WaitAsync throws TimeoutException after ten
        /// seconds, so a task that never finishes fails the test instead of stalling it.
        /// </summary>
        static Task<T> Await<T>(UniTask<T> task) => Task.Run(async () => await task).WaitAsync(TimeSpan.FromSeconds(10));

        /// <summary>
        /// Splits on &amp; and =, unescaping values only; a repeated key makes ToDictionary throw
        /// and a pair without '=' fails on pair[1], so it fits single-valued queries like the one
        /// asserted.
        /// </summary>
        static Dictionary<string, string> Query(ApiServer.ServerRequest request) => request.Query.TrimStart('?').Split('&')
            .Select(pair => pair.Split('=')).ToDictionary(pair => pair[0], pair => Uri.UnescapeDataString(pair[1]));

        [Fact]
        public async Task AvatarsAreSearchedWithEveryFilterAndTheBaseParametersWin()
        {
            using var server = new StandInServer("""{"avatars": {"results": [{"id": "avtr_1"}, {"id": "avtr_2"}], "totalCount": 40}}""");
            // These override the "cat" and 5 passed as arguments: the expected query has
            // search=dog and n=7 while offset stays 10.
            var baseParameters = new Dictionary<string, Token> { ["search"] = "dog", ["n"] = 7 };

            // Query entries that no argument supplies, such as the Unity and asset version bounds,
            // are expected to be added by the service.
            var result = await Await(service.GetAvatars(true, Avatars.ReleaseStatus.All, "cat", 5, 10, Avatars.SortHeading.ListingDate, Avatars.SortOrder.Ascending,
                "android", "ios", new[] { "a", "b" }, true, "usr_1", "mkt", new[] { "s1", "s2" }, Avatars.PerformanceRank.None, Avatars.PerformanceRank.None,
                baseParameters, true));

            Assert.Equal(new[] { "avtr_1", "avtr_2" }, result.Avatars.Select(a => a.id));
            // Total is read from the reply's totalCount of 40, not from the two results.
            Assert.Equal((40, true), (result.Total, result.PassedValidation));
            var query = Query(Assert.Single(server.Requests));
            Assert.Equal(new Dictionary<string, string>
            {
                ["n"] = "7", ["offset"] = "10", ["search"] = "dog", ["releaseStatus"] = "all", ["featured"] = "true", ["sort"] = "listingDate",
                ["order"] = "ascending", ["tag"] = "a,b", ["marketplace"] = "mkt", ["performanceAtLeast"] = "None", ["performance"] = "None",
                ["style"] = "s1,s2", ["maxUnityVersion"] = "2022.3.22f1", ["minUnityVersion"] = "2019.4.0f1", ["maxAssetVersion"] = "1",
                ["minAssetVersion"] = "1", ["platform"] = "android", ["noplatform"] = "ios", ["userId"] = "usr_1", ["metadata"] = "true"
            }, query);
        }

        [Fact]
        public async Task FavoriteAndLicensedAvatarsSendTheirOwnQueries()
        {
            using var server = new StandInServer("""
                {"avatars/favorites": [{"id": "avtr_3"}], "avatars/licensed": {"results": [{"id": "avtr_4"}], "totalCount": 9}}
                """);

            // Left unset, n and offset default to 10 and 0 and order to descending; an empty tag
            // array still sends "tag=" with no value.
            var favorites = await Await(service.GetFavoriteAvatars(heading: Avatars.SortHeading.ListingDate, tags: new string[0], compatibleVersionsOnly: false));
            var licensed = await Await(service.GetLicensedAvatars(3, 6));

            Assert.Equal("avtr_3", Assert.Single(favorites.Avatars).id);
            // The licensed reply carries totalCount 9, yet Total is expected to stay 0 for this
            // call.
            Assert.Equal(("avtr_4", 0), (Assert.Single(licensed.Avatars).id, licensed.Total));
            Assert.Equal(new[]
            {
                "avatars/favorites?releaseStatus=all&n=10&offset=0&sort=listingDate&order=descending&tag=",
                "avatars/licensed?n=3&offset=6"
            }, server.Requests.Select(r => r.Path + r.Query));
        }

        [Fact]
        public async Task StylesAreListedAndCachedSoOneIsThenServedWithoutARequestAndAMissingOneFails()
        {
            using var server = new StandInServer($$"""{"avatarStyles": [{{Style}}]}""");

            var styles = await Await(service.GetStyles());
            // Served from the list fetched just before: Assert.Same and the two recorded paths
            // show no request for style_1.
            var style = await Await(service.GetStyle("style_1"));
            // style_2 is not cached, so a request goes to the singular avatarStyle path and the
            // server's error text becomes the exception message.
            var missing = await Assert.ThrowsAsync<Exception>(() => Await(service.GetStyle("style_2")));

            Assert.Equal("Toon", Assert.Single(styles).styleName);
            Assert.Same(styles[0], style);
            Assert.Equal("GET /avatarStyle/style_2: nothing here", missing.Message);
            Assert.Equal(new[] { "avatarStyles", "avatarStyle/style_2" }, server.Requests.Select(r => r.Path));
        }
    }
}
