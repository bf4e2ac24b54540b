/*
 * Tests the file, image, emoji, sticker and print wrappers against a seeded StandInServer. Each
 * test awaits calls through StandInServer.Call and then compares the recorded requests, one text
 * line each, in the order they were sent. The gallery test also checks how ApiCache reacts to file
 * URLs carrying known and unknown versions.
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
    /// Files and images against the stand-in server: gallery images, icons, emoji, stickers and
    /// prints, and the file API URLs they build and parse.
    /// </summary>
    [Collection(StandInServer.Collection)]
    public class FileTests
    {
        /// <summary>
        /// These four bytes are the upload payload; the "length":4 in every upload body is the
        /// length of this array.
        /// </summary>
        static readonly byte[] Png = { 137, 80, 78, 71 };

        const string Print = """
            {"id": "prt_1", "note": "hello", "authorId": "usr_1", "authorName": "Ann", "timestamp": "2024-05-01T10:00:00Z",
             "worldId": "wrld_1", "files": {"fileId": "file_p", "image": "https://files.example/p.png"}}
            """;

        /// <summary>
        /// Joins method, path, unescaped query and body; TrimEnd drops the trailing space when
        /// there is no body, as in "GET file/file_e".
        /// </summary>
        static string Line(ApiServer.ServerRequest r) => $"{r.Method} {r.Path}{Uri.UnescapeDataString(r.Query)} {r.Body}".TrimEnd();

        [Fact]
        public async Task GalleryImagesAndIconsAreListedAndUploadedUnderTheirTagAndTheFileUrlsAgreeWithTheCache()
        {
            // The single POST file/image reply answers both the image and the icon upload.
            using var server = new StandInServer("""
                {"files": [{"id": "file_1", "versions": [{"version": 1}]}], "POST file/image": {"id": "file_2", "versions": [{"version": 1}]}}
                """);

            var images = await StandInServer.Call<IEnumerable<ApiImage>>(done => ApiImage.FetchList(done, _ => done(null), 5, 0, "usr_1",
                ApiImage.SortHeading.Order, ApiImage.SortOrder.Ascending, true, "gallery", "gal_1"));
            // With only disableCache given, the list defaults to n=10, offset=0, descending order
            // and tag=icon.
            var icons = await StandInServer.Call<IEnumerable<ApiUserIcon>>(done => ApiUserIcon.FetchList(done, _ => done(null), disableCache: true));
            var image = await StandInServer.Call<ApiModelContainer<ApiFile>>(done => ApiImage.UploadImage(Png, done, _ => done(null)));
            // An icon upload names its file camera_user_icon and tags it icon, while an image
            // upload uses "image" and gallery.
            var icon = await StandInServer.Call<ApiModelContainer<ApiFile>>(done => ApiUserIcon.UploadIcon(Png, done, _ => done(null)));

            Assert.Equal("file_1", Assert.Single(images).id);
            Assert.NotNull(Assert.Single(icons).GetVersion(1));
            Assert.Equal(("file_2", "file_2"), (image.Model.id, icon.Model.id));
            Assert.Equal(new[]
            {
                "GET files?n=5&offset=0&sort=order&order=ascending&tag=gallery&userId=usr_1&galleryId=gal_1", "GET files?n=10&offset=0&order=descending&tag=icon",
                """POST file/image {"file":{"name":"image","type":"image/png","length":4},"tag":"gallery"}""",
                """POST file/image {"file":{"name":"camera_user_icon","type":"image/png","length":4},"tag":"icon"}"""
            }, server.Requests.Select(Line));

            // file_2 is in the cache after the uploads; a URL with version 1 keeps it there, and
            // one with version 2 removes it.
            ApiCache.InvalidateFileIfVersionUnknown(ApiFile.GetFileApiURL("file_2", 1));
            Assert.True(ApiCache.Fetch("file_2", out ApiFile _));
            ApiCache.InvalidateFileIfVersionUnknown(ApiFile.GetFileApiURL("file_2", 2));
            Assert.False(ApiCache.Fetch("file_2", out ApiFile _));
        }

        [Fact]
        public async Task EmojiAndStickersAreUploadedWithTheirFormFieldsAndEmojiIsReadFromItsLatestVersion()
        {
            // file_e has two versions, and the fetch reads the second's URL even though version 1
            // is asked for; file_bad has no versions at all.
            using var server = new StandInServer("""
                {"file/file_e": {"id": "file_e", "tags": ["emoji", "animated"], "animationStyle": "bats", "frames": 4,
                  "versions": [{"version": 1, "file": {"url": "https://files.example/1.png"}}, {"version": 2, "file": {"url": "https://files.example/2.png"}}]},
                 "file/file_bad": {"id": "file_bad"}}
                """);

            var emoji = await StandInServer.Call<ApiModelContainer<APIEmoji>>(done => APIEmoji.UploadEmoji(Png, "aura", "square", done, _ => done(null)));
            var sticker = await StandInServer.Call<ApiModelContainer<APISticker>>(done => APISticker.UploadSticker(Png, "bats", "circle", done, _ => done(null)));
            // This overload sends frames, framesOverTime and loopStyle as strings, plus maskTag,
            // and no animationStyle.
            var animated = await StandInServer.Call<ApiModelContainer<ApiFile>>(done => APISticker.UploadSticker(Png, "circle", 4, 12, "pingpong", done, _ => done(null)));
            // The "animated" tag is expected to set animated to true.
            var fetched = await StandInServer.Call<APIEmoji>(done => APIEmoji.Fetch("file_e", 1, done, _ => done(null)));
            // The versionless file still comes back through the success callback, as an emoji with
            // a null fileId.
            var unreadable = await StandInServer.Call<APIEmoji>(done => APIEmoji.Fetch("file_bad", -1, done, _ => done(null)));

            Assert.Equal(("aura", "square"), (((APIEmoji)emoji.Model).animationStyle, ((APIEmoji)emoji.Model).maskTag));
            Assert.Equal(("bats", "circle"), (((APISticker)sticker.Model).animationStyle, ((APISticker)sticker.Model).maskTag));
            Assert.True(animated.PassedValidation);
            Assert.Equal(("file_e", "https://files.example/2.png", true, "bats", "square", 4, 1),
                (fetched.fileId, fetched.imageUrl, fetched.animated, fetched.animationStyle, fetched.maskTag, fetched.frames, fetched.framesOverTime));
            Assert.Null(unreadable.fileId);
            // "{0}" is replaced with string.Replace, not string.Format, so the JSON braces need no
            // escaping.
            const string File = """{"file":{"name":"{0}","type":"image/png","length":4}""";
            Assert.Equal(new[]
            {
                $$"""POST file/image {{File.Replace("{0}", "emoji")}},"tag":"emoji","animationStyle":"aura","maskTag":"square"}""",
                $$"""POST file/image {{File.Replace("{0}", "sticker")}},"tag":"sticker","animationStyle":"bats","maskTag":"circle"}""",
                $$"""POST file/image {{File.Replace("{0}", "sticker")}},"tag":"sticker","maskTag":"circle","frames":"4","framesOverTime":"12","loopStyle":"pingpong"}""",
                "GET file/file_e", "GET file/file_bad"
            }, server.Requests.Select(Line));
        }

        [Fact]
        public async Task PrintsAreUploadedUpdatedListedAndFetchedAndGiveSizedImageUrls()
        {
            using var server = new StandInServer($$"""
                {"POST prints": {{Print}}, "POST prints/prt_1": {{Print.Replace("hello", "new note").Replace("p.png", "q.png")}},
                 "prints/user/usr_1": [{{Print}}], "prints/prt_1": {{Print}} }
                """);

            var print = await StandInServer.Call<ApiPrint>(done =>
                ApiPrint.Upload(Png, "hello", "wrld_1", new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc), done, (_, _) => done(null)));
            // Per the assertions below, updating changes the print in place: its note and file URL
            // follow the update reply.
            var updated = await StandInServer.Call<ApiPrint>(done => print.UpdatePrint(Png, "new note", done, _ => done(null)));
            var prints = await StandInServer.Call<List<ApiPrint>>(done => ApiPrint.GetPrints("usr_1", 20, 0, done, _ => done(null)));
            var fetched = await StandInServer.Call<ApiPrint>(done => ApiPrint.GetPrint("prt_1", done, _ => done(null)));

            Assert.Equal(("new note", "https://files.example/q.png"), (print.note, print.GetFileURL()));
            Assert.Equal(print.files, updated.files);
            Assert.Equal("prt_1", Assert.Single(prints).id);
            // An image URL outside the file API is returned unchanged whatever size is asked for.
            Assert.Equal("https://files.example/p.png", fetched.GetImageURL(512));
            // After switching to a file API URL for version 3, the size is appended as
            // image/file_p/3/512.
            fetched.files.image = ApiFile.GetFileApiURL("file_p", 3);
            Assert.Equal(API.BaseUrl + "image/file_p/3/512", fetched.GetImageURL(512));
            Assert.Equal(new[]
            {
                """POST prints {"image":{"name":"image","type":"image/png","length":4},"note":"hello","worldId":"wrld_1","timestamp":"2024-05-01T10:00:00"}""",
                """POST prints/prt_1 {"image":{"name":"image","type":"image/png","length":4},"note":"new note"}""",
                "GET prints/user/usr_1?n=20&offset=0", "GET prints/prt_1"
            }, server.Requests.Select(Line));
        }

        [Fact]
        public async Task PrintUploadRefusedForCapacityIsToldApartFromOtherRefusals()
        {
            var reasons = new List<(ApiPrint.UploadFailureReason, string)>();
            // Each message gets its own server, disposed at the end of each pass.
            foreach (var message in new[] { "Prints capacity reached", "Image too large" })
            {
                // The triple-dollar raw string interpolates only {{{message}}}, so the single and
                // double braces stay literal JSON.
                using var server = new StandInServer($$$"""{"POST prints": {"error": {"message": "{{{message}}}", "status_code": 400} } }""");
                reasons.Add(await StandInServer.Call<(ApiPrint.UploadFailureReason, string)>(done =>
                    ApiPrint.Upload(Png, "n", null, DateTime.UtcNow, _ => done(default), (reason, error) => done((reason, error)))));
            }

            // Both refusals carry status 400; only the "Prints capacity reached" message maps to
            // OutOfCapacity, and the message is passed through in both cases.
            Assert.Equal(new[] { (ApiPrint.UploadFailureReason.OutOfCapacity, "Prints capacity reached"), (ApiPrint.UploadFailureReason.Other, "Image too large") },
                reasons);
        }
    }
}
