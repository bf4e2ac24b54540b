using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Security.Tests.Support;
using UnityEngine;
using VRC.Core;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Admin asset bundles against the stand-in server, and the UI colour palettes' in-memory store.
    /// </summary>
    [Collection(StandInServer.Collection)]
    public class AdminBundleTests
    {
        /// <summary>
        /// One bundle with two packages, android first and standalonewindows second; creation
        /// counts both, and the fetch test expects GetBundleLink to pick the standalonewindows one.
        /// </summary>
        const string Bundle = """
            {"id": "aab_1", "name": "Hats", "description": "Some hats", "imageUrl": "https://img.example/1.png", "tags": ["a", "b"],
             "unityPackages": [{"assetUrl": "https://cdn.example/hats.android", "unityVersion": "2022.3.22f1", "platform": "android"},
                               {"assetUrl": "https://cdn.example/hats.win", "unityVersion": "2022.3.22f1", "platform": "standalonewindows"}]}
            """;

        /// <summary>
        /// Gives "METHOD path?query body" with the query unescaped so repeated tags read plainly;
        /// TrimEnd drops the trailing space when there is no body, as in the GET and DELETE lines.
        /// </summary>
        static string Line(ApiServer.ServerRequest r) => $"{r.Method} {r.Path}{Uri.UnescapeDataString(r.Query)} {r.Body}".TrimEnd();

        [Fact]
        public async Task BundleIsCreatedGivenAPackageAndUpdatedWithOnlyItsSetProperties()
        {
            // The POST and PUT routes both reply with the same bundle, so the create and
            // add-package results parse into the same two-package bundle.
            using var server = new StandInServer($$"""{"POST adminassetbundles": {{Bundle}}, "PUT adminassetbundles/aab_1": {{Bundle}} }""");

            var created = await StandInServer.Call<ApiAdminAssetBundle>(done => ApiAdminAssetBundle.CreateAdminAssetBundle("Hats", "Some hats",
                "https://img.example/1.png", "prop", new List<string> { "a", "b" }, done, _ => done(null)));
            var extended = await StandInServer.Call<ApiAdminAssetBundle>(done =>
                ApiAdminAssetBundle.AddPackageToBundle("aab_1", "https://cdn.example/hats.android", "2022.3.22f1", 3, "android", done, _ => done(null)));
            // Only name, description and tags are set; the expected PUT body keeps name and the
            // empty tag list as [] but leaves out the empty description.
            var change = new ApiAdminAssetBundle { id = "aab_1", name = "Caps", description = "", tags = new List<string>() };
            // The success callback takes no value, so it is mapped to a marker string; a failure
            // hands its text to done instead, and the assertion then shows it.
            var updated = await StandInServer.Call<string>(done => change.SendPropertyUpdate(() => done("updated"), done));

            Assert.Equal(("aab_1", 2), (created.id, created.unityPackages.Count));
            Assert.Equal("android", extended.unityPackages[0].platform);
            Assert.Equal("updated", updated);
            // The create body carries assetType "prop", and the package PUT goes to the bundle's
            // own path with version 3 and the platform string as given.
            Assert.Equal(new[]
            {
                """POST adminassetbundles {"name":"Hats","description":"Some hats","tags":["a","b"],"imageUrl":"https://img.example/1.png","assetType":"prop"}""",
                """PUT adminassetbundles/aab_1 {"assetUrl":"https://cdn.example/hats.android","unityVersion":"2022.3.22f1","version":3,"platform":"android"}""",
                """PUT adminassetbundles/aab_1 {"name":"Caps","tags":[]}"""
            }, server.Requests.Select(Line));
        }

        [Fact]
        public async Task BundlesAreFetchedListedAndDeletedAndTheLinkIsThePackageOfThisPlatform()
        {
            // These keys carry no method: the bundle path answers the GET and the first DELETE,
            // and the listing path answers with a one-item array.
            using var server = new StandInServer($$"""{"adminassetbundles/aab_1": {{Bundle}}, "adminassetbundles": [{{Bundle}}]}""");

            var bundle = await StandInServer.Call<ApiAdminAssetBundle>(done => ApiAdminAssetBundle.GetAdminAssetBundle("aab_1", done, _ => done(null)));
            var all = await StandInServer.Call<IEnumerable<ApiAdminAssetBundle>>(done =>
                ApiAdminAssetBundle.GetAllAdminAssetBundles(5, 0, "Hats", new List<string> { "a", "b" }, "usr_1", done, _ => done(null)));
            var deleted = await StandInServer.Call<string>(done => ApiAdminAssetBundle.RequestDeleteBundle("aab_1", () => done("deleted"), done));
            // Deleting the same id again is expected to reach the failure callback with the
            // server's "nothing here" text, checked in the tuple below.
            var gone = await StandInServer.Call<string>(done => ApiAdminAssetBundle.RequestDeleteBundle("aab_1", () => done("deleted"), done));

            Assert.Equal("https://cdn.example/hats.win", bundle.GetBundleLink().assetUrl);
            Assert.Equal("Hats", Assert.Single(all).name);
            Assert.Equal(("deleted", "DELETE /adminassetbundles/aab_1: nothing here"), (deleted, gone));
            // The list query keeps the order n, offset, name, authorId and sends each tag as its
            // own tags= pair rather than joining them.
            Assert.Equal(new[]
            {
                "GET adminassetbundles/aab_1", "GET adminassetbundles?n=5&offset=0&name=Hats&authorId=usr_1&tags=a&tags=b",
                "DELETE adminassetbundles/aab_1", "DELETE adminassetbundles/aab_1"
            }, server.Requests.Select(Line));
            // LinuxPlayer maps to StandaloneWindows, both Apple players to iOS, and an undefined
            // value such as 999 to "unknown".
            Assert.Equal(new[] { "StandaloneWindows", "iOS", "iOS", "Android", "unknown" }, new[]
            {
                RuntimePlatform.LinuxPlayer, RuntimePlatform.IPhonePlayer, RuntimePlatform.VisionOS, RuntimePlatform.Android, (RuntimePlatform)999
            }.Select(ApiAdminAssetBundle.GetPlatformString));
            // For the same URL, cache ids are expected to differ when assetVersion differs, and a
            // null URL gives an empty id rather than an exception.
            var package = new ApiAdminAssetBundleFile { assetVersion = 1 };
            Assert.NotEqual(package.GetCacheId("https://cdn.example/x"), new ApiAdminAssetBundleFile { assetVersion = 2 }.GetCacheId("https://cdn.example/x"));
            Assert.Equal("", package.GetCacheId(null));
        }

        [Fact]
        public void PalettesAreSavedIntoTheStoreFetchedFromItAndCopiedWhole()
        {
            var palette = new APIUIColorPalette { name = "Dusk", highlights = "#112233", text = "#ffffff" };
            IEnumerable<APIUIColorPalette> fetched = null;
            bool setCurrent = false;
            APIUIColorPalette saved = null;

            // The first Save assigns a "pal_" id and hands the same instance to the callback; the
            // second Save, without a callback, must keep that id.
            APIUIColorPalette.Save(palette, p => saved = p);
            var id = palette.id;
            APIUIColorPalette.Save(palette);
            // Fetch is expected to return the stored instance itself, hence Assert.Same rather
            // than a field comparison.
            APIUIColorPalette.Fetch(list => fetched = list);
            APIUIColorPalette.SetCurrent(id, () => setCurrent = true);
            var copy = new APIUIColorPalette();
            // Update copies the id along with name and colours, as the final tuple checks.
            copy.Update(palette);

            Assert.StartsWith("pal_", id);
            Assert.Equal(id, palette.id);
            Assert.Same(palette, saved);
            Assert.Same(palette, Assert.Single(fetched, p => p.id == id));
            Assert.True(setCurrent);
            Assert.Equal((id, "Dusk", "#112233", "#ffffff"), (copy.id, copy.name, copy.highlights, copy.text));
        }
    }
}
