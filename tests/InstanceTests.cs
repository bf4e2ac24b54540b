/*
 * Tests world-instance models and the queue against a StandInServer, and parses location strings
 * made of a world id, a colon, an instance id and tilde-separated tags. Network tests fetch, post,
 * cache and edit instances and check the recorded requests. The last test round-trips the tags
 * through the type and region conversions without a server. The constructor makes usr_1 the
 * current user before every test, so ownership-based choices rest on that user. Instance builds
 * reply JSON from a location and is shared with the group tests.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Security.Tests.Support;
using VRC.Core;
using Xunit;
using static BestHTTP.JSON.Json;

namespace Security.Tests
{
    /// <summary>
    /// World instances and the queue: create-or-fetch, short names, close, rename,
    /// best public instance, queue, and the location tags read and written back.
    /// </summary>
    [Collection(StandInServer.Collection)]
    public class InstanceTests
    {
        /// <summary>
        /// Splits the location on colons and takes the first two parts as worldId and instanceId;
        /// `more` must begin with a comma.
        /// </summary>
        internal static string Instance(string location, string more = "") => $$"""
            {"name": "n", "id": "{{location}}", "worldId": "{{location.Split(':')[0]}}", "instanceId": "{{location.Split(':')[1]}}",
             "type": "public", "userCount": 4, "capacity": 32, "platforms": {"standalonewindows": 3, "android": 1}, "tags": [],
             "active": true{{more}}}
            """;

        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test starts with usr_1
        /// as the current user.
        /// </summary>
        public InstanceTests()
        {
            APIUser.CurrentUser = new APIUser { id = "usr_1" };
        }

        [Fact]
        public async Task PublicAndOthersInstancesAreFetchedAndThenServedFromTheCache()
        {
            string location = "wrld_1:12345~region(eu)";
            // The wrld_1:777 route answers with an instance for 778, so a reply for another
            // instance can be observed.
            using var server = new StandInServer($$"""
                {"instances/{{location}}": {{Instance(location, ", \"displayName\": \"Hangout\"")}}, "instances/wrld_2:wrld_2": {{Instance("wrld_2:wrld_2")}},
                 "instances/wrld_1:777": {{Instance("wrld_1:778")}} }
                """);
            // The instance id here equals the world id, giving the location wrld_2:wrld_2.
            var byWorld = new ApiWorldInstance(new ApiWorld { id = "wrld_2" }, "wrld_2");

            var first = await StandInServer.Call<ApiWorldInstance>(done => ApiWorldInstance.CreateOrFetch(location, done, _ => done(null)));
            // The second call returns the same object without a new request; the expected list has
            // only one GET for this location.
            var again = await StandInServer.Call<ApiWorldInstance>(done => ApiWorldInstance.CreateOrFetch(location, done, _ => done(null)));
            var missing = await StandInServer.Call<string>(done => ApiWorldInstance.CreateOrFetch("wrld_1:999", _ => done(null), done));
            // The async form runs under a ten-second timeout, so a call that never completes fails
            // the test instead of blocking it.
            var world = await Task.Run(async () => await byWorld.CreateOrFetchAsync()).WaitAsync(TimeSpan.FromSeconds(10));
            var moved = await StandInServer.Call<string>(done => ApiWorldInstance.CreateOrFetch("wrld_1:777", _ => done(null), done));
            // A location starting with local ends with null and sends no request.
            var local = await StandInServer.Call<ApiWorldInstance>(done => ApiWorldInstance.CreateOrFetch("local:0:1", done, _ => done(null)));

            Assert.Equal(("Hangout", 4, NetworkRegion.Europe, InstanceAccessType.Public), (first.displayName, first.count, first.region, first.type));
            Assert.Same(first, again);
            Assert.Equal("GET /instances/wrld_1:999: nothing here", missing);
            // The model's own setter refuses a reply for another instance, and its message reaches the caller.
            Assert.Equal("An exception was caught when filling the model: Attempted to change instance ID for an existing instance (Parameter '_location')", moved);
            Assert.Equal(("wrld_2:wrld_2", 32), (world.id, world.capacity));
            // The async fetch returns a new model rather than filling the one it was called on.
            Assert.NotSame(byWorld, world);
            Assert.Null(local);
            Assert.Equal(new[] { "GET instances/" + location, "GET instances/wrld_1:999", "GET instances/wrld_2:wrld_2", "GET instances/wrld_1:777" }, server.Requests.Select(r => $"{r.Method} {r.Path}"));
        }

        [Fact]
        public async Task OwnInstanceIsPostedWithItsSettingsAndAFailedPostFallsBackToAFetchAfterThePostInterval()
        {
            // The first location is private to usr_1, the current user, with canRequestInvite,
            // region jp and a nonce. The second is a friends instance of usr_1 in use, with
            // ageGate.
            string mine = "wrld_1:555~private(usr_1)~canRequestInvite~region(jp)~nonce(n1)";
            string other = "wrld_1:556~friends(usr_1)~region(use)~ageGate";
            // The one reply to every post is the first instance's, so the second post gets a
            // reply for another instance.
            using var server = new StandInServer($$"""
                {"POST instances": {{Instance(mine)}}, "instances/{{other}}": {{Instance(other, ", \"capacity\": 16")}} }
                """);
            // The displayName set here is sent in the post body.
            var model = new ApiWorldInstance(mine) { displayName = "Mine" };

            // The interval counts from the start of the first post, so the clock starts before it.
            var clock = Stopwatch.StartNew();
            // The post's reply is filled into the calling model, so the same object comes back.
            var created = await StandInServer.Call<ApiWorldInstance>(done => model.CreateOrFetch(done, _ => done(null)));
            // The second location is also owned by usr_1, so it is posted too. The reply belongs
            // to the first instance, so the code falls back to a GET of that location, giving the
            // POST, POST, GET order below.
            var fetched = await Task.Run(async () => await ApiWorldInstance.CreateOrFetchAsync(other)).WaitAsync(TimeSpan.FromSeconds(10));
            clock.Stop();

            Assert.Same(model, created);
            // private together with canRequestInvite yields InvitePlus, and the nonce tag fills
            // nonce.
            Assert.Equal((InstanceAccessType.InvitePlus, NetworkRegion.Japan, "usr_1", "n1"), (created.type, created.region, created.ownerId, created.nonce));
            // The first post's body is decoded with BestHTTP's Json.Decode so its fields can be
            // checked one by one.
            var body = Decode(server.Requests[0].Body).Object;
            Assert.Equal(("wrld_1", "private", "jp", "usr_1", "Mine", mine), ((string)body["worldId"], (string)body["type"], (string)body["region"],
                (string)body["ownerId"], (string)body["displayName"], (string)body["id"]));
            // Both canRequestInvite and playerPersistenceEnabled are sent as true.
            Assert.True((bool)body["canRequestInvite"].Value && (bool)body["playerPersistenceEnabled"].Value);
            Assert.Equal(new[] { "POST instances", "POST instances", "GET instances/" + other }, server.Requests.Select(r => $"{r.Method} {r.Path}"));
            // friends maps to FriendsOnly, use to USEast and the bare ageGate tag to true; the
            // capacity of 16 comes from the reply.
            Assert.Equal((InstanceAccessType.FriendsOnly, NetworkRegion.USEast, true, 16), (fetched.type, fetched.region, fetched.ageGate, fetched.capacity));
            // The fetch comes at least one second after the first post began.
            Assert.True(clock.Elapsed >= TimeSpan.FromSeconds(1), $"second post after {clock.Elapsed}");
        }

        [Fact]
        public async Task ShortNamesCloseRenameAndBestPublicInstance()
        {
            string location = "wrld_1:7~hidden(usr_2)";
            using var server = new StandInServer($$"""
                {"instances/{{location}}/shortName": {"shortName": "abc", "secureName": "s3cr"},
                 "instances/s/abc": {"id": "{{location}}"},
                 "instances/{{location}}": {{Instance(location)}},
                 "POST instances/publicsByPopulation": ["wrld_1:1", "wrld_2:9"]}
                """);
            var instance = new ApiWorldInstance(location);

            // GetShortName returns both names and also stores them on the instance.
            var names = await StandInServer.Call<(string, string)>(done => instance.GetShortName((s, secure) => done((s, secure)), e => done((e, null))));
            var found = await StandInServer.Call<string>(done => ApiWorldInstance.GetLocationFromShortName("abc", done, (code, e) => done(code + e)));
            // The failure callback for short names gets a status code as well as the message, here
            // 404.
            var unknown = await StandInServer.Call<string>(done => ApiWorldInstance.GetLocationFromShortName("zzz", done, (code, e) => done(code + " " + e)));
            var renamed = await StandInServer.Call<ApiWorldInstance>(done => ApiWorldInstance.EditInstanceDisplayName(location, done, (_, _) => done(null), "Renamed"));
            var closed = await StandInServer.Call<ApiWorldInstance>(done =>
                ApiWorldInstance.CloseInstance(location, done, (_, _) => done(null), true, new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc)));
            // The world ids and the population bracket go in a POST body, and the reply is a plain
            // array of locations.
            var best = await StandInServer.Call<string[]>(done =>
                ApiWorldInstance.BestPublicLocationByPopulation(new[] { "wrld_1", "wrld_2" }, "medium", done, (_, _) => done(null)));

            Assert.Equal(("abc", "s3cr"), names);
            Assert.Equal(("abc", "s3cr"), (instance.shortName, instance.secureName));
            Assert.Equal(location, found);
            Assert.Equal("404 GET /instances/s/zzz: nothing here", unknown);
            Assert.Equal("Renamed", renamed.displayName);
            Assert.Equal(("Renamed", InstanceAccessType.FriendsOfGuests), (closed.displayName, closed.type));
            Assert.Equal(new[] { "wrld_1:1", "wrld_2:9" }, best);
            // The indexes follow the call order: short name, two lookups, rename, close, then the
            // population query.
            var requests = server.Requests;
            Assert.Equal("""{"displayName":"Renamed"}""", requests[3].Body);
            // Closing is a DELETE whose query carries hardClose and closedAt in UTC with
            // milliseconds; it is unescaped before comparison.
            Assert.Equal(("DELETE", "?hardClose=true&closedAt=2030-01-01T00:00:00.000Z"), (requests[4].Method, Uri.UnescapeDataString(requests[4].Query)));
            Assert.Equal("""{"worldIds":["wrld_1","wrld_2"],"populationBracket":"medium"}""", requests[5].Body);
        }

        [Fact]
        public async Task QueueIsJoinedSetFromTheFetchedInstanceAndLeft()
        {
            string location = "wrld_1:42~region(eu)";
            // The reply enables the queue with a size of 3.
            using var server = new StandInServer($$"""{"instances/{{location}}": {{Instance(location, ", \"queueEnabled\": true, \"queueSize\": 3")}} }""");
            var queue = new APIQueue();

            // JoinQueue takes only a success callback and POSTs to the location's queue route.
            var joined = await StandInServer.Call<bool>(done => queue.JoinQueue(location, () => done(true)));
            // SetQueue fetches the instance, stores it as queueInstance and hands back the same
            // queue.
            var set = await StandInServer.Call<APIQueue>(done => queue.SetQueue(location, done, _ => done(null)));
            // LeaveQueue takes no location and sends a DELETE to the location the queue already
            // holds.
            var left = await StandInServer.Call<bool>(done => queue.LeaveQueue(() => done(true)));
            // No route is seeded for this location, and the failure carries a fixed message rather
            // than the server's text.
            var failed = await StandInServer.Call<string>(done => new APIQueue().SetQueue("wrld_1:43", _ => done(null), done));

            Assert.True(joined && left);
            Assert.Same(queue, set);
            Assert.Equal((location, 3), (queue.queueInstance.location, queue.queueInstance.queueSize));
            Assert.Equal("Failed loading world instance in OnQueueReceived!", failed);
            // Only the first three requests are checked; the failed SetQueue adds a fourth.
            Assert.Equal(new[] { $"POST instances/{location}/queue", $"GET instances/{location}", $"DELETE instances/{location}/queue" },
                server.Requests.Take(3).Select(r => $"{r.Method} {r.Path}"));
        }

        [Fact]
        public void LocationTagsAreReadIntoTheInstanceAndTheirApiNamesReadBackTheSame()
        {
            // The cases show that the first ownership tag sets type and owner: private beats a
            // later friends tag. canRequestInvite yields InvitePlus even when it comes before
            // private.
            var cases = new (string location, InstanceAccessType type, string tag, NetworkRegion region, string owner)[]
            {
                ("wrld_1:1~hidden(usr_1)~region(use)", InstanceAccessType.FriendsOfGuests, "hidden", NetworkRegion.USEast, "usr_1"),
                ("wrld_1:2~friends(usr_2)~region(eu)", InstanceAccessType.FriendsOnly, "friends", NetworkRegion.Europe, "usr_2"),
                ("wrld_1:3~private(usr_1)~friends(usr_2)~region(jp)", InstanceAccessType.InviteOnly, "private", NetworkRegion.Japan, "usr_1"),
                ("wrld_1:4~canRequestInvite~private(usr_3)~region(us)", InstanceAccessType.InvitePlus, "private", NetworkRegion.US, "usr_3"),
                ("wrld_1:5~group(grp_1)~groupAccessType(plus)~region(eu)", InstanceAccessType.Group, "group", NetworkRegion.Europe, "grp_1"),
            };
            foreach (var (location, type, tag, region, owner) in cases)
            {
                // ExtractInfoFromLocation returns six values, and only type, region and owner are
                // checked here.
                var (parsedType, parsedRegion, _, _, parsedOwner, _) = ApiWorldInstance.ExtractInfoFromLocation(location);
                var instance = new ApiWorldInstance(location);
                Assert.Equal((type, region, owner), (parsedType, parsedRegion, parsedOwner));
                Assert.Equal((type, region, owner, location), (instance.type, instance.region, instance.ownerId, instance.id));
                // InvitePlus writes back as the tag private, and each region survives a round trip
                // through its API string.
                Assert.Equal((tag, region), (instance.type.ToApiString(), instance.region.ToApiString().ToNetworkRegion()));
                // A tag alone cannot carry canRequestInvite, so private parses back as InviteOnly.
                Assert.Equal(type == InstanceAccessType.InvitePlus ? InstanceAccessType.InviteOnly : type, tag.ToInstanceAccessType());
            }

            var world = new ApiWorld { id = "wrld_1" };
            var built = new ApiWorldInstance(world, "<party night at the pier>~private(usr_1)~nonce(x1)~ageGate");
            // The name is the instance id with its opening angle bracket dropped and cut to 16
            // characters.
            Assert.Equal(("wrld_1:<party night at the pier>~private(usr_1)~nonce(x1)~ageGate", "party night at t"), (built.id, built.name));
            Assert.Equal((world, "wrld_1", "x1", true), (built.world, built.worldId, built.nonce, built.ageGate));
            Assert.True(built.IsAgeGated);
            // A private instance owned by usr_2 is not shown to the current user, usr_1.
            Assert.False(new ApiWorldInstance("wrld_1:3~private(usr_2)").ShouldSeeInstanceByType);
            // Assigning the id it already holds is allowed.
            built.id = built.id;
            // A new instance id throws, and so does a new world id on the next line.
            Assert.Throws<ArgumentException>(() => built.id = "wrld_1:10");
            Assert.Throws<ArgumentException>(() => built.id = "wrld_2:" + built.instanceId);
            Assert.Throws<ArgumentException>(() => new ApiWorldInstance(":5"));
            // An empty location and a world without an id raise ArgumentNullException, while an
            // empty world id before the colon raises ArgumentException.
            Assert.Throws<ArgumentNullException>(() => new ApiWorldInstance(""));
            Assert.Throws<ArgumentNullException>(() => new ApiWorldInstance(new ApiWorld(), "1"));
        }
    }
}
