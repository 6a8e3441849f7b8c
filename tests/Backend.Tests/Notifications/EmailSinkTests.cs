/*
 * Each test starts an SMTP catcher and a test web server, seeds the shared data, and adds and
 * loads the rules its case needs. It then processes the notification and awaits the first message
 * the catcher receives. It checks that message's recipients and, where it matters, its HTML body.
 * The cases are a rule owned by one administrator, an alert rule mailing its own recipients, an
 * ownerless rule outranking an owned one, and a snapshot tag with no camera linked.
 */
using Backend.Tests.WebServer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;

namespace Backend.Tests.Notifications;

// The web server's pipeline: a stored door-forced notification, a rule routing it to an
// administrator's e-mail (loaded by the server's RuleLoader), the processor and the e-mail sink,
// which mails the text MessageGenerator makes to the customer's SMTP server (SmtpCatcher on 127.0.0.1).
public class EmailSinkTests
{
    // Customer, partition and two administrators; a rule routes door-forced notifications to Ann's
    // e-mail; the notification is stored as the database sink stores it.
    static async Task<(StoredNotification, Partition, Administrator)> Seed(IServiceProvider services, int smtpPort)
    {
        using var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
        // The customer's mail settings point at the catcher's port on the local host, so the
        // sink's mail reaches the test.
        var customer = new Customer
        {
            Name = "Northwind", ServerAddress = "127.0.0.1",
            EmailConfiguration = new EmailConfiguration { Name = "Mail", HostAddress = "127.0.0.1", HostPort = smtpPort, ReplyAddress = "alarms@example.com" }
        };
        var partition = new Partition("Main") { Customer = customer };
        // Only the first administrator owns a rule; the second is returned for tests that need a
        // different recipient.
        var ann = new Administrator("Ann", "Lee", "ann", "ann@example.com", false) { Customer = customer, Language = "en-US" };
        var bob = new Administrator("Bob", "Lee", "bob", "bob@example.com", false) { Customer = customer, Language = "en-US" };
        db!.AddRange(customer, partition, ann, bob);
        // Saved first so the ids exist before the rule uses the owner's id and the partition's id.
        await db.SaveChangesAsync();

        // OwnerId takes the administrator's id as a string.
        db.Add(new NotificationRule
        {
            CustomerId = customer.Id, PartitionId = partition.Id, OwnerId = ann.Id.ToString(), DestinationSinkId = "Email",
            Accept = true, Expression = "STATE=FORCED_OPEN", NotificationTypesCSV = StateIds.DOOR_CONTACT_STATE
        });
        await db.SaveChangesAsync();
        // Rules are read from the database, so this follows the save.
        await services.GetRequiredService<RuleLoader>().LoadRules(Guid.Empty, services.GetRequiredService<IRuleManager>());

        var notification = (StoredNotification)new CreateNotificationContext(customer.Id, partition.Id, DateTime.UtcNow, DateTime.Now, StateIds.DOOR_CONTACT_STATE)
            .WithStateVal("forced_open").AddCamera(new CameraDeviceReturn { DeviceType = "Door", DeviceId = 1 }, DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fff")).Finalize();
        // The notification is inserted over the context's own connection, and the returned id is
        // set on it so the sinks see it as already stored.
        notification.Id = await services.GetRequiredService<IDatabaseOperations>().InsertStoredNotification(db.Database.GetDbConnection(),
            notification.UtcTime, notification.LocalTime, null, DateTime.UtcNow, notification.StateType, notification.StateVal,
            partition.Id, customer.Id, false, Guid.NewGuid());
        return (notification, partition, bob);
    }

    /// <summary>
    /// Parses the raw SMTP data as a MIME message and returns its HTML part.
    /// </summary>
    static string HtmlBody(string data) => MimeKit.MimeMessage.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(data))).HtmlBody;

    [Fact]
    public async Task A_door_forced_notification_routed_to_email_is_mailed_with_its_message()
    {
        // Declared before the server, so the catcher outlives it.
        using var smtp = new SmtpCatcher();
        using var server = new TestWebServer();
        var services = server.Services;
        var (notification, _, _) = await Seed(services, smtp.Port);

        await services.GetRequiredService<INotificationProcessor>().Process(Guid.Empty, notification);

        // Waits up to 60 seconds; only the first message caught is checked.
        var (recipients, data) = await smtp.Message.WaitAsync(TimeSpan.FromSeconds(60));
        // The expected text comes from the same message generator the sink uses.
        var message = (await services.GetRequiredService<MessageGenerator>().ConvertToOld(Guid.Empty, notification, null)).Message;
        Assert.Equal("Door forced open.", message);
        Assert.Equal(["ann@example.com"], recipients);
        var body = HtmlBody(data);
        Assert.Contains($"<b style='color: #333; font-size: 16px;'>{message}</b>", body);
        // No alert rule exists in this case, so the acknowledgement wording must be absent.
        Assert.DoesNotContain("requires your acknowledgement", body);
    }

    [Fact]
    public async Task An_alert_rule_needs_acknowledgement_and_mails_its_own_recipients()
    {
        using var smtp = new SmtpCatcher();
        using var server = new TestWebServer();
        var services = server.Services;
        var (notification, partition, bob) = await Seed(services, smtp.Port);
        using (var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
        {
            // EmailRecipients makes the alert mail go to the rule's required administrator rather
            // than to the notification rule's owner.
            db!.Add(new AlertRule
            {
                CustomerId = partition.CustomerId, PartitionId = partition.Id, NotificationTypesCSV = StateIds.DOOR_CONTACT_STATE,
                NotificationValues = ["FORCED_OPEN"], Message = "Check the back door", EmailRecipients = true,
                Requirements = [new AlertRuleRequirement { AdministratorId = bob.Id }]
            });
            await db.SaveChangesAsync();
        }
        // Alert rules are loaded by a separate call into the alert rule manager.
        await services.GetRequiredService<RuleLoader>().LoadAlertRules(Guid.Empty, services.GetRequiredService<ProtectorNet.NCE.Alerts.IAlertRuleManager>());

        await services.GetRequiredService<INotificationProcessor>().Process(Guid.Empty, notification);

        var (recipients, data) = await smtp.Message.WaitAsync(TimeSpan.FromSeconds(60));
        // Processing marks the same notification instance as needing acknowledgement.
        Assert.True(notification.RequiresAck);
        Assert.Equal(["bob@example.com"], recipients);
        var body = HtmlBody(data);
        Assert.Contains("requires your acknowledgement", body);
        Assert.Contains("Check the back door", body);
    }

    // A rule with no owner (the "_system" rule) mails the partition's administrators and ranks before Ann's own rule:
    // Ann, a system administrator, is one of them and is mailed.
    [Fact]
    public async Task An_administrator_whose_own_rule_ranks_after_the_system_rule_is_mailed_with_the_partition_administrators()
    {
        using var smtp = new SmtpCatcher();
        using var server = new TestWebServer();
        var services = server.Services;
        var (notification, partition, _) = await Seed(services, smtp.Port);
        var rules = services.GetRequiredService<IRuleManager>();
        using (var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
        {
            (await db!.Administrators.SingleAsync(a => a.EmailAddress == "ann@example.com")).SystemAdmin = true;
            // SingleAsync holds because Seed added exactly one notification rule.
            var annRule = await db.NotificationRules.SingleAsync();
            annRule.Priority = 20000;
            // The loaded copy is removed so the reload below takes the new priority.
            rules.RemoveRule(Guid.Empty, annRule.Id.ToString());
            // No OwnerId: this is the ownerless rule that mails the partition's administrators.
            db.Add(new NotificationRule
            {
                CustomerId = partition.CustomerId, PartitionId = partition.Id, DestinationSinkId = "Email",
                Accept = true, Expression = "STATE=FORCED_OPEN", NotificationTypesCSV = StateIds.DOOR_CONTACT_STATE
            });
            await db.SaveChangesAsync();
        }
        await services.GetRequiredService<RuleLoader>().LoadRules(Guid.Empty, rules);

        await services.GetRequiredService<INotificationProcessor>().Process(Guid.Empty, notification);

        var (recipients, _) = await smtp.Message.WaitAsync(TimeSpan.FromSeconds(60));
        // The single recipient shows that one mail reaches her without a second copy from her own
        // rule.
        Assert.Equal(["ann@example.com"], recipients);
    }

    // A live-camera rule tags it "snapshot", but no camera is linked to the door: the camera sink gives the e-mail sink,
    // which waits for the snapshots, none, and the mail goes out.
    [Fact]
    public async Task A_notification_tagged_snapshot_with_no_camera_linked_is_still_mailed()
    {
        using var smtp = new SmtpCatcher();
        using var server = new TestWebServer();
        var services = server.Services;
        var (notification, partition, _) = await Seed(services, smtp.Port);
        using (var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
        {
            // Added straight to the database rather than through the API, so it is loaded by hand
            // below.
            db!.Add(new LiveCameraRule
            {
                Id = Guid.NewGuid(), PartitionId = partition.Id, CustomerId = partition.CustomerId, Type = ProtectorNet.Notifications.Abstract.CameraRuleFlag.Snapshot,
                Expression = "STATE=FORCED_OPEN", NotificationTypes = [StateIds.DOOR_CONTACT_STATE],
            });
            await db.SaveChangesAsync();
        }
        // Live-camera rules are loaded into the rule metadata manager, not into the notification
        // rule manager.
        await services.GetRequiredService<RuleLoader>().LoadLiveCameraRules(Guid.Empty, services.GetRequiredService<IRuleMetadataManager>());

        await services.GetRequiredService<INotificationProcessor>().Process(Guid.Empty, notification);

        // Shows that the rule tagged the notification before the mail was checked.
        Assert.Contains("snapshot", notification.Metadata);
        var (recipients, _) = await smtp.Message.WaitAsync(TimeSpan.FromSeconds(60));
        Assert.Equal(["ann@example.com"], recipients);
    }
}
