using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Db.VMS;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.Storage.Snapshots;
using ProtectorNet.Stubs.HikvisionStandIn;
using Backend.Tests.Reports;
using Backend.Tests.Status;

namespace Backend.Tests.Notifications;

// The camera sink (032): a live-camera rule added at /api/LiveCameraRules tags a door-forced notification "snapshot"; the sink takes the snapshot of
// the camera linked to the door (a Hikvision recorder, the ISAPI stand-in) and, as the database sink stores the
// notification, keeps it in the snapshot storage with its CameraSnapshot row.
[Collection("Status metadata")]
public class CameraSinkTests
{
    [Fact]
    public async Task A_door_forced_notification_tagged_snapshot_stores_the_linked_cameras_snapshot()
    {
        // Declared before the web server, so it is disposed after it; its user name and password
        // are the ones the integrator below uses.
        using var recorder = new StandInRecorder(0, "admin", "secret", "Lobby");
        await using var web = new SignedInWebServer();
        var services = web.Factory.Services;
        // Seed hands back an open context; the using block below disposes it once the camera and
        // the rule are saved.
        var (db, _, partition, door) = await ReportGeneratorTests.Seed(services);
        Camera camera;
        using (db)
        {
            camera = new ThirdPartyCamera
            {
                Name = "Lobby", SourceId = "1", Enable = true, Partition = partition,
                CameraIntegrator = new ThirdPartyCameraIntegrator
                {
                    Name = "Recorder", IntegratorType = CameraIntegratorType.Hikvision, Address = recorder.Address, Username = "admin",
                    Password = Convert.ToBase64String("secret"u8.ToArray()), TimeZone = "UTC", Partition = partition,
                },
            };
            // The primary association links the camera to the door. The database-sink rule gets
            // the notification stored, and the snapshot row refers to it by NotificationId.
            db.AddRange(camera, new CameraAssociation { Camera = camera, DoorId = door.Id, IsPrimary = true },
                new NotificationRule
                {
                    CustomerId = partition.CustomerId, PartitionId = partition.Id, DestinationSinkId = "database", Accept = true,
                    Expression = "STATE=FORCED_OPEN", NotificationTypesCSV = StateIds.DOOR_CONTACT_STATE,
                });
            await db.SaveChangesAsync();
        }
        // Only notification rules are loaded here; the live-camera rule is added through the API
        // next.
        await services.GetRequiredService<RuleLoader>().LoadRules(Guid.Empty, services.GetRequiredService<IRuleManager>());
        using var client = web.Factory.CreateClient();
        client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
        var rule = await client.PostAsync("/api/LiveCameraRules", new StringContent($"{{\"PartitionId\":{partition.Id},\"Type\":\"Snapshot\"," +
            $"\"Expression\":\"STATE=FORCED_OPEN\",\"NotificationTypesCSV\":\"{StateIds.DOOR_CONTACT_STATE}\"}}", System.Text.Encoding.UTF8, "application/json"));
        Assert.True(rule.IsSuccessStatusCode, await rule.Content.ReadAsStringAsync());

        // One instant serves as both UTC and local time and, formatted to milliseconds, as the
        // camera entry's time.
        var at = DateTime.UtcNow;
        // The camera entry names the door as its device, and the sink uses it to find the camera
        // linked to that door.
        var notification = (StoredNotification)new CreateNotificationContext(partition.CustomerId, partition.Id, at, at, StateIds.DOOR_CONTACT_STATE)
            .WithStateVal("forced_open").AddDoor(door).AddCamera(new CameraDeviceReturn { DeviceType = "Door", DeviceId = door.Id }, at.ToString("yyyy-MM-ddTHH:mm:ss.fff"))
            .Finalize();
        await services.GetRequiredService<INotificationProcessor>().Process(Guid.Empty, notification);

        CameraSnapshot? stored = null;
        // Polls every 200 ms and fails after 60 seconds. Each round opens a fresh context with
        // AsNoTracking, so it reads rows the sink wrote since the last try.
        for (var waited = 0; stored == null; waited += 200, await Task.Delay(200))
        {
            Assert.True(waited < 60_000, "no snapshot was stored");
            using var reread = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            stored = await reread!.CameraSnapshots.AsNoTracking().SingleOrDefaultAsync(e => e.NotificationId == notification.UniqueId);
        }
        var png = StandInRecorder.Png(16, 16, 70, 205, 128);
        Assert.Equal((camera.Id, png.Length), (stored.CameraId!.Value, stored.Size));
        // The storage key is built from the notification's UniqueId and the camera's id.
        Assert.Equal(png, await services.GetRequiredService<ISnapshotStorage>().ReadAsync(Guid.Empty, SnapshotKey.ForNotificationCamera(notification.UniqueId, camera.Id)));
    }
}
