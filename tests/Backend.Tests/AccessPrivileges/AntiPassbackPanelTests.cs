using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;
using static Backend.Tests.DoorControllers.CommServerTests;
using static Backend.Tests.HardwareConfiguration.PanelsTests;

namespace Backend.Tests.AccessPrivileges
{
    /// <summary>
    /// A second entry at an anti-passback door: the door controller keeps the users' positions and refuses the entry
    /// itself (no server code decides it); the server stores the refusal it reports (event 18 at the reader).
    /// </summary>
    [Collection("Status metadata")]
    public class AntiPassbackPanelTests
    {
        [Fact]
        public async Task ASecondEntryThePanelRefusesIsStoredAsAnAntiPassbackViolationOfTheUser()
        {
            await using var web = new SignedInWebServer();
            var (factory, client, panelId, port) = await PanelOnItsOwnPort(web);
            var locator = factory.Services.GetRequiredService<ITenantDatabaseLocator>();
            int partitionId, readerId, userId;
            using (var db = await locator.LocateDatabase(Guid.Empty))
            {
                partitionId = (await db!.Panels.SingleAsync(a => a.Id == panelId)).PartitionId;
                readerId = (await db.Readers.FirstAsync(a => a.ParentPanelId == panelId)).Id;
                var customerId = (await db.Partitions.SingleAsync(a => a.Id == partitionId)).CustomerId;
                var user = new User(customerId, "Bob", "Stone") { SecurityLevel = new SecurityLevel { Name = "Normal", CustomerId = customerId } };
                db.AddRange(new UserPartitions { User = user, PartitionId = partitionId }, new Card(customerId, 12, 3456, 0) { User = user });
                await db.SaveChangesAsync();
                userId = user.Id;
            }
            var rule = await client.PostAsync("/api/NotificationRules", Json($"{{\"PartitionId\":{partitionId},\"DestinationSinkId\":\"database\",\"OwnerId\":null,\"Accept\":true,\"Expression\":\"\",\"NotificationTypesCSV\":\"READER_ACCESS_GRANTED,READER_APB_STATUS\"}}"));
            Assert.True(rule.StatusCode == HttpStatusCode.OK, await rule.Content.ReadAsStringAsync());
            var log = new StringWriter();
            using var standIn = StandIn(port, panelId, AesKey, log);
            await standIn.ConnectAsync();
            _ = standIn.RunAsync();
            await WaitFor(() => standIn.LoggedIn, () => "the stand-in is logged in\n" + log);

            // The first entry is granted; the second, refused by the panel's own anti-passback memory, comes as event 18.
            await standIn.SendEventAsync((uint)readerId, 23, 1, 12, 3456);
            await standIn.SendEventAsync((uint)readerId, 23, 18, 12, 3456);

            string[] stored = [];
            await WaitFor(() =>
            {
                using var db = locator.LocateDatabase(Guid.Empty).GetAwaiter().GetResult();
                stored = db!.StoredNotifications.Where(a => a.UserNotification.UserId == userId && a.ReaderNotification.ReaderId == readerId)
                    .Select(a => a.StateType + "|" + a.StateVal).ToArray();
                return stored.Length == 2;
            }, () => "both reads are stored: " + string.Join(", ", stored) + "\n" + log);
            Assert.Contains("READER_APB_STATUS|APB_VIOLATED_NOT_ALLOWED", stored);
        }
    }
}
