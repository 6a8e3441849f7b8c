using System.Net;
using Backend.Tests.Status;
using Backend.Tests.WebServer;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Stubs.SmsGatewayStandIn;

namespace Backend.Tests.Notifications;

// Where the code sends SMS: the linking engine's SMS actions (079), run by a web trigger's plan in the
// embedded vendor build, send through Twilio's REST API (the plan's base URI) and then Clickatell's
// HTTP API (the SMS:ClickatellAddress setting), both at the gateway stand-in on 127.0.0.1.
[Collection("Status metadata")]
public class SmsActionTests
{
    [Fact]
    public async Task A_plan_texts_the_door_alarm_through_Twilio_and_then_Clickatell()
    {
        // The gateway's Address feeds both the configuration setting and the plan's TwilioBaseURI.
        using var gateway = new StandInSmsGateway(0);
        using var server = new TestWebServer();
        // WithWebHostBuilder makes a derived factory with the setting and the embedded vendor
        // services. The plan and trigger are seeded through this factory's services because it is
        // the host that receives the request.
        using var factory = server.WithWebHostBuilder(web => web
            .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(
                new Dictionary<string, string?> { ["SMS:ClickatellAddress"] = gateway.Address }))
            .ConfigureTestServices(SignedInWebServer.UseEmbeddedVendor));
        using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
        {
            var partition = new Partition("Main") { Customer = new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" } };
            // In a $$ raw string only double braces interpolate, so the JSON's single braces stay
            // literal.
            var plan = new ActionPlan
            {
                Name = "Text the guard", Customer = partition.Customer, Partition = partition, Contents = $$"""
                    { "Action": { "_Type": "SMSTwilio", "Parameters": { "To": "+1 (555) 010-0001", "From": "+1 555 010 0002",
                        "AccountSid": "AC1", "AuthToken": "secret", "TwilioBaseURI": "{{gateway.Address}}/2010-04-01", "Message": "Door forced open" },
                      "Then": { "_Type": "SMSClickatell", "Parameters": { "To": "+1 (555) 010-0003", "Username": "north",
                        "Password": "wind", "APIKey": "42", "Message": "Door forced open" } } } }
                    """
            };
            // The plan is saved first so that its Id exists for the trigger.
            db!.ActionPlans.Add(plan);
            await db.SaveChangesAsync();
            // A Web trigger on POST to hooks/guard with no authentication, so a plain POST without
            // credentials starts the plan.
            db.ActionPlanTriggers.Add(new ActionPlanTrigger
            {
                Name = "Guard", ActionPlanId = plan.Id, CustomerId = partition.CustomerId, PartitionId = partition.Id, Logging = ACELogLevel.Info,
                TriggerType = ACETriggerType.Web, WebRoute = "hooks/guard", WebMethod = HttpRequestType.POST, WebAuthType = WebAuthType.None
            });
            await db.SaveChangesAsync();
        }

        // The SMS can arrive after this response, which is why the gateway is polled below.
        Assert.Equal(HttpStatusCode.OK, (await factory.CreateClient().PostAsync("/hooks/guard", new StringContent(""))).StatusCode);

        // Up to 300 checks, 200 ms apart, stopping once two messages are in.
        for (var i = 0; i < 300 && gateway.Received.Count < 2; i++)
            await Task.Delay(200);
        // Each record holds the provider, its account or user name, the sender, the recipient and
        // the text. The phone numbers arrive without spaces or punctuation: Twilio's keep the
        // leading +, Clickatell's recipient has none, and Clickatell has no sender.
        Assert.Equal(
            [new("Twilio", "AC1", "+15550100002", "+15550100001", "Door forced open"), new("Clickatell", "north", null, "15550100003", "Door forced open")],
            gateway.Received);
    }
}
