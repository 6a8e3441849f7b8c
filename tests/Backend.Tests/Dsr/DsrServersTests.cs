using System.Net;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Stubs.DsrStandIn;
using Backend.Tests.Status;
using Backend.Tests.WebServer;
using AC = ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;

namespace Backend.Tests.Dsr
{
    /// <summary>
    /// The web server's ASSA ABLOY DSR link (/api/dsr, 071) against the DSR stand-in with two access points.
    /// </summary>
    public class DsrServersTests
    {
        /// <summary>
        /// Wraps a hand-written JSON string as a UTF-8 body with the application/json content type,
        /// so the server reads the request as JSON.
        /// </summary>
        private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

        [Fact]
        public async Task ADsrIsAddedAndRegistersTheCallbackItsLocksetImportWaitsForTheLicenceAndADoorTimeZoneIsPushedToIt()
        {
            // Two access points, each given as a serial number and an access point type. The first
            // one's id is used below to import a door.
            var standIn = new StandInDsr(new[] { ("0000A1", "SxPx_Batteries"), ("0000A2", "SxPx_Batteries") }, TextWriter.Null);
            await using var dsrServer = await StandInHost.StartAsync(standIn, "http://127.0.0.1:11273");
            await using var web = new SignedInWebServer();
            int partitionId, siteId;
            // The context is disposed before any request is made, so the seeded rows are committed
            // when the server reads them.
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                // The customer goes on the trial licence, whose lockset allowance makes the door
                // import below fail.
                var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
                var partition = new Partition("Partition") { Customer = customer };
                var site = new Site("Site", null, "UTC") { Customer = customer, Partition = partition };
                // Adding the site also adds its customer and partition, because EF Core adds the
                // entities reachable from its navigation properties.
                db.Sites.Add(site);
                db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                // The partition and site ids exist only after the save, so the tuple below reads
                // them afterwards.
                await db.SaveChangesAsync();
                (partitionId, siteId) = (partition.Id, site.Id);
            }
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var added = await client.PostAsync("/api/dsr/adddsr", Json(
                $"{{\"DSRAddress\":\"127.0.0.1\",\"DSRPort\":11273,\"Name\":\"DSR\",\"PartitionId\":{partitionId},\"SiteId\":{siteId},\"IsHttp\":true}}"));
            // The response body is the assertion message, so a refusal shows the server's reason.
            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            // Single also proves that the add stored exactly one DSR row.
            int dsrId;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                dsrId = db.AssaDSR.Single().Id;
            // The system overview lists the DSR as a panel, though no registered panel model names its "Assa-Lockset".
            Assert.Contains("\"type\":\"Panel\",\"name\":\"DSR\"", await (await client.GetAsync("/api/system/overview")).Content.ReadAsStringAsync());

            // This is checked without polling, so the callback is registered before the add
            // returns. The registered address is the web server's own callback endpoint, not the
            // DSR's.
            Assert.Equal(new[] { "https://127.0.0.1:11001/api/dsr/callback" }, standIn.Callbacks);

            // The first access point is serial 0000A1, which matches the SerialNumber in the
            // import body.
            var first = standIn.AccessPoints[0];
            var imported = await client.PostAsync("/api/dsr/addDoor", Json(
                $"{{\"Name\":\"Front door\",\"SerialNumber\":\"0000A1\",\"AccessPointId\":\"{first.id}\",\"DSRId\":{dsrId},\"PartitionId\":{partitionId},\"SiteId\":{siteId},\"AccessPointType\":\"SxPx_Batteries\"}}"));
            // The trial licence holds no locksets, so importing one as a door is refused (the licence stays in force).
            Assert.Equal(HttpStatusCode.BadRequest, imported.StatusCode);
            Assert.Contains("License does not allow the installation of additional locksets", await imported.Content.ReadAsStringAsync());

