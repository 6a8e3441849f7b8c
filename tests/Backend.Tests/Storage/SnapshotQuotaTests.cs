/*
 * Checks the web server's snapshot space manager against the tenant database and the snapshot
 * storage together. Three 100-byte snapshots are saved both as rows and as stored files, under
 * keys made from their notification and camera. The customer's limit is lowered to 250 through the
 * customer API, and enforcement is run directly for 100 incoming bytes. The oldest rows and files
 * must be gone and the newest kept. Then an administrator holding only a camera-viewing privilege
 * on a partition must be refused the snapshot delete endpoint.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.VMS;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Storage.Snapshots;
using ProtectorNet.WebAPI;
using Backend.Tests.Status;

namespace Backend.Tests.Storage
{
    /// <summary>
    /// The snapshot space manager of the web server keeps the notification snapshots within the
    /// customer's snapshot space limit, set through the customer settings, by purging the oldest,
    /// rows and files.
    /// </summary>
    // The web server's start loads the status metadata cache, which loads once per process.
    [Collection("Status metadata")]
    public class SnapshotQuotaTests
    {
        [Fact]
        public async Task TheOldestSnapshotsArePurgedToMakeRoom()
        {
            await using var web = new SignedInWebServer();
            var services = web.Factory.Services;
            var storage = services.GetRequiredService<ISnapshotStorage>();
            using var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var customer = SignedInWebServer.InTrial(services, new Customer { Name = "Northwind", ServerAddress = "127.0.0.1", ServerPort = 11000, SnapshotSpaceLimit = 1_000_000 });
            db!.AddRange(customer, new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
            var start = DateTime.UtcNow.AddHours(-3);
            // Times run from three hours ago, one hour apart, so index 0 is the oldest and index 2
            // the newest.
            var snapshots = Enumerable.Range(0, 3)
                .Select(i => new CameraSnapshot { NotificationId = Guid.NewGuid(), Size = 100, Time = start.AddHours(i) }).ToList();
            db.CameraSnapshots.AddRange(snapshots);
            await db.SaveChangesAsync();
            var keys = snapshots.Select(e => SnapshotKey.ForNotificationCamera(e.NotificationId, e.CameraId)).ToList();
            foreach (var key in keys)
                await storage.SaveAsync(Guid.Empty, key, new byte[100]);
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var quota = await client.PutAsync($"/api/Customer/{customer.Id}", new StringContent(
                "{\"Properties\":[{\"Name\":\"SnapshotSpaceLimit\",\"Value\":250}]}", Encoding.UTF8, "application/json"));
            // The response body is the failure message, so a refused update shows why it was
            // refused.
            Assert.True(quota.StatusCode == HttpStatusCode.OK, await quota.Content.ReadAsStringAsync());
            // 300 stored and 100 coming, against 250: the two oldest go.
            using (var later = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                await services.GetRequiredService<SnapshotSpaceManager>().EnforceQuotaAsync(later!, Guid.Empty, 100);

            // Trace: 300 + 100 = 400 exceeds 250. Without the oldest, 200 + 100 = 300 still does.
            // Without the second, 100 + 100 = 200 fits, so one row remains.
            Assert.Equal([snapshots[2].Id], await db.CameraSnapshots.Select(e => e.Id).ToListAsync());
            Assert.Null(await storage.ReadAsync(Guid.Empty, keys[0]));
            Assert.Null(await storage.ReadAsync(Guid.Empty, keys[1]));
            Assert.NotNull(await storage.ReadAsync(Guid.Empty, keys[2]));
            // An administrator who may only view the camera systems purges none.
            var partition = new Partition("Main") { Customer = customer };
            var viewer = new Administrator("Vic", "Viewer", "viewer", "viewer@example.com", false) { Customer = customer, Language = "en-US" };
            db.AddRange(partition, viewer);
            await db.SaveChangesAsync();
            // The privilege names the partition by its Id, so it is added after the save that
            // stored the partition.
            db.Add(Privilege.PartitionAllow(Permissions.View_Camera_Systems, viewer, partition.Id));
            await db.SaveChangesAsync();
            using var scope = services.CreateScope();
            using var asViewer = web.Factory.CreateClient();
            // The viewer's session is built in a fresh service scope and turned into a cookie for
            // a second client.
            asViewer.DefaultRequestHeaders.Add("Cookie", web.CookieOf(await new DefaultHttpContext { RequestServices = scope.ServiceProvider }
                .BuildAdminSession(db, scope.ServiceProvider.GetRequiredService<IPrivilegeCache>(), Guid.Empty, viewer)));
            Assert.Equal(HttpStatusCode.Forbidden, (await asViewer.DeleteAsync("/api/Snapshots")).StatusCode);
            // The refused delete left the remaining row in place.
            Assert.Equal([snapshots[2].Id], await db.CameraSnapshots.Select(e => e.Id).ToListAsync());
            // The newest file is removed by hand, since the purge kept it.
            await storage.DeleteAsync(Guid.Empty, keys[2]);
        }
    }
}
