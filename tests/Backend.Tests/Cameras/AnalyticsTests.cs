/*
 * Checks that a live-camera snapshot rule naming an analytics engine sends the camera's snapshot
 * to a simulated detection server and stores the objects it reports. The test seeds a partition
 * and door, then adds a recorder-backed camera linked to the door, a database notification rule
 * and the engine. It reloads the rules and posts the live-camera rule through the API. It then
 * processes one forced-open door notification and polls the database until snapshot metadata for
 * that notification appears.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Db.VMS;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.Stubs.DeepStackStandIn;
using ProtectorNet.Stubs.HikvisionStandIn;
using Backend.Tests.Reports;
using Backend.Tests.Status;

namespace Backend.Tests.Cameras;

// Camera analytics (024): a live-camera rule naming a DeepStack engine makes the camera sink's snapshot of the door's
// camera go to the engine (its stand-in), and the objects it reports are stored with the snapshot.
[Collection("Status metadata")]
public class AnalyticsTests
{
    [Fact]
    public async Task A_snapshot_of_a_rule_with_an_analytics_engine_gets_the_engines_objects()
    {
        // Simulated recorder with one camera, using the same credentials that are stored on the
        // integrator below.
        using var recorder = new StandInRecorder(0, "admin", "secret", "Lobby");
        // Detection server set up to report a "person" object.
        using var deepstack = new StandInDetectionServer(0, "person");
        await using var web = new SignedInWebServer();
        var services = web.Factory.Services;
        var (db, _, partition, door) = await ReportGeneratorTests.Seed(services);
        // The engine is declared outside the using block so that its id, assigned on save, is
        // still available for the API request after the context is gone.
        var engine = new AnalyticsEngine { Name = "DeepStack", Type = AnalyticsEngineType.Deepstack, Address = deepstack.Address };
        using (db)
        {
            // The integrator's password is stored base64-encoded, built here from the recorder's
            // password.
            var camera = new ThirdPartyCamera
            {
                Name = "Lobby", SourceId = "1", Enable = true, Partition = partition,
                CameraIntegrator = new ThirdPartyCameraIntegrator
                {
                    Name = "Recorder", IntegratorType = CameraIntegratorType.Hikvision, Address = recorder.Address, Username = "admin",
                    Password = Convert.ToBase64String("secret"u8.ToArray()), TimeZone = "UTC", Partition = partition,
                },
            };
            // Links the camera to the door as its primary camera, and adds a rule that accepts
            // forced-open door contact states into the database sink.
            db.AddRange(engine, camera, new CameraAssociation { Camera = camera, DoorId = door.Id, IsPrimary = true },
                new NotificationRule
                {
                    CustomerId = partition.CustomerId, PartitionId = partition.Id, DestinationSinkId = "database", Accept = true,
                    Expression = "STATE=FORCED_OPEN", NotificationTypesCSV = StateIds.DOOR_CONTACT_STATE,
                });
            await db.SaveChangesAsync();
        }
        // Rules are loaded explicitly after saving, so the new rule is active before any
        // notification is processed.
        await services.GetRequiredService<RuleLoader>().LoadRules(Guid.Empty, services.GetRequiredService<IRuleManager>());
        using var client = web.Factory.CreateClient();
        client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
        // The live-camera rule uses the same expression and notification type as the database
        // rule, and names the engine by its saved id.
        var rule = await client.PostAsync("/api/LiveCameraRules", new StringContent($"{{\"PartitionId\":{partition.Id},\"Type\":\"Snapshot\"," +
            $"\"Expression\":\"STATE=FORCED_OPEN\",\"NotificationTypesCSV\":\"{StateIds.DOOR_CONTACT_STATE}\",\"AnalyticsEngineId\":{engine.Id}}}",
            System.Text.Encoding.UTF8, "application/json"));
        Assert.True(rule.IsSuccessStatusCode, await rule.Content.ReadAsStringAsync());

        var at = DateTime.UtcNow;
        // A door contact notification with state forced_open, which matches both rule expressions,
        // plus a camera entry for the door timestamped to the millisecond.
        var notification = (StoredNotification)new CreateNotificationContext(partition.CustomerId, partition.Id, at, at, StateIds.DOOR_CONTACT_STATE)
            .WithStateVal("forced_open").AddDoor(door).AddCamera(new CameraDeviceReturn { DeviceType = "Door", DeviceId = door.Id }, at.ToString("yyyy-MM-ddTHH:mm:ss.fff"))
            .Finalize();
        // Snapshot and analysis complete asynchronously after processing, hence the poll below.
        await services.GetRequiredService<INotificationProcessor>().Process(Guid.Empty, notification);

        CameraSnapshotMetadata? found = null;
        // The delay sits in the loop's increment, so it runs only after a failed lookup; once 60 s
        // have passed the assert fails.
        for (var waited = 0; found == null; waited += 200, await Task.Delay(200))
        {
            Assert.True(waited < 60_000, "no detected object was stored");
            // A fresh context on each attempt, read with AsNoTracking, sees rows written since the
            // last try.
            using var reread = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            // Matches metadata through its snapshot to the notification's unique id;
            // SingleOrDefaultAsync also throws if more than one object was stored.
            found = await reread!.CameraSnapshotMetadata.AsNoTracking()
                .Where(e => reread.CameraSnapshots.Any(s => s.Id == e.SnapshotId && s.NotificationId == notification.UniqueId)).SingleOrDefaultAsync();
        }
        Assert.Equal(("person", 0.0, 0.0, 16.0, 16.0), (found.Label, found.Left, found.Top, found.Width, found.Height));
    }
}