            // Times are minutes since midnight, so 0 to 1439 is the whole day and 480 to 1019 is
            // 08:00 to 16:59. The mode goes out as its integer value.
            string Span(int day, int start, int stop, DoorTimeZoneMode mode) => $"{{\"DayOfWeek\":{day},\"StartTime\":{start},\"StopTime\":{stop},\"Mode\":{(int)mode}}}";
            // Days 0 and 6 get one all-day lockdown span. Days 1 to 5 get lockdown, card,
            // lockdown. That makes 2 + 5 × 3 = 17 spans in all.
            var spans = string.Join(",", Enumerable.Range(0, 7).SelectMany(day => day is 0 or 6
                ? new[] { Span(day, 0, 1439, DoorTimeZoneMode.Lockdown) }
                : new[] { Span(day, 0, 479, DoorTimeZoneMode.Lockdown), Span(day, 480, 1019, DoorTimeZoneMode.Card), Span(day, 1020, 1439, DoorTimeZoneMode.Lockdown) }));
            // The time zone is posted for the one seeded partition, the partition the DSR was
            // added under.
            var pushed = await client.PostAsync("/api/DoorTimeZones", Json($"{{\"PartitionIds\":[{partitionId}],\"Name\":\"Office hours\",\"TimeSpans\":[{spans}]}}"));
            // An OK here only means the request was accepted. The push to the DSR happens
            // afterwards, which is why the wait below polls for a Schedule, up to 300 × 200 ms =
            // 60 s.
            Assert.True(pushed.StatusCode == HttpStatusCode.OK, await pushed.Content.ReadAsStringAsync());
            // The time zones controller hands the push on without waiting for it.
            for (var i = 0; i < 300 && !standIn.Entities.OfType<AC.Schedule>().Any(); i++) await Task.Delay(200);
            var card = Assert.Single(standIn.Entities.OfType<AC.DayPeriod>(), p => p.timePeriods.Any(t => t.start.hour == 8 && t.end.hour == 16));
            // All five weekdays share that one card period, since their card spans are identical.
            Assert.Equal(5, card.weekDays.Length);
            // The pushed schedule refers to the card period by its id.
            Assert.Contains(standIn.Entities.OfType<AC.Schedule>(), s => s.dayPeriodIds.Contains(card.id));
        }

