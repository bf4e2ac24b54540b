/*
 * Exercises the group API of VRC.Core against a StandInServer seeded with JSON replies keyed by
 * path, or by method and path, and checks both what the models end up holding and the exact
 * requests recorded in server.Requests. Each test drives the callback-style API through
 * StandInServer.Call, passing done to both the success and failure callbacks, so the awaited value
 * is a result, a message or null. The calls are awaited one after another, so the order of the
 * recorded requests follows the order of the calls. The Collection attribute puts these tests in a
 * shared xUnit collection, so they do not run in parallel with its other members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Security.Tests.Support;
using VRC.Core;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Groups against the stand-in server: fetch, search, membership, roles, posts,
    /// gallery, store, group instances and the capacity from the remote config.
    /// </summary>
    [Collection(StandInServer.Collection)]
    public class GroupTests
    {
        /// <summary>
        /// Builds a complete group reply. The `more` text is inserted after the last field, so
        /// callers start it with a comma. A key repeated in `more` appears twice in the object, and
        /// the later value is the one read, which is why a fresh fetch in the first test sees
        /// memberCount 0.
        /// </summary>
        static string Group(string id, string more = "") => $$"""
            {"id": "{{id}}", "ownerId": "usr_1", "name": "Makers", "shortCode": "MAKE", "discriminator": "0001", "description": "d",
             "iconUrl": "i", "bannerUrl": "b", "memberCount": 12, "onlineMemberCount": 3, "memberCountSyncedAt": "2024-05-01",
             "privacy": "default", "joinState": "open", "createdAt": "2024-01-01T00:00:00Z", "membershipStatus": "member",
             "bannerId": "file_b", "iconId": "file_i"{{more}}}
            """;

        /// <summary>
        /// Builds a role reply in which only id and name vary; groupId is fixed to grp_1 and
        /// permissions to a single wildcard entry.
        /// </summary>
        static string Role(string id, string name) => $$"""
            {"id": "{{id}}", "groupId": "grp_1", "name": "{{name}}", "description": "", "order": 0, "permissions": ["*"]}
            """;

        [Fact]
        public async Task GroupIsFetchedWithItsRolesIntoTheSameInstanceKeepingWhatTheReplyLacks()
        {
            // The reply overrides memberCount with 0 and description with null and adds one Admin
            // role. This shows which reply fields replace values an existing instance already
            // holds.
            using var server = new StandInServer($$"""
                {"groups/grp_1": {{Group("grp_1", $", \"memberCount\": 0, \"description\": null, \"roles\": [{Role("grol_1", "Admin")}]")}} }
                """);
            // These pre-filled values meet a zero and a null in the reply. The assertions show
            // they survive, while name, discriminator and createdAt are filled in.
            var group = new APIGroup { id = "grp_1", memberCount = 40, description = "Known" };

            // FetchAllData signals success through a parameterless callback, so success maps to
            // null and failure to its message.
            var error = await StandInServer.Call<string>(done => group.FetchAllData(null, () => done(null), done));
            // FetchGroup resolves the member's groupId to a fresh APIGroup from the same route.
            // That gives the second recorded request, and the group carries the reply's own
            // memberCount of 0.
            var viaMember = await StandInServer.Call<APIGroup>(done => new APIGroupMember { groupId = "grp_1" }.FetchGroup(done, _ => done(null)));
            // A group with no id fails with its own message rather than the server's.
            var noId = await StandInServer.Call<string>(done => new APIGroup().FetchAllData(null, () => done(null), done));
            // No route is seeded for grp_9, so the server's failure text reaches the failure
            // callback unchanged.
            var missing = await StandInServer.Call<string>(done => APIGroup.GetGroup("grp_9", _ => done(null), done));

            Assert.Null(error);
            Assert.Equal(("Makers", "0001", 40, "Known"), (group.name, group.discriminator, group.memberCount, group.description));
            Assert.Equal("Admin", Assert.Single(group.roles).name);
            // The timestamp ending in Z is parsed as a UTC DateTime; a local or unspecified kind
            // would fail this equality.
            Assert.Equal(new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc), group.createdAt);
            Assert.Equal(("grp_1", 0), (viaMember.id, viaMember.memberCount));
            // Both fetches, by group and by member, ask for roles through the includeRoles=true
            // query.
            Assert.All(server.Requests.Take(2), r => Assert.Equal(("groups/grp_1", "?includeRoles=true"), (r.Path, r.Query)));
            Assert.Equal("No group ID specified when fetching", noId);
            Assert.Equal("GET /groups/grp_9: nothing here", missing);
        }

        [Fact]
        public async Task SearchesSendTheirQuerySortAndPage()
        {
            // The plain search route returns a page object with results and totalCount, while
            // strictsearch returns a bare array.
            using var server = new StandInServer($$"""
                {"groups": {"results": [{{Group("grp_1")}}], "totalCount": 7},
                 "groups/strictsearch": [{{Group("grp_2")}}],
                 "groups/short/MAKE.0001": {{Group("grp_1")}} }
                """);

            var strict = await StandInServer.Call<List<APIGroup>>(done => APIGroup.StrictSearch("Makers", done, _ => done(null)));
            // With a null query and SortBy.None, the request still carries sortBy=memberCount,
            // n=30, offset=0 and order=desc, and the results come back as a plain sequence.
            var listed = await StandInServer.Call<IEnumerable<APIGroup>>(done => APIGroup.ExecuteSearch(done, _ => done(null), null, APIGroup.SortBy.None));
            // Here 10 is the offset and 5 the page size, as the expected query n=5&offset=10
            // shows. Asking for this overload adds metadata=true and yields the totalCount of 7.
            var page = await StandInServer.Call<ApiSearchGroupResults>(done =>
                APIGroup.ExecuteSearch(done, _ => done(null), "mak", APIGroup.SortBy.ActivityQuality, 10, 5, APIGroup.Order.Asc));
            // The short code, with its discriminator after the dot, goes into the path as given.
            var byCode = await StandInServer.Call<APIGroup>(done => APIGroup.GetUsingShortCode("MAKE.0001", done, _ => done(null)));

            Assert.Equal("grp_2", Assert.Single(strict).id);
            Assert.Equal("grp_1", Assert.Single(listed).id);
            Assert.Equal((7, "grp_1"), (page.totalCount, Assert.Single(page.results).id));
            Assert.Equal("MAKE", byCode.shortCode);
            // The strings are compared exactly, so parameter order matters. The default search
            // puts sortBy first, while the paged search starts with metadata and appends query and
            // sortBy last.
            Assert.Equal(new[]
            {
                "groups/strictsearch?query=Makers",
                "groups?sortBy=memberCount&n=30&offset=0&order=desc&includeUnsearchable=false",
                "groups?metadata=true&n=5&offset=10&order=asc&includeUnsearchable=false&query=mak&sortBy=activityQuality",
                "groups/short/MAKE.0001"
            }, server.Requests.Select(r => r.Path + r.Query));
        }

        [Fact]
        public async Task JoinLeaveInviteBanAndCancelPostToTheGroupAndARefusalReachesTheCaller()
        {
            // The bans route answers with an error object; its message, not the 403 code, is what
            // BanUser hands to its failure callback.
            using var server = new StandInServer("""
                {"POST groups/grp_1/join": {"groupId": "grp_1", "userId": "usr_1", "membershipStatus": "requested"},
                 "POST groups/grp_1/bans": {"error": {"message": "Not allowed", "status_code": 403}},
                 "groups/grp_1/requests": {}}
                """);
            // Only the id is needed, because every call below builds its path from it.
            var group = new APIGroup { id = "grp_1" };

            var joined = await StandInServer.Call<APIGroupMember>(done => group.RequestToJoin(done, _ => done(null)));
            // The results are collected in call order, so the refusal sits between the successes
            // in the assertion.
            var results = new List<string>();
            results.Add(await StandInServer.Call<string>(done => group.LeaveGroup(() => done("left"), done)));
            results.Add(await StandInServer.Call<string>(done => group.InviteUser("usr_2", () => done("invited"), done)));
            results.Add(await StandInServer.Call<string>(done => group.BanUser("usr_3", () => done("banned"), done)));
            // CancelRequest is static and takes the user and group ids. It sends a DELETE with no
            // body, hence the trailing space in the expected string.
            results.Add(await StandInServer.Call<string>(done => APIGroupInvite.CancelRequest("usr_1", "grp_1", () => done("cancelled"), done)));

            Assert.Equal(("grp_1", "requested"), (joined.groupId, joined.membershipStatus));
            Assert.Equal(new[] { "left", "invited", "Not allowed", "cancelled" }, results);
            // The bodies are compact JSON: join and leave send an empty object, while invite and
            // ban carry only the userId.
            Assert.Equal(new[]
            {
                "POST groups/grp_1/join {}", "POST groups/grp_1/leave {}", """POST groups/grp_1/invites {"userId":"usr_2"}""",
                """POST groups/grp_1/bans {"userId":"usr_3"}""", "DELETE groups/grp_1/requests "
            }, server.Requests.Select(r => $"{r.Method} {r.Path} {r.Body}"));
        }

        [Fact]
        public async Task MembersInvitesMembershipsAndRepresentationAreReadFromTheirLists()
        {
            // The requested-invites reply has one entry with a foreign userId and one with none.
            using var server = new StandInServer("""
                {"groups/grp_1/members": [{"groupId": "grp_1", "userId": "usr_1"}, {"groupId": "grp_1", "userId": "usr_2"}],
                 "users/usr_1/groups/requested": [{"groupId": "grp_2", "userId": "usr_x"}, {"groupId": "grp_3"}],
                 "users/usr_1/groups": [{"groupId": "grp_1", "membershipStatus": "member"}],
                 "users/usr_1/groups/represented": {"groupId": "grp_1", "isRepresenting": true}}
                """);

            var members = await StandInServer.Call<APIGroupMemberList>(done => new APIGroup { id = "grp_1" }.GetMembers(done, _ => done(null)));
            // The assertion shows each invite takes usr_1 and the state "requested" from the
            // arguments, replacing usr_x from the reply.
            var invites = await StandInServer.Call<List<APIGroupInvite>>(done => APIGroup.GetGroupInvites("usr_1", "requested", done, _ => done(null)));
            var memberships = await StandInServer.Call<APIGroupMemberList>(done => APIGroupMember.GetMemberships("usr_1", done, _ => done(null)));
            // Representation is read from a single object rather than a list.
            var represented = await StandInServer.Call<APIGroupMember>(done => APIGroupMember.GetRepresentation("usr_1", done, _ => done(null)));

            Assert.Equal(new[] { "usr_1", "usr_2" }, members.members.Select(m => m.userId));
            Assert.Equal(new[] { ("grp_2", "usr_1", "requested"), ("grp_3", "usr_1", "requested") }, invites.Select(i => (i.groupId, i.userId, i.state)));
            Assert.Equal("member", Assert.Single(memberships.members).membershipStatus);
            Assert.True(represented.isRepresenting);
        }

        [Fact]
        public async Task RepresentationVisibilityAndSubscriptionsArePutAndTheMemberComesBackAsTheServerKeepsIt()
        {
            // The seed has no routes, yet the PUTs below complete. The member read back reflects
            // all three member PUTs.
            using var server = new StandInServer("{}");
            var member = new APIGroupMember { groupId = "grp_1", userId = "usr_1" };

            await StandInServer.Call<string>(done => new APIGroup { id = "grp_1" }.SetRepresentation(true, () => done(null), done));
            // Each subscription call is a static PUT to the member's path whose body holds only
            // its own field.
            await StandInServer.Call<string>(done => APIGroup.SetAnnouncementSubscription("grp_1", "usr_1", true, () => done(null), done));
            await StandInServer.Call<string>(done => APIGroup.SetEventAnnouncementSubscription("grp_1", "usr_1", false, () => done(null), done));
            var updated = await StandInServer.Call<APIGroupMember>(done => member.SetVisibility("hidden", done, _ => done(null)));

            Assert.Equal(new[]
            {
                """PUT groups/grp_1/representation {"isRepresenting":true}""",
                """PUT groups/grp_1/members/usr_1 {"isSubscribedToAnnouncements":true}""",
                """PUT groups/grp_1/members/usr_1 {"isSubscribedToEventAnnouncements":false}""",
                """PUT groups/grp_1/members/usr_1 {"visibility":"hidden"}"""
            }, server.Requests.Select(r => $"{r.Method} {r.Path} {r.Body}"));
            // SetVisibility returns a new object rather than updating the member it was called on.
            // The returned member also carries both subscription flags set by the earlier PUTs,
            // not only the visibility.
            Assert.NotSame(member, updated);
            Assert.Equal(("hidden", true, false), (updated.visibility, updated.isSubscribedToAnnouncements, updated.isSubscribedToEventAnnouncements));
        }

        [Fact]
        public async Task RolesAndPermissionsAreReadPerGroup()
        {
            // The permissions reply maps each group id to its permission names; grp_2 maps to an
            // empty list.
            using var server = new StandInServer($$"""
                {"groups/grp_1/roles": [{{Role("grol_1", "Admin")}}, {{Role("grol_2", "Member")}}],
                 "users/usr_1/groups/permissions": {"grp_1": ["group-bans-manage", "group-invites-manage"], "grp_2": []} }
                """);

            var roles = await StandInServer.Call<APIGroupRoleList>(done => new APIGroup { id = "grp_1" }.GetRoles(done, _ => done(null)));
            var all = await StandInServer.Call<Dictionary<string, List<string>>>(done => APIGroup.GetAllGroupPermissions("usr_1", done, _ => done(null)));
            // Filtered permissions use the same route, with the chosen group ids in the query.
            var some = await StandInServer.Call<Dictionary<string, List<string>>>(done =>
                APIGroup.GetGroupPermissions("usr_1", new[] { "grp_1", "grp_2" }, done, _ => done(null)));

            Assert.Equal(new[] { "Admin", "Member" }, roles.roles.Select(r => r.name));
            Assert.Equal(new[] { "group-bans-manage", "group-invites-manage" }, all["grp_1"]);
            Assert.Empty(some["grp_2"]);
            // Requests[2] is the filtered call. Its ids are joined with a comma and a space and
            // URL-escaped, so the query is unescaped before comparison.
            Assert.Equal("?groupIds=grp_1, grp_2", Uri.UnescapeDataString(server.Requests[2].Query));
        }

        [Fact]
        public async Task PostsArePagedAndOneIsMarkedRead()
        {
            using var server = new StandInServer("""
                {"groups/grp_1/posts": {"total": 7, "posts": [{"id": "gpost_1", "groupId": "grp_1", "title": "Meetup", "text": "Friday"}]}}
                """);

            // The arguments 5 and 1 become offset=5 and n=1: offset first, then page size.
            var posts = await StandInServer.Call<APIGroupPosts>(done => APIGroup.GetGroupAnnouncements("grp_1", 5, 1, done, _ => done(null)));
            // SetLastPostReadAt PUTs to member/post followed by the post's own id, using the
            // groupId carried by the post.
            var read = await StandInServer.Call<string>(done => posts.posts[0].SetLastPostReadAt(() => done("read"), done));

            Assert.Equal((7, "Meetup"), (posts.total, Assert.Single(posts.posts).title));
            Assert.Equal("read", read);
            Assert.Equal(new[] { "GET groups/grp_1/posts?n=1&offset=5", "PUT groups/grp_1/member/post/gpost_1" },
                server.Requests.Select(r => $"{r.Method} {r.Path}{r.Query}"));
        }

        [Fact]
        public async Task GalleryImagesAndStoreProductsAreReadFromTheirContainers()
        {
            using var server = new StandInServer("""
                {"groups/grp_1/galleries/gal_1": {"totalCount": 9, "results": [{"id": "img_1", "name": "Stage", "groupId": "grp_1",
                   "galleryId": "gal_1", "fileId": "file_1", "imageUrl": "u", "createdAt": "2024-02-01T00:00:00Z", "approved": true,
                   "approvedAt": "2024-02-02T00:00:00Z", "approvedByUserId": "usr_1", "submittedByUserId": "usr_2"}]},
                 "economy/store": {"sellerId": "usr_1", "sellerDisplayName": "Ann", "listingIds": ["prod_1"],
                   "listings": [{"id": "prod_1", "displayName": "Badge", "priceTokens": 100}]}}
                """);
            // storeId alone chooses the store query; the group id does not appear in the store
            // request.
            var group = new APIGroup { id = "grp_1", storeId = "store_1" };

            // The arguments map to the query in this order: approved=true, n=5, offset=10,
            // sort=order, order=ascending, with v=2 always first.
            var images = await StandInServer.Call<List<ApiGroupGalleryImage>>(done => group.GetGroupGalleryImages("gal_1", true, done, _ => done(null),
                5, 10, ApiGroupGalleryImage.SortHeading.Order, ApiGroupGalleryImage.SortOrder.Ascending));
            // Products come from the store's listings array and are exposed through the
            // capitalised Name.
            var products = await StandInServer.Call<List<ApiProduct>>(done => group.GetGroupProducts(done, _ => done(null)));

            Assert.Equal(("Stage", "usr_2", true), (Assert.Single(images).name, images[0].submittedByUserId, images[0].approved));
            Assert.Equal("Badge", Assert.Single(products).Name);
            Assert.Equal(new[] { "groups/grp_1/galleries/gal_1?v=2&n=5&offset=10&sort=order&order=ascending&approved=true", "economy/store?storeId=store_1" },
                server.Requests.Select(r => r.Path + r.Query));
        }

        [Fact]
        public async Task GroupInstancesAreListedAndIndexedByOwningGroupWithTheirAccessNames()
        {
            // The group owner, the plus access type and the eu region are read from the tags of
            // this location.
            string plus = "wrld_1:100~group(grp_1)~groupAccessType(plus)~region(eu)";
            // The per-group route returns one instance, while the all-groups route returns three
            // spread over grp_1 and grp_2.
            using var server = new StandInServer($$"""
                {"users/usr_1/instances/groups/grp_1": {"fetchedAt": "2024-06-01T00:00:00Z", "instances": [{{InstanceTests.Instance(plus)}}]},
                 "users/usr_1/instances/groups": {"fetchedAt": "2024-06-01T00:00:00Z", "instances": [{{InstanceTests.Instance(plus)}},
                   {{InstanceTests.Instance("wrld_2:200~group(grp_1)~groupAccessType(public)")}},
                   {{InstanceTests.Instance("wrld_3:300~group(grp_2)~groupAccessType(members)")}}]} }
                """);

            // The path is built from the user id argument and the group's own id.
            var active = await StandInServer.Call<APIGroupLocations>(done => new APIGroup { id = "grp_1" }.GetActiveGroupInstances("usr_1", done, _ => done(null)));
            var all = await StandInServer.Call<APIGroupLocations>(done => APIGroupLocations.GetLocations("usr_1", done, _ => done(null)));

            var instance = Assert.Single(active.instances);
            // The group tag sets both the Group type and the owner id, and region(eu) becomes
            // Europe.
            Assert.Equal((InstanceAccessType.Group, NetworkRegion.Europe, "grp_1"), (instance.type, instance.region, instance.ownerId));
            // sortedLocations indexes the instances by owning group id, giving two keys for three
            // instances.
            Assert.Equal(new[] { "grp_1", "grp_2" }, all.sortedLocations.Keys);
            Assert.Equal(new[] { "wrld_1", "wrld_2" }, all.sortedLocations["grp_1"].Select(i => i.worldId));
            // The access type tags read as display names: plus as Group+, public as Group Public
            // and members as Group.
            Assert.Equal(new[] { "Group+", "Group Public", "Group" }, all.instances.Select(i => GroupInstanceAccessType.GetInstanceWithAccessType(i.groupAccessType)));
        }

        [Fact]
        public async Task CapacityComesFromTheFetchedRemoteConfigAndFallsBackWhenItIsMissing()
        {
            // Each pass records whether a capacity was found together with the value returned.
            var results = new List<(bool, int)>();
            // Two seeds are used: one with a CAPACITY constant and one with an empty GROUPS
            // object.
            foreach (var seed in new[] { """{"CAPACITY": 250}""", "{}" })
            {
                // The server is created inside the loop body, so each pass gets its own server,
                // disposed when that pass ends.
                using var server = new StandInServer($$"""{"config": {"constants": {"GROUPS": {{seed}} }, "urlList": []} }""");
                // reload: true fetches the config again, so the second pass does not keep the
                // first pass's capacity.
                var fetched = await StandInServer.Call<bool>(done => ConfigManager.RemoteConfig.Init(() => done(true), () => done(false), reload: true));
                Assert.True(fetched);
                // GetGroupCapacity returns true with the configured 250, or false with the
                // fallback of 10000 when the key is absent.
                results.Add((APIGroup.GetGroupCapacity(out int capacity), capacity));
            }

            Assert.Equal(new[] { (true, 250), (false, 10000) }, results);
        }
    }
}
