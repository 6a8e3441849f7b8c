using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Db;
using ProtectorNet.Db.VMS;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Storage.Snapshots;
using Backend.Tests.WebServer;

namespace Backend.Tests.Storage
{
    /// <summary>
    /// The snapshot space manager of the web server keeps the notification snapshots within the
    /// customer's snapshot space limit by purging the oldest, rows and files.
    /// </summary>
    // The web server's start loads the status metadata cache, which loads once per process.
    [Collection("Status metadata")]
    public class SnapshotQuotaTests
    {
        [Fact]
        public async Task TheOldestSnapshotsArePurgedToMakeRoom()
        {
            using var server = new TestWebServer();
            var storage = server.Services.GetRequiredService<ISnapshotStorage>();
            using var db = await server.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            db!.Customers.Add(new Customer { Name = "Northwind", ServerAddress = "127.0.0.1", SnapshotSpaceLimit = 250 });
            var start = DateTime.UtcNow.AddHours(-3);
            var snapshots = Enumerable.Range(0, 3)
                .Select(i => new CameraSnapshot { NotificationId = Guid.NewGuid(), Size = 100, Time = start.AddHours(i) }).ToList();
            db.CameraSnapshots.AddRange(snapshots);
            await db.SaveChangesAsync();
            var keys = snapshots.Select(e => SnapshotKey.ForNotificationCamera(e.NotificationId, e.CameraId)).ToList();
            foreach (var key in keys)
                await storage.SaveAsync(Guid.Empty, key, new byte[100]);

            // 300 stored and 100 coming, against 250: the two oldest go.
            await server.Services.GetRequiredService<SnapshotSpaceManager>().EnforceQuotaAsync(db, Guid.Empty, 100);

            Assert.Equal([snapshots[2].Id], await db.CameraSnapshots.Select(e => e.Id).ToListAsync());
            Assert.Null(await storage.ReadAsync(Guid.Empty, keys[0]));
            Assert.Null(await storage.ReadAsync(Guid.Empty, keys[1]));
            Assert.NotNull(await storage.ReadAsync(Guid.Empty, keys[2]));
            await storage.DeleteAsync(Guid.Empty, keys[2]);
        }
    }
}
