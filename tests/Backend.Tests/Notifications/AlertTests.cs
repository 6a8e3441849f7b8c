/*
 * Seeds a customer, a partition, an administrator and an alert rule requiring that administrator,
 * then loads the alert rules. It posts notification rules over HTTP, sends a door-forced
 * notification through the processor, and polls the active alerts until the alert appears. It then
 * acknowledges the alert and checks that the active list is empty. The second test calls the
 * partitioned alert rule processor directly, with no server or database, to check that a wildcard
 * type list matches.
 */
using System.Net;
using System.Text;
using Backend.Tests.Status;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Alerts.Alerts;
using Microsoft.Extensions.Logging.Abstractions;

namespace Backend.Tests.Notifications;

// A door-forced notification through the web server's processor: a rule added at /api/NotificationRules (a malformed one is refused with the parser's message)
// routes it to the database sink (035), an alert rule makes the signed-in administrator acknowledge
// it, /api/Alerts lists it until he does.
public class AlertTests
{
    [Fact]
    public async Task A_stored_door_forced_alert_is_listed_until_it_is_acknowledged()
    {
        await using var web = new SignedInWebServer();
        var services = web.Factory.Services;
        int partitionId;
        // The test server's single database is located with the empty tenant id; the result is
        // nullable, hence the `!` below.
        using (var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
        {
            var customer = SignedInWebServer.InTrial(services, new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" });
            var partition = new Partition("Main") { Customer = customer };
            var admin = new Administrator("Ann", "Lee", "ann", "ann@example.com", false) { Customer = customer, Language = "en-US" };
            db!.AddRange(customer, partition, admin);
            await db.SaveChangesAsync();
            Assert.Equal(1, admin.Id); // the administrator of the sign-in cookie
            // The partition id is kept outside the using block so the request bodies and the
            // notification can use it after the context is disposed.
            partitionId = partition.Id;
            db.Add(new AlertRule
            {
                CustomerId = customer.Id, PartitionId = partition.Id, NotificationTypesCSV = StateIds.DOOR_CONTACT_STATE,
                NotificationValues = ["FORCED_OPEN"], Message = "Check the back door",
                Requirements = [new AlertRuleRequirement { AdministratorId = admin.Id }]
            });
            await db.SaveChangesAsync();
        }
        // Loading reads the alert rules from the database, so the rule must already be saved.
        await services.GetRequiredService<RuleLoader>().LoadAlertRules(Guid.Empty, services.GetRequiredService<ProtectorNet.NCE.Alerts.IAlertRuleManager>());
        using var client = web.Factory.CreateClient();
        client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
        // Doubled braces are literal JSON braces; the expression is inserted as is, so it must not
        // contain a quote.
        Task<HttpResponseMessage> AddRule(string expression) => client.PostAsync("/api/NotificationRules", new StringContent(
            $"{{\"PartitionId\":{partitionId},\"DestinationSinkId\":\"database\",\"Accept\":true,\"Expression\":\"{expression}\",\"NotificationTypesCSV\":\"{StateIds.DOOR_CONTACT_STATE}\"}}",
            Encoding.UTF8, "application/json"));
        // A bare STATE with no value is refused, and the response carries the parser's message.
        var malformed = await AddRule("STATE");
        Assert.Equal(HttpStatusCode.BadRequest, malformed.StatusCode);
        Assert.Contains("Expecting STATE to contain 2 values", await malformed.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, (await AddRule("STATE=FORCED_OPEN")).StatusCode);

        // The customer id 1 and the seeded partition id label the notification; processing it goes
        // through the rule added just above.
        var notification = (StoredNotification)new CreateNotificationContext(1, partitionId, DateTime.UtcNow, DateTime.Now, StateIds.DOOR_CONTACT_STATE)
            .WithStateVal("forced_open").Finalize();
        await services.GetRequiredService<INotificationProcessor>().Process(Guid.Empty, notification);

        JToken alert = null!;
        // Up to 300 reads 200 ms apart, about 60 seconds. The delay sits in the iterator, so it
        // runs only after a read that found nothing, and FirstOrDefault gives null on an empty
        // list.
        for (var i = 0; i < 300 && alert == null; i++, await Task.Delay(200))
            alert = ((JArray)JObject.Parse(await client.GetStringAsync("/api/Alerts/Active"))["results"]!).FirstOrDefault()!;
        Assert.NotNull(alert);
        // message is the generated text for the notification; alertMessage is the text the alert
        // rule supplies.
        Assert.Equal("Door forced open.", (string)alert["message"]!);
        Assert.Equal("Check the back door", (string)alert["alertMessage"]!);

        // The acknowledgement is addressed by the notification's UniqueId, not by the alert's
        // numeric id.
        var ack = await client.PutAsync($"/api/Alerts/{notification.UniqueId}/Acknowledge",
            new StringContent("{\"Message\":\"Checked, all quiet\"}", Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.OK, ack.StatusCode);
        // The id in the response must equal the listed alert's id, which ties the acknowledgement
        // to that alert.
        Assert.Equal((long)alert["id"]!, (long)JObject.Parse(await ack.Content.ReadAsStringAsync())["id"]!);
        Assert.Empty((JArray)JObject.Parse(await client.GetStringAsync("/api/Alerts/Active"))["results"]!);
    }

    [Fact]
    public void An_alert_rule_for_every_type_is_picked_for_a_door_forced_notification()
    {
        // The rule's partition 3 matches the notification's partition 3; "*" stands for every
        // notification type, and no requirements are given.
        var rule = new PartitionedAlertRule(new AlertRule { PartitionId = 3, NotificationTypesCSV = "*", Requirements = [] });
        var notification = (StoredNotification)new CreateNotificationContext(1, 3, DateTime.UtcNow, DateTime.Now, StateIds.DOOR_CONTACT_STATE).WithStateVal("forced_open").Finalize();
        // Same checks that the processor returns the given rule instance itself.
        Assert.Same(rule, new PartitionedAlertRuleProcessor(NullLogger<ProtectorNet.NCE.Alerts.AlertRuleProcessor>.Instance).Process(Guid.Empty, [rule], notification));
    }
}
