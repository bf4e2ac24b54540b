/*
 * Drives RemoteConfig against a StandInServer serving the Seed JSON, then checks its getters, its
 * fallbacks and the URL allowlist built from the fetched lists. The callback-style Init is turned
 * into a Task by the Init helper. The last test swaps Console.Error and ApiCache.TimeProvider for
 * local ones, so the log lines and the cleanup coroutine's timing can be read. It puts both back
 * in a finally block because they are process-wide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Security.Tests.Support;
using VRC.Core;
using Xunit;
using static BestHTTP.JSON.Json;

namespace Security.Tests
{
    /// <summary>
    /// The remote config fetched from the stand-in server, the URL allowlist built from it, and
    /// the library's log with ApiCache's cleanup coroutine.
    /// </summary>
    [Collection(StandInServer.Collection)]
    public class ConfigTests
    {
        /// <summary>
        /// Each entry feeds a check below: plain values for the typed getters, lists for the
        /// allowlist, a nested path, a regions list holding a null, and half, count, flag and
        /// empty, whose types differ from what their getters ask for.
        /// </summary>
        const string Seed = """
            {"config": {"name": "stand-in", "maxUsers": 40, "ratio": 0.25, "live": true,
              "urlList": ["*.images.example", "files.example"], "imageHostUrlList": ["cdn.example"], "stringHostUrlList": [],
              "constants": {"GROUPS": {"CAPACITY": 120}},
              "regions": [{"id": "eu", "port": 443}, null, {"id": "us", "port": 80}],
              "half": 2.5, "count": "7", "flag": "yes", "empty": {}}}
            """;

        /// <summary>
        /// The success callback resolves the task with true and the failure callback with false, so
        /// a test can await the outcome of the fetch; reload is passed straight through.
        /// </summary>
        static Task<bool> Init(RemoteConfig config, bool reload = false) =>
            StandInServer.Call<bool>(done => config.Init(() => done(true), () => done(false), reload));

        [Fact]
        public async Task RemoteConfigFromTheServerAnswersEveryGetterAndBuildsTheUrlAllowlist()
        {
            using var server = new StandInServer(Seed);
            var config = ConfigManager.RemoteConfig;

            // This is the shared ConfigManager instance, which another test may already have
            // fetched, so reload forces a fresh request.
            Assert.True(await Init(config, reload: true));

            Assert.Equal("config", Assert.Single(server.Requests).Path);
            Assert.Equal(("stand-in", 40, 0.25f, true), (config.GetString("name"), config.GetInt("maxUsers"), config.GetFloat("ratio"), config.GetBool("live")));
            Assert.True(config.HasKey("live") && !config.HasKey("missing"));
            Assert.True(config.TryGet("name", out string name) && name == "stand-in");
            Assert.Equal(new object[] { "*.images.example", "files.example" }, config.GetList("urlList"));
            Assert.True(config.GetDictionary("constants").ContainsKey("GROUPS"));
            // Numbers come back from the JSON as double, so the capacity compares as 120.0 and not
            // as an int.
            Assert.Equal(120.0, config.GetObjectAtPath("constants/GROUPS/CAPACITY"));
            Assert.IsAssignableFrom<JObject>(config.GetObjectAtPath("constants/GROUPS"));
            // GetGroupCapacity reads the same constants/GROUPS/CAPACITY path from the shared
            // instance fetched above.
            Assert.True(APIGroup.GetGroupCapacity(out int capacity) && capacity == 120);
            // The null entry in regions is dropped, and the values come back as strings: the port
            // 443 reads as "443".
            var regions = config.GetListOfDictionaries("regions");
            Assert.Equal(new[] { "eu", "us" }, regions.ConvertAll(r => r["id"]));
            Assert.Equal("443", regions[0]["port"]);

            // "*.images.example" is split into an explicit "images.example" and a wildcard
            // ".images.example". "files.example" and the image host "cdn.example" follow in list
            // order, and the empty stringHostUrlList adds nothing.
            Assert.Equal(new[] { "images.example", "files.example", "cdn.example" }, UrlAllowlistConfig.DomainExplicitAllowlist);
            Assert.Equal(new[] { ".images.example" }, UrlAllowlistConfig.DomainWildcardAllowlist);
        }

        [Fact]
        public async Task ConfigValueOfTheWrongTypeGivesTheDefault()
        {
            using var server = new StandInServer(Seed);
            var config = new RemoteConfig();
            await Init(config);

            // Nothing is converted: 2.5 is not an int, the string "7" is not parsed, "yes" is not
            // a bool and a string is not a float, so each getter returns its default.
            Assert.Equal((9, 9, false, 1.5f), (config.GetInt("half", 9), config.GetInt("count", 9), config.GetBool("flag"), config.GetFloat("name", 1.5f)));
            Assert.Empty(config.GetDictionary("urlList"));
            Assert.False(config.TryGet("maxUsers", out int _));
            // The fallbacks end at GetList and GetObjectAtPath, which throw on a mismatch instead
            // of returning a default.
            Assert.Throws<InvalidCastException>(() => config.GetList("name"));
            Assert.Throws<InvalidOperationException>(() => config.GetObjectAtPath("empty/x"));
            Assert.Throws<InvalidOperationException>(() => config.GetObjectAtPath("constants/GROUPS/CAPACITY/more"));
        }

        [Fact]
        public async Task FailedFetchKeepsTheOldConfigAndAnUnfetchedOneAnswersDefaults()
        {
            var config = new RemoteConfig();
            // Before any fetch the getters return defaults and an empty list, and GetObjectAtPath
            // throws even for a top-level key.
            Assert.Equal(("none", 0, false), (config.GetString("name", "none"), config.GetList("urlList").Count, config.HasKey("name")));
            Assert.Throws<InvalidOperationException>(() => config.GetObjectAtPath("constants"));

            using (new StandInServer(Seed))
                Assert.True(await Init(config));
            using (var empty = new StandInServer("{}"))
            {
                // The config was already fetched, so Init without reload succeeds without making a
                // request.
                Assert.True(await Init(config));
                Assert.Empty(empty.Requests);
                // A forced reload from the server answering "{}" reports failure, and the values
                // fetched before are kept.
                Assert.False(await Init(config, reload: true));
                Assert.Single(empty.Requests);
            }

            Assert.Equal("stand-in", config.GetString("name"));
        }

        [Fact]
        public void LoggerWritesCategoriesToTheEngineLogAndCacheCleanupDropsExpiredEntriesStepByStep()
        {
            var errors = new StringWriter();
            var realError = Console.Error;
            // The clock runs in the same units as the coroutine's ten-second wait, and each loop
            // step advances it by 10.
            var clock = 5000L;
            var realClock = ApiCache.TimeProvider;
            Console.SetError(errors);
            ApiCache.TimeProvider = () => clock;
            try
            {
                Logger.LogError("no reply", "API");
                Logger.LogErrorFormatWithCategory("API", "failed {0}", "wrld_1");
                Assert.True(Logger.CategoryIsEnabled("API"));
                Assert.Contains("Error: [API] no reply", errors.ToString());
                Assert.Contains("Error: [API] failed wrld_1", errors.ToString());

                ApiCache.Clear();
                ApiCache.Save("usr_1", new APIUser());
                ApiCache.Save("ips", new ApiInfoPushSystem());
                var removedAt = new List<long>();
                var counts = new List<int> { ApiCache.Count };
                var task = ApiCache.CleanupTask();
                // The loop stops at 5200, which is at most twenty steps, or earlier if the
                // coroutine ends. A removal is recorded as the elapsed time at the step where
                // Count drops below the last count seen.
                while (clock < 5200 && task.MoveNext())
                {
                    if (ApiCache.Count < counts[^1]) removedAt.Add(clock - 5000);
                    counts.Add(ApiCache.Count);
                    // The coroutine waits ten seconds between runs; the clock plays the host's wait.
                    Assert.IsType<UnityEngine.WaitForSeconds>(task.Current);
                    clock += 10;
                }
                // The two entries expire at different times, one at 60 and the other at 180, and
                // each is removed on its own step.
                Assert.Equal(new long[] { 60, 180 }, removedAt);
            }
            finally
            {
                Console.SetError(realError);
                ApiCache.TimeProvider = realClock;
            }
        }
    }
}