        [Fact]
        public async Task At_start_the_web_server_connects_its_stored_DSR_and_asks_it_to_call_back()
        {
            // The port is separate from the first test's, and the DSR row below must name the same
            // port.
            var standIn = new StandInDsr(new[] { ("0000A1", "SxPx_Batteries") }, TextWriter.Null);
            await using var dsrServer = await StandInHost.StartAsync(standIn, "http://127.0.0.1:11274");
            // This first server only creates the database and seeds it. It is not expected to
            // contact the DSR.
            using var first = new TestWebServer();
            using (var db = await first.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = SignedInWebServer.InTrial(first.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1" });
                var partition = new Partition("Partition") { Customer = customer };
                // The DSR is stored through the Panels set, so an AssaDSR is a panel row. Its site
                // is built inline with the same customer and partition.
                db.Panels.Add(new AssaDSR { Name = "DSR", DSRAddress = "127.0.0.1", DSRPort = 11274, IsHttp = true, PanelMacAddress = "127.0.0.1",
                    PanelModel = "Assa-Lockset", Installed = true, Customer = customer, Partition = partition, Site = new Site("Site", null, "UTC") { Customer = customer, Partition = partition } });
                await db.SaveChangesAsync();
            }
            // Seeding the database contacts nothing, so no callback is registered yet.
            Assert.Empty(standIn.Callbacks);

            // The next start (LoadDSRConnections) connects the stored DSR and registers the callback, without waiting for the call.
            using var restarted = new TestWebServer(first.Database);
            // Reading Services builds the second host on the same database, so its start-up runs
            // without any request being made.
            _ = restarted.Services;
            // Polls up to 300 × 200 ms = 60 s, because start-up does not wait for the registration
            // call.
            for (var i = 0; i < 300 && standIn.Callbacks.Count == 0; i++) await Task.Delay(200);

            // Exactly one callback, the server's own endpoint, shows the stored DSR was connected
            // once.
            Assert.Equal(new[] { "https://127.0.0.1:11001/api/dsr/callback" }, standIn.Callbacks);
        }

        // A disabled user who is no handicap opener: pushing the extended flag leaves the DSR's disabled flag in place.
        [Fact]
        public async Task Pushing_the_extended_flag_keeps_a_disabled_users_disabled_flag_on_the_DSR()
        {
            var standIn = new StandInDsr(new[] { ("0000A1", "SxPx_Batteries") }, TextWriter.Null);
            await using var dsrServer = await StandInHost.StartAsync(standIn, "http://127.0.0.1:11276");
            var remoteId = ((AC.addUserResponse)standIn.Handle(new AC.addUser { user = new AC.User { userFlags = new[] { AC.UserFlag.USER_DISABLED } } })).@return;
            // This server creates and seeds the database. The push is made from the restarted
            // server, which has loaded the DSR connection.
            using var first = new TestWebServer();
            User user;
            using (var db = await first.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = SignedInWebServer.InTrial(first.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1" });
                var partition = new Partition("Partition") { Customer = customer };
                var dsr = new AssaDSR { Name = "DSR", DSRAddress = "127.0.0.1", DSRPort = 11276, IsHttp = true, PanelMacAddress = "127.0.0.1",
                    PanelModel = "Assa-Lockset", Installed = true, Customer = customer, Partition = partition, Site = new Site("Site", null, "UTC") { Customer = customer, Partition = partition } };
                // The user is disabled locally as well, and has a security level of its own
                // customer.
                user = new User(0, "Bob", "Stone") { Customer = customer, Disabled = true, SecurityLevel = new SecurityLevel { Name = "Normal", Customer = customer } };
                user.Partitions.Add(new UserPartitions { User = user, Partition = partition });
                // AddRange also adds the site, partition and customer reachable from the DSR and
                // the user.
                db.AddRange(dsr, user);
                // Saved before the link row is made, because the link needs the generated user and
                // DSR ids.
                await db.SaveChangesAsync();
                db.OdysseyDSRLink.Add(new OdysseyDSRLink { SourceId = user.Id, SourceType = DSRSourceType.User, PanelId = dsr.Id, DSRDestId = remoteId });
                await db.SaveChangesAsync();
            }
            using var restarted = new TestWebServer(first.Database);
            _ = restarted.Services;
            // Waiting for the callback means the restarted server has connected the stored DSR
            // before the push is made.
            for (var i = 0; i < 300 && standIn.Callbacks.Count == 0; i++) await Task.Delay(200);

            // The push is made for tenant Guid.Empty and must report success.
            Assert.True(await restarted.Services.GetRequiredService<IOdysseyDSRLink>().AddUserAsExtended(Guid.Empty, user));

            // Single proves the push updated the existing remote user rather than adding a second
            // one. A null flag array is read as no flags, which fails the check.
            Assert.Contains(AC.UserFlag.USER_DISABLED, standIn.Entities.OfType<AC.User>().Single().userFlags ?? Array.Empty<AC.UserFlag>());
        }

        [Fact]
        public async Task A_DSR_at_a_closed_port_shows_its_connection_error_on_its_access_points()
        {
            // No StandInDsr is started in this test, so nothing listens at the DSR's port.
            await using var web = new SignedInWebServer();
            int partitionId, siteId;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1" });
                // The partition is created inline with the site. Its id is read from the site's
                // PartitionId after the save.
                var site = new Site("Site", null, "UTC") { Customer = customer, Partition = new Partition("Partition") { Customer = customer } };
                db.Sites.Add(site);
                db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                await db.SaveChangesAsync();
                (partitionId, siteId) = (site.PartitionId, site.Id);
            }
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            // Nothing probes the DSR when it is added: the add is accepted and the connection fails when it is used.
            var added = await client.PostAsync("/api/dsr/adddsr", Json(
                $"{{\"DSRAddress\":\"127.0.0.2\",\"DSRPort\":11275,\"Name\":\"Closed\",\"PartitionId\":{partitionId},\"SiteId\":{siteId},\"IsHttp\":true}}"));
            // The add is accepted even though the DSR cannot be reached.
            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            // Single also proves that exactly one DSR row was stored.
            int dsrId;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                dsrId = db.AssaDSR.Single().Id;

            // Listing the DSR's access points is the first call that uses the connection.
            var accessPoints = await client.GetAsync($"/api/accesspoints/{dsrId}/dsr");

            // The failed connection comes back as 400, with the socket error's text in the body.
            Assert.Equal(HttpStatusCode.BadRequest, accessPoints.StatusCode);
            Assert.Contains("Connection refused", await accessPoints.Content.ReadAsStringAsync());

            // A new address moves the live connection from the old address to the new one.
            var moved = await client.PutAsync($"/api/dsr/editdsr/{dsrId}", Json("{\"Properties\":[{\"Name\":\"DSRAddress\",\"Value\":\"127.0.0.3\"}]}"));
            // The edit body is a list of property name and value pairs, and only DSRAddress is
            // changed.
            Assert.True(moved.StatusCode == HttpStatusCode.OK, await moved.Content.ReadAsStringAsync());
            // Assert.Equal on a one-element sequence proves that the tenant's sessions hold
            // exactly one connection, at the new address. The old address is gone.
            Assert.Equal(new[] { "127.0.0.3" }, web.Factory.Services.GetRequiredService<IDSRSessionStore>().GetSessionsByTenant(Guid.Empty)
                .SelectMany(s => s.Connections).Select(c => c.ServerAddress));
        }
    }
}
