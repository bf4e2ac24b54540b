/*
 * Exercises the social and account calls against a StandInServer, from favorite lists and message
 * slots to moderation reports, the account upgrade, user permissions, info push and captcha. The
 * constructor makes usr_1 the current user, and several paths and queries take their user id from
 * it, such as message/usr_1/response and reportingUserId=usr_1. Each test checks the recorded
 * requests as well as the parsed replies. Where one path needs different replies, the test opens
 * two servers in turn.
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
    /// Favorites, messages, moderation and reports, account and user, info push and captcha
    /// against the stand-in server.
    /// </summary>
    [Collection(StandInServer.Collection)]
    public class SocialTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each one starts with usr_1 as
        /// APIUser.CurrentUser.
        /// </summary>
        public SocialTests()
        {
            APIUser.CurrentUser = new APIUser { id = "usr_1" };
        }

        /// <summary>
        /// A fresh private avatar list per call, so no test sees another's changes.
        /// </summary>
        static FavoriteListModel AvatarList() => new FavoriteListModel
        {
            ownerId = "usr_1", name = "avatars1", displayName = "Old", type = FavoriteType.Avatar, visibility = FavoritePrivacy.Private
        };

        /// <summary>
        /// count favorites, fvrt_i pointing at avtr_i, all tagged avatars1 to match AvatarList's
        /// name.
        /// </summary>
        static string Favorites(int count) =>
            "[" + string.Join(",", Enumerable.Range(0, count).Select(i => $$"""{"id": "fvrt_{{i}}", "type": "avatar", "favoriteId": "avtr_{{i}}", "tags": ["avatars1"]}""")) + "]";

        [Fact]
        public async Task FavoriteListFetchesEveryPageThenAddsAMemberAndDeletesOne()
        {
            // 301 favorites are one more than the page size of 300, so FetchMembers asks again at
            // offset 300; unprefixed keys answer the DELETEs.
            using var server = new StandInServer($$"""
                {"favorites": {{Favorites(301)}}, "favorites/fvrt_7": {}, "favorites/fvrt_loose": {},
                 "POST favorites": {"id": "fvrt_new", "type": "avatar", "favoriteId": "avtr_new", "tags": ["avatars1"]} }
                """);
            var list = AvatarList();
            // The list is registered in the shared API.Favorites.Lists only for this test and
            // removed again at its end.
            API.Favorites.Lists.Clear();
            API.Favorites.Lists.Add(list);

            var fetched = await StandInServer.Call<string>(done => list.FetchMembers(() => done(null), done));
            // Taken before Add, so the fetched total is checked apart from the later changes.
            int afterFetch = list.Favorites.Count;
            var added = await StandInServer.Call<string>(done => list.Add("avtr_new", () => done(null), done));
            var deleted = await StandInServer.Call<ApiContainer>(done => list.GetFavoriteByFavoriteId("fvrt_7").Delete(done, done));
            // A favorite that belongs to no list can be deleted by its id as well.
            var looseDeleted = await StandInServer.Call<ApiContainer>(done => new FavoriteModel { id = "fvrt_loose" }.Delete(done, done));
            API.Favorites.Lists.Clear();

            Assert.Null(fetched ?? added);
            Assert.True(deleted.PassedValidation && looseDeleted.PassedValidation, deleted.Error);
            Assert.Equal(301, afterFetch);
            Assert.True(list.ContainsFavorite("avtr_new") && list.ContainsFavorite("avtr_300"));
            Assert.False(list.ContainsFavoriteByFavoriteId("fvrt_7"));
            // 301 fetched, plus avtr_new, minus fvrt_7, leaves 301.
            Assert.Equal(301, list.Favorites.Count);
            Assert.Equal(new[]
            {
                "GET favorites?tag=avatars1&ownerId=usr_1&type=avatar&n=300",
                "GET favorites?tag=avatars1&ownerId=usr_1&type=avatar&n=300&offset=300",
                """POST favorites {"type":"avatar","favoriteId":"avtr_new","tags":["avatars1"]}""",
                "DELETE favorites/fvrt_7", "DELETE favorites/fvrt_loose"
            }, server.Requests.Select(r => $"{r.Method} {r.Path}{r.Query} {r.Body}".TrimEnd()));
        }

        [Fact]
        public async Task RefusedRenameIsRolledBackAndDeletingTheListEmptiesIt()
        {
            // Two members fit in one page; the rename's PUT is refused with status 400.
            using var server = new StandInServer($$"""
                {"favorites": {{Favorites(2)}}, "favorite/group/avatar/avatars1/usr_1": {},
                 "PUT favorite/group/avatar/avatars1/usr_1": {"error": {"message": "Name is taken", "status_code": 400} } }
                """);
            var list = AvatarList();
            await StandInServer.Call<string>(done => list.FetchMembers(() => done(null), done));

            // The new name is cut to its first 24 characters before sending: "A name that is far
            // too l".
            var refused = await StandInServer.Call<ApiContainer>(done => list.SetNameAndPrivacy("A name that is far too long to keep", FavoritePrivacy.Public, done, done));
            // Requests[1] is the PUT, after the single members GET.
            var body = server.Requests[1].Body;
            var deleted = await StandInServer.Call<ApiContainer>(done => list.Delete(done, done));

            Assert.Equal((false, 400, "Name is taken"), (refused.PassedValidation, refused.Code, refused.Error));
            Assert.Contains("\"displayName\":\"A name that is far too l\"", body);
            // The refused rename leaves the previous name and privacy in place.
            Assert.Equal(("Old", FavoritePrivacy.Private), (list.displayName, list.visibility));
            Assert.True(deleted.PassedValidation, deleted.Error);
            // Deleting the list also clears its local members.
            Assert.Empty(list.Favorites);
            Assert.Equal("DELETE favorite/group/avatar/avatars1/usr_1", $"{server.Requests[2].Method} {server.Requests[2].Path}");
        }

        [Fact]
        public async Task MessagesAreFetchedSetAndDeletedInTheirSlots()
        {
            using var server = new StandInServer("""
                {"message/usr_1/response": [{"slot": 0, "message": "Busy"}, {"slot": 1, "message": "Later"}],
                 "PUT message/usr_1/response/1": [{"slot": 0, "message": "Busy"}, {"slot": 1, "message": "On my way"}],
                 "DELETE message/usr_1/response/0": [{"slot": 1, "message": "On my way"}]}
                """);
            var type = ApiMessage.MessageType.Response;

            // These calls build the path from the current user's id and the type in lower case:
            // message/usr_1/response.
            var fetched = await StandInServer.Call<IEnumerable<ApiMessage>>(done => ApiMessage.FetchMessages(type, done, _ => done(null)));
            // The slot number ends the path and the new text is the body; the reply is the whole
            // slot list.
            var set = await StandInServer.Call<IEnumerable<ApiMessage>>(done => ApiMessage.SetMessageInSlot(1, type, "On my way", done, _ => done(null)));
            var afterDelete = await StandInServer.Call<IEnumerable<ApiMessage>>(done => ApiMessage.DeleteMessageInSlot(0, type, done, _ => done(null)));
            // The unprefixed key answers this DELETE of the whole type, so it returns the two
            // messages of the GET reply.
            var cleared = await StandInServer.Call<IEnumerable<ApiMessage>>(done => ApiMessage.DeleteAllMessages(type, done, _ => done(null)));
            // The overload with a user id sends to that user's path; with no reply there, the
            // error callback gets the 404 text.
            var missing = await StandInServer.Call<string>(done => ApiMessage.DeleteMessageInSlot("usr_1", 5, ApiMessage.MessageType.Request, _ => done(null), done));

            Assert.Equal(new[] { "Busy", "Later" }, fetched.Select(m => m.message));
            Assert.Equal(new[] { "Busy", "On my way" }, set.Select(m => m.message));
            Assert.Equal(1, Assert.Single(afterDelete).slot);
            Assert.Equal(2, cleared.Count());
            Assert.Equal("DELETE /message/usr_1/request/5: nothing here", missing);
            Assert.Equal(new[]
            {
                "GET message/usr_1/response", """PUT message/usr_1/response/1 {"message":"On my way"}""",
                "DELETE message/usr_1/response/0", "DELETE message/usr_1/response", "DELETE message/usr_1/request/5"
            }, server.Requests.Select(r => $"{r.Method} {r.Path} {r.Body}".TrimEnd()));
        }

        [Fact]
        public async Task OwnModerationsAndReportsAreFetchedAndAReportDeleted()
        {
            using var server = new StandInServer("""
                {"auth/user/avatarmoderations": [{"id": "avmod_1", "avatarModerationType": "block", "targetAvatarId": "avtr_1"}],
                 "moderationReports": {"hasNext": true, "totalCount": 3, "results": [{"id": "rpt_1", "type": "avatar", "category": "avatar",
                   "reason": "spam", "contentId": "avtr_2", "description": "d", "contentName": "Robot"}]},
                 "moderationReports/rpt_1": {"id": "rpt_1"}}
                """);

            var moderations = await StandInServer.Call<IEnumerable<ApiAvatarModeration>>(done => ApiAvatarModeration.FetchAllMine(done, _ => done(null)));
            // 20 is sent as offset, and reportingUserId comes from the current user.
            var reports = await StandInServer.Call<ApiReportsContainer>(done => ApiReport.FetchReports("avatar", "open", 20, done, _ => done(null)));
            var deleted = await StandInServer.Call<string>(done => ApiReport.DeleteReport("rpt_1", () => done(null), done));
            // After the first DELETE the path answers 404, so the repeat reaches the error
            // callback.
            var again = await StandInServer.Call<string>(done => ApiReport.DeleteReport("rpt_1", () => done(null), done));

            var moderation = Assert.Single(moderations);
            Assert.Equal(("avtr_1", ApiAvatarModeration.ModerationType.Block), (moderation.targetAvatarId, moderation.moderationType));
            Assert.Equal((true, 3, "Robot"), (reports.hasNext, reports.totalCount, Assert.Single(reports.results).contentName));
            Assert.Equal("?type=avatar&status=open&offset=20&reportingUserId=usr_1", server.Requests[1].Query);
            Assert.Null(deleted);
            Assert.Equal("DELETE /moderationReports/rpt_1: nothing here", again);
        }

        [Fact]
        public async Task UpgradeStatusAndUpgradeWithEmailReportTheServersErrorCodes()
        {
            ApiAccountUpgrade status;
            ApiAccountUpgrade.Error upgradeError, statusError;
            string upgraded;
            // The first server answers the status GET and refuses the upgrade POST; the second
            // refuses the status GET.
            using (var server = new StandInServer("""
                {"account/upgrade": {"isUpgrading": true, "hasEmail": true, "emailVerified": false, "subscribedToMarketingEmails": true},
                 "POST account/upgrade": {"error": {"message": "Email in use", "error_code": "EMAIL_ALREADY_EXISTS", "status_code": 409}}}
                """))
            {
                status = await StandInServer.Call<ApiAccountUpgrade>(done => ApiAccountUpgrade.GetUpgradeStatus(done, _ => done(null)));
                // The error_code string is mapped onto the Reason enum, EMAIL_ALREADY_EXISTS to
                // EmailAlreadyExists, and the message is kept.
                upgradeError = await StandInServer.Call<ApiAccountUpgrade.Error>(done =>
                    ApiAccountUpgrade.UpgradeWithEmail("ann@example.com", true, () => done(default), done));
                // The marketing choice travels as subscribeToMarketingEmails next to the email.
                Assert.Equal("""{"email":"ann@example.com","subscribeToMarketingEmails":true}""", server.Requests[1].Body);
            }
            using (var server = new StandInServer("""
                {"GET account/upgrade": {"error": {"message": "Verified", "error_code": "ACCOUNT_ALREADY_VERIFIED", "status_code": 400}}}
                """))
            {
                statusError = await StandInServer.Call<ApiAccountUpgrade.Error>(done => ApiAccountUpgrade.GetUpgradeStatus(_ => done(default), done));
                // With this server's error entry limited to GET, the upgrade reports success.
                upgraded = await StandInServer.Call<string>(done => ApiAccountUpgrade.UpgradeWithEmail("ann@example.com", false, () => done("ok"), e => done(e.Message)));
            }

            Assert.Equal((true, true, false, true), (status.isUpgrading, status.hasEmail, status.emailVerified, status.subscribedToMarketingEmails));
            Assert.Equal((ApiAccountUpgrade.Error.Reason.EmailAlreadyExists, "Email in use"), (upgradeError.Code, upgradeError.Message));
            Assert.Equal((ApiAccountUpgrade.Error.Reason.AccountAlreadyVerified, "Verified"), (statusError.Code, statusError.Message));
            Assert.Equal("ok", upgraded);
        }

        [Fact]
        public async Task PermissionsPlatformsAndTutorialAreReadForTheUser()
        {
            using var server = new StandInServer("""
                {"auth/permissions": [{"name": "permission-user-icons"}, {"name": "permission-user-gallery", "data": {"max": 3}}],
                 "users/usr_1/platforms": {"platforms": ["standalonewindows", "ios", "quest"]},
                 "users/usr_2/platforms": {"devices": []},
                 "users/usr_1/tutorial": {"completed": true, "CompletedAnyTutorial": true, "TutorialKey": "intro"}}
                """);

            var permissions = await StandInServer.Call<ApiUserPermissions>(done => ApiUserPermissions.FetchPermissions(done, _ => done(null)));
            var platforms = await StandInServer.Call<ApiUserPlatforms>(done => ApiUserPlatforms.Fetch("usr_1", done, _ => done(null)));
            var platformError = await StandInServer.Call<string>(done => ApiUserPlatforms.Fetch("usr_2", _ => done(null), done));
            var tutorial = await StandInServer.Call<APITutorial>(done => APITutorial.LoadTutorial("usr_1", done, _ => done(null)));

            // Permission names in the list read true and absent ones false; with nothing set for
            // it, the user icon maximum reads 64.
            Assert.Equal((true, true, false, 64), (permissions.GetPermission_UserIcon(), permissions.GetPermission_UserGallery(),
                permissions.GetPermission_InvitePhotos(), permissions.GetPermission_MaximumUserIcons()));
            // "quest" does not count as Android support, while standalonewindows and ios count for
            // their platforms.
            Assert.Equal((true, false, true), (platforms.SupportsStandaloneWindows, platforms.SupportsAndroid, platforms.SupportsiOS));
            // Fetching the current user's platforms also stores them in CurrentUserPlatforms.
            Assert.Same(platforms, ApiUserPlatforms.CurrentUserPlatforms);
            // A reply without a platforms field fails validation with the usual missing-field
            // message.
            Assert.Equal("Response was missing platforms.", platformError);
            Assert.Equal((true, true, "intro"), (tutorial.IsTutorialCompleted, tutorial.CompletedAnyTutorial, tutorial.TutorialKey));
        }

        [Fact]
        public async Task InfoPushIsFetchedWithIncludeAndRequireTagsAndTheStoreBannerDropsTheIncludes()
        {
            using var server = new StandInServer("""
                {"infoPush": [{"id": "ips_1", "isEnabled": true, "releaseStatus": "public", "tags": ["home"], "priority": 2, "data": {}}]}
                """);

            // Include and require tags are each sent comma-joined.
            var items = await StandInServer.Call<IEnumerable<ApiInfoPushSystem>>(done =>
                ApiInfoPushSystem.FetchList(new[] { "home", "promo" }, new[] { "pc" }, done, _ => done(null)));
            // With the store-banner tag required, include is sent empty even though "home" was
            // passed.
            await StandInServer.Call<IEnumerable<ApiInfoPushSystem>>(done =>
                ApiInfoPushSystem.FetchList(new[] { "home" }, new[] { "weldaria-store-banner" }, done, _ => done(null)));

            Assert.Equal(("ips_1", 2, "home"), (Assert.Single(items).id, items.First().priority, items.First().tags.Single()));
            Assert.Equal(new[] { "?include=home,promo&require=pc", "?include=&require=weldaria-store-banner" },
                server.Requests.Select(r => Uri.UnescapeDataString(r.Query)));
        }

        [Fact]
        public async Task CaptchaImageIsDecodedIntoATextureAndSolvedAndABadImageOrAnswerFails()
        {
            var png = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 120, 0, 0, 0, 60, 8, 6, 0, 0, 0, 0, 0, 0, 0 };
            (bool, string, UnityEngine.Texture2D) good, bad;
            bool solved, wrong;
            // rawImage is a data URL, with a space after the comma before the base64 text.
            using (var server = new StandInServer($$"""{"captcha/generate": {"id": "cap_1", "rawImage": "data:image/png;base64, {{Convert.ToBase64String(png)}}"} }"""))
            {
                // The captcha calls return awaitables; the 10-second WaitAsync turns a stalled
                // call into a failure instead of a hung run.
                good = await CaptchaArea.GenerateCaptcha().AsTask().WaitAsync(TimeSpan.FromSeconds(10));
                solved = await CaptchaArea.SolveCaptcha("cap_1", "kx7p").AsTask().WaitAsync(TimeSpan.FromSeconds(10));
                // Requests[1] is the solve PUT; its body pairs the captcha id with the typed
                // answer.
                Assert.Equal("""{"captchaId":"cap_1","solution":"kx7p"}""", server.Requests[1].Body);
            }
            using (var server = new StandInServer("""
                {"captcha/generate": {"id": "cap_2", "rawImage": "data:image/jpeg;base64, AAAA"},
                 "PUT captcha/solve": {"error": {"message": "Wrong", "status_code": 400}}}
                """))
            {
                // Image data that cannot be decoded makes GenerateCaptcha report failure.
                bad = await CaptchaArea.GenerateCaptcha().AsTask().WaitAsync(TimeSpan.FromSeconds(10));
                wrong = await CaptchaArea.SolveCaptcha("cap_2", "nope").AsTask().WaitAsync(TimeSpan.FromSeconds(10));
            }

            Assert.Equal((true, "cap_1", 120, 60), (good.Item1, good.Item2, good.Item3.width, good.Item3.height));
            Assert.True(solved);
            // On a bad image the whole tuple is empty: no id is returned even though the reply
            // held cap_2.
            Assert.Equal((false, null, null), bad);
            // A refused solve yields false rather than an exception.
            Assert.False(wrong);
        }
    }
}
