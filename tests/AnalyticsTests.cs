using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Security.Tests.Support;
using UnityEngine;
using VRC.Core;
using VRC.Core.UdonAnalytics;
using VRC.SDKBase;
using Xunit;
using static BestHTTP.JSON.Json;

namespace Security.Tests
{
    /// <summary>
    /// AnalyticsSDK's events, sent through the analytics stand-in for a user signed in from the
    /// stand-in server, and the Udon analytics events' API form.
    /// </summary>
    [Collection(StandInServer.Collection)]
    public class AnalyticsTests
    {
        [Fact]
        public async Task SignInAndEditorActionsSendTheirEventsOnceAndPreviewsAreRateLimited()
        {
            using var server = new StandInServer("""{"users/usr_an": {"id": "usr_an", "tags": ["system_trust_basic"]}}""");
            var signIn = await StandInServer.Call<ApiContainer>(done => API.Fetch<APIUser>("usr_an", done, done));
            // SentEvents outlives the test, so this count marks where this test's events begin;
            // the Skip below starts from it.
            var before = AnalyticsInterface.SentEvents.Count;
            try
            {
                // The key given here is expected to be ignored: the assertion below wants
                // AnalyticsSDK.API_KEY as the key in use.
                AnalyticsSDK.Initialize("ignored");
                APIUser.CurrentUser = (APIUser)signIn.Model;
                // A second call for the same user must not send a second SDK_LoginSuccess; only
                // one appears ahead of SDK_ExampleCentralOpened.
                AnalyticsSDK.LoggedInUserChanged();
                AnalyticsSDK.LoggedInUserChanged();
                AnalyticsSDK.ExampleCentralOpened();
                // Twelve previews with versions 1.0 to 1.11; only 1.0 to 1.9 are expected to be
                // sent, so the rate limit lets ten through in this burst.
                for (int i = 0; i < 12; i++) AnalyticsSDK.ExamplePreviewed("Mirror", "1." + i);
                AnalyticsSDK.BuildAndTestLaunched("Android", "Quest", "world");
                AnalyticsSDK.ProjectPublished(new[] { new AnalyticsSDK.PackageEntry { packageId = "com.example.worlds", packageVersion = "3.1.0" } },
                    "wrld_1", AnalyticsSDK.ProjectType.World);
                // With no user set, the second ExampleCentralOpened and the final
                // LoggedInUserChanged are expected to send nothing, while AvatarUploadFailed still
                // goes out, marked out of session and without a userId.
                APIUser.CurrentUser = null;
                AnalyticsSDK.ExampleCentralOpened();
                AnalyticsSDK.AvatarUploadFailed("avtr_1", isUpdate: true);
                AnalyticsSDK.LoggedInUserChanged();
            }
            finally
            {
                APIUser.CurrentUser = null;
            }

            var sent = AnalyticsInterface.SentEvents.Skip(before).ToList();
            Assert.Equal(AnalyticsSDK.API_KEY, AnalyticsInterface.ApiKey);
            Assert.Equal(new[] { "SDK_LoginSuccess", "SDK_ExampleCentralOpened" }, sent.Take(2).Select(e => e.Name));
            var previews = sent.Where(e => e.Name == "SDK_ExamplePreviewed").ToList();
            Assert.Equal(Enumerable.Range(0, 10).Select(i => "1." + i), previews.Select(e => (string)e.Properties["exampleVersion"]));
            // The indices follow from the counts: two opening events plus ten previews put the
            // build launch at 12, the publish at 13 and the failed update at 14.
            Assert.Equal(new[] { "SDK_BuildAndTestLaunched", "Project_Publish", "SDK_UpdateAvatarFailed" }, sent.Skip(12).Select(e => e.Name));
            Assert.All(sent, e => Assert.Equal(Application.unityVersion, e.Properties["unityVersion"]));
            // adbDevice carries BuildAndTestLaunched's second argument, and userId comes from the
            // signed-in user.
            Assert.Equal(("usr_an", "Quest"), ((string)sent[12].Properties["userId"], (string)sent[12].Properties["adbDevice"]));
            var published = sent[13];
            Assert.Equal((AnalyticsEventOptions.None, "world", "wrld_1"), (published.Options, published.Properties["projectType"], published.Properties["contentId"]));
            // The packages property holds a JObject array with one entry per PackageEntry.
            var package = Assert.Single((JObject[])published.Properties["packages"]);
            Assert.Equal("3.1.0", package["packageVersion"].String);
            Assert.Equal((AnalyticsEventOptions.MarkOutOfSession, "avtr_1"), (sent[14].Options, sent[14].Properties["modelId"]));
            Assert.False(sent[14].Properties.ContainsKey("userId"));
            // Clearing the user and calling LoggedInUserChanged is expected to leave the analytics
            // user id null.
            Assert.Null(AnalyticsInterface.UserId);
        }

        [Fact]
        public void UdonEventHasItsApiFormAndAnAggregateCountsItsEvents()
        {
            var culture = CultureInfo.CurrentCulture;
            // German culture writes decimals with a comma, so the "1.5" and "0.25" expected below
            // show that coordinates are written culture-independently; the finally restores the
            // caller's culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // A UTC time, so the timestamp is expected in .NET's round-trip form with seven
                // fractional digits and a trailing Z.
                var time = new DateTime(2024, 6, 1, 12, 0, 0, DateTimeKind.Utc);
                var first = UdonAnalyticsEvent.CreateEvent("wrld_1", "jump", new Vector3(1.5f, -2f, 0.25f), time);
                var second = UdonAnalyticsEvent.CreateEvent("wrld_2", "land", new Vector3(9, 9, 9), time.AddMinutes(1));

                var api = first.ToAPIEvent();
                Assert.Equal(("wrld_1", "jump", 1.0, "2024-06-01T12:00:00.0000000Z"),
                    (api["worldId"].String, api["metricId"].String, api["count"].Number, api["timestamp"].String));
                var position = api["position"].Object;
                Assert.Equal(("1.5", "-2", "0.25"), (position["x"].String, position["y"].String, position["z"].String));

                // Aggregating first, second, first keeps the first event's world, metric and time
                // and counts all three events, although the second names another world.
                var aggregate = AggregateUdonAnalyticsEvent.AggregateEvents(new IUdonAnalyticsEvent[] { first, second, first });
                Assert.Equal(("wrld_1", "jump", 3, time), (aggregate.WorldId, aggregate.MetricId, aggregate.Count, aggregate.Timestamp));
                Assert.Equal(3.0, aggregate.ToAPIEvent()["count"].Number);
                // Both an empty array and null are expected to throw ArgumentException rather than
                // give a zero count.
                Assert.Throws<ArgumentException>(() => AggregateUdonAnalyticsEvent.AggregateEvents(Array.Empty<IUdonAnalyticsEvent>()));
                Assert.Throws<ArgumentException>(() => AggregateUdonAnalyticsEvent.AggregateEvents(null));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
