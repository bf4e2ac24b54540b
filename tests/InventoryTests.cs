/*
 * Exercises the inventory calls of ApiInventoryItem, ApiInventoryBundleDrop and
 * ApiInventoryJweToken against a StandInServer. The server is built from a JSON map whose keys are
 * a path, optionally prefixed by an HTTP method, and whose values are the canned replies. Each
 * test drives callback-style calls through Call, then checks both the parsed objects and
 * server.Requests, the recorded method, path, query and body of every request in order, so the
 * assertions fix the exact URL and body each call produces. Membership in the StandInServer
 * collection keeps these tests from running in parallel with the other classes that share the
 * server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Security.Tests.Support;
using VRC.Core;
using Xunit;
using static BestHTTP.JSON.Json;

namespace Security.Tests
{
    /// <summary>
    /// Inventory against the stand-in server: items, templates, equipping, share tokens and
    /// bundle drops.
    /// </summary>
    [Collection(StandInServer.Collection)]
    public class InventoryTests
    {
        /// <summary>
        /// Emoji item reused as the reply for several endpoints; its flags make Consumable and
        /// Equippable true, and its metadata is checked field by field once it is parsed as
        /// APIEmoji.
        /// </summary>
        const string Item = """
            {"id": "inv_1", "name": "Hat", "itemType": "emoji", "holderId": "usr_1", "flags": ["consumable", "equippable"],
             "equipSlots": ["hat"], "isArchived": false, "metadata": {"fileId": "file_1", "animationStyle": "bats", "frames": 4}}
            """;

        /// <summary>
        /// A page and one more of templates.
        /// </summary>
        static readonly string Templates = "[" + string.Join(", ", Enumerable.Range(1, 101).Select(i => $"{{\"id\": \"tmpl_{i}\"}}")) + "]";

        /// <summary>
        /// Turns a callback API into an awaitable value: send receives a done delegate, and the
        /// task completes with whatever is passed to it. Tests route the outcome they do not expect
        /// to done(null) or to done with the error text, so a wrong outcome fails an assertion.
        /// </summary>
        static async Task<T> Call<T>(Action<Action<T>> send) => await StandInServer.Call(send);

        [Fact]
        public async Task ItemsAreListedWithTheirFiltersAndFetchedWithTheMetadataOfTheirType()
        {
            using var server = new StandInServer($$"""{"inventory": {"data": [{{Item}}], "totalCount": 12}, "inventory/inv_1": {{Item}}, "user/usr_2/inventory": {"data": [], "totalCount": 0} }""");

            // Null and empty filters add nothing to the query: only types, flags and notTypes
            // appear in the expected path, next to n=5, offset=10 and the two sort enums written
            // in lower case.
            var page = await Call<ApiInventoryItemContainer>(done => ApiInventoryItem.FetchList(done, _ => done(null), new[] { "sticker", "emoji" },
                new[] { "consumable" }, null, new[] { "bundle" }, null, new string[0], 5, 10, null, ApiInventoryItem.SortHeading.Order,
                ApiInventoryItem.SortOrder.Oldest, true));
            var item = await Call<ApiInventoryItem>(done => ApiInventoryItem.Fetch("inv_1", done, _ => done(null)));
            // With only userId given, the path moves under user/usr_2 and the defaults n=10,
            // offset=0 and order=newest are sent.
            var theirs = await Call<ApiInventoryItemContainer>(done => ApiInventoryItem.FetchList(done, _ => done(null), userId: "usr_2"));

            Assert.Equal((12, "inv_1"), (page.totalCount, Assert.Single(page.data).id));
            Assert.Empty(theirs.data);
            // The metadata class follows itemType: "emoji" yields APIEmoji here, while the
            // "sticker" reply in the next test yields APISticker.
            var emoji = Assert.IsType<APIEmoji>(item.metadata);
            Assert.Equal(("file_1", "bats", 4), (emoji.fileId, emoji.animationStyle, emoji.frames));
            Assert.Equal((true, true, false), (item.Consumable, item.Equippable, item.Archiveable));
            // The query is unescaped before comparing so the comma-joined lists read literally;
            // the expected strings also fix the order of the parameters.
            Assert.Equal(new[] { "inventory?n=5&offset=10&sort=order&order=oldest&types=sticker,emoji&flags=consumable&notTypes=bundle", "inventory/inv_1",
                "user/usr_2/inventory?n=10&offset=0&order=newest" },
                server.Requests.Select(r => r.Path + Uri.UnescapeDataString(r.Query)));
        }

        [Fact]
        public async Task ItemChangesArePutAndTheServerCopyIsHandedBack()
        {
            using var server = new StandInServer("""
                {"PUT inventory/inv_1": {"id": "inv_1", "isArchived": true, "isSeen": true, "userAttributes": {"colour": "red"}},
                 "PUT inventory/inv_1/consume": {"id": "inv_1", "itemType": "sticker", "metadata": {"fileId": "file_2"}}}
                """);
            // Local item carrying the attribute that SaveUserAttributes must send.
            var item = new ApiInventoryItem { id = "inv_1", userAttributes = new Dictionary<string, object> { ["colour"] = "red" } };

            // The reply is a separate object: the returned copy is archived while the local item
            // stays unarchived.
            var archived = await Call<ApiInventoryItem>(done => item.SetIsArchived(true, done, _ => done(null)));
            await Call<ApiInventoryItem>(done => item.SetIsSeen(true, done, _ => done(null)));
            // Third request; its body holds userAttributes as a JSON-encoded string rather than a
            // nested object, which the assertion on Requests[2] decodes.
            var saved = await Call<ApiInventoryItem>(done => item.SaveUserAttributes(done, _ => done(null)));
            // Both Consume overloads PUT an empty object to .../consume; the generic one parses
            // the reply, while the other reports success only through a parameterless callback.
            var consumed = await Call<ApiInventoryItem>(done => item.Consume<ApiInventoryItem>(done, _ => done(null)));
            var consumedToo = await Call<string>(done => item.Consume(() => done("consumed"), done));

            Assert.True(archived.isArchived);
            Assert.False(item.isArchived);
            Assert.Equal("red", saved.userAttributes["colour"]);
            Assert.Equal("{\"colour\":\"red\"}", Decode(server.Requests[2].Body).Object["userAttributes"].String);
            Assert.Equal("file_2", Assert.IsType<APISticker>(consumed.metadata).fileId);
            Assert.Equal("consumed", consumedToo);
            // GetAttributes on a bare item is empty, and with defaultAttributes set it returns
            // them, keeping a null value under its key.
            Assert.Empty(new ApiInventoryItem().GetAttributes());
            Assert.Equal(new Dictionary<string, object> { ["size"] = null },
                new ApiInventoryItem { defaultAttributes = new() { ["size"] = null } }.GetAttributes());
            // The userAttributes body is blanked in this projection because its encoding is
            // asserted above, and TrimEnd drops the trailing space left by an empty body.
            Assert.Equal(new[]
            {
                """PUT inventory/inv_1 {"isArchived":true}""", """PUT inventory/inv_1 {"isSeen":true}""",
                "PUT inventory/inv_1", "PUT inventory/inv_1/consume {}", "PUT inventory/inv_1/consume {}"
            }, server.Requests.Select(r => $"{r.Method} {r.Path} {(r.Body.Contains("userAttributes") ? "" : r.Body)}".TrimEnd()));
        }

        [Fact]
        public async Task ItemIsEquippedOnlyInASlotItListsAndSlotsAreClearedAndRead()
        {
            // The unprefixed "inventory/hat/equip" key answers the DELETE sent by ClearEquipSlot,
            // and "inventory" supplies the list that FetchEquipped reads.
            using var server = new StandInServer($$"""
                {"PUT inventory/inv_1/equip": {"id": "inv_1", "equipSlot": "hat", "flags": ["equippable"], "equipSlots": ["hat"]},
                 "inventory/hat/equip": {}, "inventory": {"data": [{{Item}}], "totalCount": 1} }
                """);
            var item = new ApiInventoryItem { id = "inv_1", flags = new List<string> { "equippable" }, equipSlots = new List<string> { "hat" } };

            // "shoes" is not in equipSlots, so Equip reports the error without sending anything;
            // the recorded requests start with the equip for "hat".
            var refused = await Call<string>(done => item.Equip("shoes", _ => done(null), done));
            // The reply's equipSlot of "hat" makes Equipped true on the returned copy.
            var equipped = await Call<ApiInventoryItem>(done => item.Equip("hat", done, _ => done(null)));
            var cleared = await Call<string>(done => ApiInventoryItem.ClearEquipSlot("hat", () => done("cleared"), done));
            var worn = await Call<List<ApiInventoryItem>>(done => ApiInventoryItem.FetchEquipped("usr_1", "hat", done, _ => done(null)));

            Assert.Equal("Item inv_1 cannot be equipped in slot shoes.", refused);
            Assert.True(equipped.Equipped);
            Assert.Equal("cleared", cleared);
            Assert.Equal("inv_1", Assert.Single(worn).id);
            // No TrimEnd here, so requests without a body keep a trailing space in the expected
            // strings.
            Assert.Equal(new[] { """PUT inventory/inv_1/equip {"equipSlot":"hat"}""", "DELETE inventory/hat/equip ", "GET inventory?holderId=usr_1&equipSlot=hat " },
                server.Requests.Select(r => $"{r.Method} {r.Path}{r.Query} {r.Body}"));
        }

        [Fact]
        public async Task TemplatesUserItemsAndActiveDropsAreFetched()
        {
            using var server = new StandInServer($$"""
                {"inventory/template/tmpl_1": {"id": "tmpl_1", "name": "Cap"}, "inventory/template": {{Templates}},
                 "user/usr_2/inventory/inv_9": {{Item}},
                 "inventory/drops": [{"id": "drop_1", "name": "Spring", "templateIds": ["tmpl_1"], "notificationDetails": {"title": "New!"} }]}
                """);

            var template = await Call<ApiInventoryItem>(done => ApiInventoryItem.FetchInventoryTemplate("tmpl_1", done, _ => done(null)));
            // The async form sends its own request instead of reusing the first reply, which is
            // why tmpl_1 appears twice in the request list.
            var again = await ApiInventoryItem.FetchInventoryTemplateAsync("tmpl_1");
            // An unknown template gets the server's 404, and the async form returns null rather
            // than throwing.
            var missing = await ApiInventoryItem.FetchInventoryTemplateAsync("tmpl_404");
            // Templates are paged 100 at a time: 101 entries need a first request at offset 0 and
            // a second at offset 100, and the result holds all 101 ids in order.
            var all = await Call<List<ApiInventoryItem>>(done => ApiInventoryItem.FetchAllTemplates(done, _ => done(null)));
            // holderId comes from the reply body, so it reads usr_1 although usr_2 was requested.
            var theirs = await Call<ApiInventoryItem>(done => ApiInventoryItem.FetchUserInventoryItem("usr_2", "inv_9", done, _ => done(null)));
            var drops = await Call<IEnumerable<ApiInventoryBundleDrop>>(done => ApiInventoryBundleDrop.FetchCurrentlyActiveBundleDrops(done, _ => done(null)));

            Assert.Equal(("Cap", "Cap"), (template.name, again.name));
            Assert.Null(missing);
            Assert.Equal(Enumerable.Range(1, 101).Select(i => $"tmpl_{i}"), all.Select(t => t.id));
            Assert.Equal("usr_1", theirs.holderId);
            var drop = Assert.Single(drops);
            Assert.Equal(("Spring", "New!"), (drop.name, drop.notificationDetails.title));
            Assert.Equal(new[]
            {
                "inventory/template/tmpl_1", "inventory/template/tmpl_1", "inventory/template/tmpl_404", "inventory/template?n=100&offset=0", "inventory/template?n=100&offset=100",
                "user/usr_2/inventory/inv_9", "inventory/drops?active=true"
            }, server.Requests.Select(r => r.Path + r.Query));
        }

        [Fact]
        public async Task TokensAreRequestedToSpawnShareAndCloneAndABadPedestalDurationIsRefused()
        {
            using var server = new StandInServer("""
                {"inventory/spawn": {"token": "jwe.spawn"}, "POST inventory/cloning/direct": {"token": "jwe.direct"},
                 "inventory/cloning/pedestal": {"token": "jwe.pedestal"}, "POST inventory/cloning/use": {"token": "jwe.clone"}}
                """);

            var spawn = await Call<ApiInventoryJweToken>(done => ApiInventoryJweToken.RequestSpawnToken("inv_1", done, _ => done(null)));
            // Direct sharing POSTs the item id with the user list, and success arrives through a
            // parameterless callback.
            var shared = await Call<string>(done => ApiInventoryJweToken.RequestDirectShareToken("inv_1", new List<string> { "usr_2", "usr_3" }, () => done("shared"), done));
            // A duration of 45 is refused before any request is made, with the error "Invalid
            // duration:45".
            var refused = await Call<string>(done => ApiInventoryJweToken.RequestPedestalShareToken("inv_1", 45, _ => done(null), done));
            // A duration of 0 is accepted and sent as duration=43200.
            var pedestal = await Call<ApiInventoryJweToken>(done => ApiInventoryJweToken.RequestPedestalShareToken("inv_1", 0, done, _ => done(null)));
            // RequestClone posts this token's own value to inventory/cloning/use.
            var cloned = await Call<string>(done => pedestal.RequestClone(() => done("cloned"), done));

            Assert.Equal(("jwe.spawn", "shared", "Invalid duration:45"), (spawn.token, shared, refused));
            Assert.Equal(("jwe.pedestal", "cloned"), (pedestal.token, cloned));
            Assert.Equal(new[]
            {
                "GET inventory/spawn?id=inv_1 ", """POST inventory/cloning/direct {"itemId":"inv_1","users":["usr_2","usr_3"]}""",
                "GET inventory/cloning/pedestal?itemId=inv_1&duration=43200 ", """POST inventory/cloning/use {"token":"jwe.pedestal"}"""
            }, server.Requests.Select(r => $"{r.Method} {r.Path}{r.Query} {r.Body}"));
        }
    }
}
