/*
 * Drives a signed-in in-process web server over HTTP, then reads the tenant database directly to
 * confirm what each request stored. Each test builds its own server and seeds a partition and site
 * through the helpers imported statically from PanelsTests (AddSite, Client, Json, TwoDoorPanel).
 * It then posts a two-door panel, so the doors and readers under test are the ones the server
 * generated. Tests that check the reconfiguration flag clear the change tracker for the partition
 * just before the request under test, so a pending change seen afterwards can only come from that
 * request.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.PanelChangeTracker;
using Backend.Tests.Status;
using static Backend.Tests.HardwareConfiguration.PanelsTests;

namespace Backend.Tests.HardwareConfiguration
{
    /// <summary>
    /// The web server's door controller (/api/Doors, /api/Readers) on a two-door panel added by its MAC address: its doors
    /// listed with their generated names, one renamed, deleted and added again with its reader, each change logged and
    /// flagged for the panel's reconfiguration.
    /// </summary>
    [Collection("Status metadata")]
    public class DoorsTests
    {
        /// <summary>
        /// Walks one door through edit, delete and re-add on the same port, then checks the
        /// database and the administrative activity log for all three changes.
        /// </summary>
        [Fact]
        public async Task ADoorIsRenamedDeletedAndAddedAgainWithItsReaderEachChangeFlagged()
        {
            // await using disposes the server when the test ends, so each test runs against its
            // own server.
            await using var web = new SignedInWebServer();
            var (partitionId, siteId) = await AddSite(web);
            using var client = Client(web);
            // The response status is not checked here, so a failed add shows up as an exception
            // while reading the id rather than as an assertion message.
            var panelId = (int)JObject.Parse(await (await client.PostAsync("/api/Panels", TwoDoorPanel(siteId, "0012F3000012"))).Content.ReadAsStringAsync())["id"]!;
            // Resolved from the server's own service provider, the same container its controllers
            // run in.
            var tracker = web.Factory.Services.GetRequiredService<IPanelChangeTracker>();

            var listed = await client.GetAsync($"/api/Panels/{panelId}/Doors");
            // Assert.True with the body as its message, rather than Assert.Equal on the status,
            // puts the server's error text into the failure output; the tests use this pattern
            // throughout.
            Assert.True(listed.StatusCode == HttpStatusCode.OK, await listed.Content.ReadAsStringAsync());
            var doors = JObject.Parse(await listed.Content.ReadAsStringAsync())["results"]!;
            // AutoAddDoors in the TwoDoorPanel body makes the server create the doors, so two are
            // listed although none was posted.
            Assert.Equal(2, doors.Count());
            // Ordering by indexOnPanel picks the port-0 door whatever order the list comes back
            // in; port 0 matters because a door is posted there again later.
            var doorId = (int)doors.OrderBy(a => (int)a["indexOnPanel"]!).First()["id"]!;

            // Cleared after the panel add, so the pending check after the delete reflects these
            // door requests and not the panel's creation.
            await tracker.ClearChanges(Guid.Empty, 1, partitionId);
            // The PUT body is a property patch: a list of Name/Value pairs, each naming one door
            // property to set.
            var renamed = await client.PutAsync($"/api/Doors/{doorId}", Json("{\"Properties\":[{\"Name\":\"Name\",\"Value\":\"Lobby door\"}]}"));
            Assert.True(renamed.StatusCode == HttpStatusCode.OK, await renamed.Content.ReadAsStringAsync());
            // A single-item GET wraps the door in result, whereas list replies use results.
            var found = JObject.Parse(await (await client.GetAsync($"/api/Doors/{doorId}")).Content.ReadAsStringAsync());
            Assert.Equal("Lobby door", (string)found["result"]!["name"]!);
            // A null holiday group leaves the door's group as it is and is no server error.
            var nullGroup = await client.PutAsync($"/api/Doors/{doorId}", Json("{\"Properties\":[{\"Name\":\"HolidayTimeZoneGroupId\",\"Value\":null}]}"));
            Assert.True(nullGroup.StatusCode == HttpStatusCode.OK, await nullGroup.Content.ReadAsStringAsync());

            // The delete keeps the row and sets DeletedOn, which is checked near the end.
            var deleted = await client.DeleteAsync($"/api/Doors/{doorId}");
            Assert.True(deleted.StatusCode == HttpStatusCode.OK, await deleted.Content.ReadAsStringAsync());
            Assert.True(await tracker.ChangesPending(Guid.Empty, partitionId));
            // Cleared again so the check after the re-add is not satisfied by the delete's flag.
            await tracker.ClearChanges(Guid.Empty, 1, partitionId);

            int timeZoneId, holidayGroupId;
            // Reads back the door time zone and holiday group that AddSite seeded; SingleAsync
            // fails if there is not exactly one of either.
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                (timeZoneId, holidayGroupId) = (await db!.DoorTimeZones.Select(a => a.Id).SingleAsync(), await db.HolidayDoorGroups.Select(a => a.Id).SingleAsync());
            // The two-door panel's ports are 0 and 1, so port index 2 does not exist on it.
            var beyond = await client.PostAsync("/api/Doors", Json(
                $"{{\"Name\":\"Port 3 door\",\"ParentPanelId\":{panelId},\"IndexOnPanel\":2,\"InsideReaderIndexOnPanel\":2,\"InsideReaderName\":\"Port 3 reader\"," +
                $"\"DoorTimeZoneId\":{timeZoneId},\"HolidayTimeZoneGroupId\":{holidayGroupId}}}"));
            // A port index past the panel's last port is a bad request rather than a new door.
            Assert.Equal(HttpStatusCode.BadRequest, beyond.StatusCode);
            // Port 0 was held by the deleted door; posting a door there again succeeds, so a door
            // with DeletedOn set does not keep its port, and the inside reader is created from the
            // same request.
            var added = await client.PostAsync("/api/Doors", Json(
                $"{{\"Name\":\"Lobby door\",\"ParentPanelId\":{panelId},\"IndexOnPanel\":0,\"InsideReaderIndexOnPanel\":0,\"InsideReaderName\":\"Lobby reader\"," +
                $"\"DoorTimeZoneId\":{timeZoneId},\"HolidayTimeZoneGroupId\":{holidayGroupId}}}"));

            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            var newId = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["id"]!;
            Assert.True(await tracker.ChangesPending(Guid.Empty, partitionId));
            // A fresh database handle opened after all the requests, so the reads see what the
            // server saved.
            using var after = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            // OfType<Door> narrows AllDoors to Door so that InsideReader can be included.
            var door = await after!.AllDoors.OfType<Door>().Include(a => a.InsideReader).SingleAsync(a => a.Id == newId);
            Assert.Equal("Lobby reader", door.InsideReader.Name);
            // SingleAsync finds the old id, so AllDoors still returns deleted doors, and this one
            // carries DeletedOn.
            Assert.NotNull((await after.AllDoors.SingleAsync(a => a.Id == doorId)).DeletedOn);
            // The new reader is reachable through /api/Readers by the id the database gave it.
            var reader = await client.GetAsync($"/api/Readers/{door.InsideReader.Id}");
            Assert.True(reader.StatusCode == HttpStatusCode.OK, await reader.Content.ReadAsStringAsync());
            // One check per change: Modified and Deleted on the old id, Added on the new one;
            // AnyAsync needs only one matching row, so extra matching rows do not fail it.
            foreach (var (id, type) in new[] { (doorId, ActivityType.Modified), (doorId, ActivityType.Deleted), (newId, ActivityType.Added) })
                Assert.True(await after.AdministrativeActivity.AnyAsync(a => a.TargetId == id && a.ActivityType == type), $"{type} of door {id} logged");
        }

        /// <summary>
        /// Reads the wiring of the port-1 door from DoorInfo; an id 100 past it, which no door of
        /// this fresh panel has, is expected to give 404.
        /// </summary>
        [Fact]
        public async Task ADoorsWiringListsItsPanelsStrikeRelaysAndItsOwnReaderPortAsFree()
        {
            await using var web = new SignedInWebServer();
            var (_, siteId) = await AddSite(web);
            using var client = Client(web);
            var panelId = (int)JObject.Parse(await (await client.PostAsync("/api/Panels", TwoDoorPanel(siteId, "0012F3000014"))).Content.ReadAsStringAsync())["id"]!;
            // Single fails if the panel has no door, or more than one, on port 1.
            var doorId = (int)JObject.Parse(await (await client.GetAsync($"/api/Panels/{panelId}/Doors")).Content.ReadAsStringAsync())["results"]!
                .Single(a => (int)a["indexOnPanel"]! == 1)["id"]!;

            var info = await client.GetAsync($"/api/Panels/{panelId}/DoorInfo/{doorId}");
            var unknown = await client.GetAsync($"/api/Panels/{panelId}/DoorInfo/{doorId + 100}");

            Assert.True(info.StatusCode == HttpStatusCode.OK, await info.Content.ReadAsStringAsync());
            var ports = JObject.Parse(await info.Content.ReadAsStringAsync());
            // The two-door panel's strike relays: relays 0 and 2 strike door 0, relay 1 door 1.
            Assert.Equal(new[] { 0, 0, 1 }, ports["doorPorts"]!.Select(a => (int)a));
            // The port of this door's own reader is listed as free for it, even though the door
            // holds that port.
            Assert.Equal(new[] { 1 }, ports["reader1Ports"]!.Select(a => (int)a));
            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        }

        /// <summary>
        /// A name and keypad change to the port-0 door's inside reader succeeds and is logged and
        /// flagged, while moving that reader to port 1, where the other door's reader sits, is
        /// refused.
        /// </summary>
        [Fact]
        public async Task ADoorsInsideReaderIsRenamedGivenItsKeypadLoggedAndFlaggedAndNotMovedOntoAnotherDoorsReaderPort()
        {
            await using var web = new SignedInWebServer();
            var (partitionId, siteId) = await AddSite(web);
            using var client = Client(web);
            var panelId = (int)JObject.Parse(await (await client.PostAsync("/api/Panels", TwoDoorPanel(siteId, "0012F3000015"))).Content.ReadAsStringAsync())["id"]!;
            var doorId = (int)JObject.Parse(await (await client.GetAsync($"/api/Panels/{panelId}/Doors")).Content.ReadAsStringAsync())["results"]!
                .Single(a => (int)a["indexOnPanel"]! == 0)["id"]!;
            var tracker = web.Factory.Services.GetRequiredService<IPanelChangeTracker>();
            // Cleared after the panel add, so the pending check after the edit reflects the reader
            // change.
            await tracker.ClearChanges(Guid.Empty, 1, partitionId);

            var renamed = await client.PutAsync($"/api/Doors/{doorId}/InsideReader", Json("{\"Properties\":[{\"Name\":\"Name\",\"Value\":\"Lobby in\"},{\"Name\":\"KeypadEnabled\",\"Value\":true}]}"));
            var moved = await client.PutAsync($"/api/Doors/{doorId}/InsideReader", Json("{\"Properties\":[{\"Name\":\"IndexOnPanel\",\"Value\":1}]}"));

            Assert.True(renamed.StatusCode == HttpStatusCode.OK, await renamed.Content.ReadAsStringAsync());
            Assert.True(await tracker.ChangesPending(Guid.Empty, partitionId));
            Assert.Equal(HttpStatusCode.BadRequest, moved.StatusCode);
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var reader = (await db!.AllDoors.OfType<Door>().Include(a => a.InsideReader).SingleAsync(a => a.Id == doorId)).InsideReader;
            // One tuple comparison checks name, keypad and index; index 0 shows the refused move
            // left the reader on its port.
            Assert.Equal(("Lobby in", true, 0), (reader.Name, reader.KeypadEnabled, reader.IndexOnPanel));
            // The activity is logged against the reader's id, not the door's.
            Assert.True(await db.AdministrativeActivity.AnyAsync(a => a.TargetId == reader.Id && a.ActivityType == ActivityType.Modified));
        }

        /// <summary>
        /// Lists readers three ways: every reader in the tenant, those of the panel, and those of
        /// the next id, which has no panel in this fresh server.
        /// </summary>
        [Fact]
        public async Task ThePanelsReadersAreListedAndOnlyItsOwnUnderThePanel()
        {
            await using var web = new SignedInWebServer();
            var (_, siteId) = await AddSite(web);
            using var client = Client(web);
            var panelId = (int)JObject.Parse(await (await client.PostAsync("/api/Panels", TwoDoorPanel(siteId, "0012F3000013"))).Content.ReadAsStringAsync())["id"]!;

            var all = await client.GetAsync("/api/Readers");
            var ofPanel = await client.GetAsync($"/api/Panels/{panelId}/Readers");
            var ofNone = await client.GetAsync($"/api/Panels/{panelId + 1}/Readers");

            Assert.True(all.StatusCode == HttpStatusCode.OK, await all.Content.ReadAsStringAsync());
            // With only this panel in the server, totalRecords of 2 means its two generated
            // readers are all there are.
            Assert.Equal(2, (int)JObject.Parse(await all.Content.ReadAsStringAsync())["totalRecords"]!);
            var listed = JObject.Parse(await ofPanel.Content.ReadAsStringAsync())["results"]!;
            // Indices are sorted before the comparison, so the list order is not assumed.
            Assert.Equal(new[] { 0, 1 }, listed.Select(a => (int)a["indexOnPanel"]!).OrderBy(a => a));
            Assert.All(listed, a => Assert.Equal(panelId, (int)a["parentPanelId"]!));
            // An id with no panel gives an empty list, not an error body.
            Assert.Equal(0, (int)JObject.Parse(await ofNone.Content.ReadAsStringAsync())["totalRecords"]!);
        }
    }
}
