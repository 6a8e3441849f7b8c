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
    [Fact]
    public async Task A_door_forced_notification_routed_to_email_is_mailed_with_its_message()
    {
        using var smtp = new SmtpCatcher();
        using var server = new TestWebServer();
        var services = server.Services;

        StoredNotification notification;
        using (var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
        {
            var customer = new Customer
            {
                Name = "Northwind", ServerAddress = "127.0.0.1",
                EmailConfiguration = new EmailConfiguration { Name = "Mail", HostAddress = "127.0.0.1", HostPort = smtp.Port, ReplyAddress = "alarms@example.com" }
            };
            var partition = new Partition("Main") { Customer = customer };
            var ann = new Administrator("Ann", "Lee", "ann", "ann@example.com", false) { Customer = customer, Language = "en-US" };
            db!.AddRange(customer, partition, ann);
            await db.SaveChangesAsync();

            db.Add(new NotificationRule
            {
                CustomerId = customer.Id, PartitionId = partition.Id, OwnerId = ann.Id.ToString(), DestinationSinkId = "Email",
                Accept = true, Expression = "STATE=FORCED_OPEN", NotificationTypesCSV = StateIds.DOOR_CONTACT_STATE
            });
            notification = (StoredNotification)new CreateNotificationContext(customer.Id, partition.Id, DateTime.UtcNow, DateTime.Now, StateIds.DOOR_CONTACT_STATE)
                .WithStateVal("forced_open").Finalize();
            await db.SaveChangesAsync();
            // Stored as the database sink stores it.
            notification.Id = await services.GetRequiredService<IDatabaseOperations>().InsertStoredNotification(db.Database.GetDbConnection(),
                notification.UtcTime, notification.LocalTime, null, DateTime.UtcNow, notification.StateType, notification.StateVal,
                partition.Id, customer.Id, false, Guid.NewGuid());
        }

        await services.GetRequiredService<RuleLoader>().LoadRules(Guid.Empty, services.GetRequiredService<IRuleManager>());
        await services.GetRequiredService<INotificationProcessor>().Process(Guid.Empty, notification);

        var (recipients, data) = await smtp.Message.WaitAsync(TimeSpan.FromSeconds(20));

        var message = (await services.GetRequiredService<MessageGenerator>().ConvertToOld(Guid.Empty, notification, null)).Message;
        Assert.Equal("Door forced open.", message);
        Assert.Equal(["ann@example.com"], recipients);
        var body = MimeKit.MimeMessage.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(data))).HtmlBody;
        Assert.Contains($"<b style='color: #333; font-size: 16px;'>{message}</b>", body);
    }
}
