using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.TaskManager;
using Backend.Tests.Status;
using Backend.Tests.WebServer;

namespace Backend.Tests.Linking;

/// <summary>
/// Action plans as the running web server runs them: a plan and its trigger stored in the tenant's
/// database, started by a call to the web trigger's route (WebTriggerController, LinkingManager,
/// the action scheduler and the HTTP request action) or scheduled by the start's
/// ScheduleTimerTriggers. The server runs the embedded vendor build, whose features include the
/// action engine (the main build's do not).
/// </summary>
[Collection("Status metadata")]
public sealed class WebTriggerPlanTests : IDisposable
{
    private readonly TestWebServer _server = new();
    private WebApplicationFactory<App.WebServer.Program> _factory;

    private static void WithActionEngine(IServiceCollection services)
    {
        SignedInWebServer.FillUnjoined(services);
        SignedInWebServer.UseEmbeddedVendor(services);
    }

    private WebApplicationFactory<App.WebServer.Program> Start(TestWebServer server) =>
        server.WithWebHostBuilder(web => web.ConfigureTestServices(WithActionEngine));

    /// <summary>
    /// The plan and its trigger in the single tenant's database, in a partition of their own.
    /// </summary>
    private async Task<ActionPlanTrigger> Store(string contents, ActionPlanTrigger trigger)
    {
        _factory ??= Start(_server);
        using var db = await _factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
        var customer = SignedInWebServer.InTrial(_factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
        var partition = new Partition("Partition") { Customer = customer };
        var plan = new ActionPlan { Name = "Open", Contents = contents, Customer = customer, Partition = partition };
        db.ActionPlans.Add(plan);
        await db.SaveChangesAsync();
        trigger.Name = "Open"; trigger.ActionPlanId = plan.Id; trigger.CustomerId = customer.Id; trigger.PartitionId = partition.Id;
        trigger.Logging = ACELogLevel.Info;
        db.ActionPlanTriggers.Add(trigger);
        await db.SaveChangesAsync();
        return trigger;
    }

    private static ActionPlanTrigger WebRoute() =>
        new() { TriggerType = ACETriggerType.Web, WebRoute = "hooks/open", WebMethod = HttpRequestType.POST, WebAuthType = WebAuthType.None };

    [Fact]
    public async Task A_web_trigger_runs_its_plan_and_the_HTTP_POST_arrives_with_the_callers_value()
    {
        int port;
        using (var probe = new TcpListener(IPAddress.Loopback, 0)) { probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; }
        using var endpoint = new HttpListener();
        endpoint.Prefixes.Add($"http://127.0.0.1:{port}/");
        endpoint.Start();
        var received = endpoint.GetContextAsync();

        await Store($$"""
            { "Action": { "_Type": "HttpRequest", "Parameters": {
                "Address": "http://127.0.0.1:{{port}}/door", "Method": "POST", "ContentType": "String",
                "Body": "name=@{Trigger.Body}", "Headers": { "X-Door": "1" } } } }
            """, WebRoute());
        var call = await _factory.CreateClient().PostAsync("/hooks/open", new StringContent("Alice"));

        Assert.Equal(HttpStatusCode.OK, call.StatusCode);
        Assert.Same(received, await Task.WhenAny(received, Task.Delay(TimeSpan.FromSeconds(20))));
        var request = (await received).Request;
        using var reader = new StreamReader(request.InputStream);
        Assert.Equal("POST", request.HttpMethod);
        Assert.Equal("/door", request.Url!.AbsolutePath);
        Assert.Equal("1", request.Headers["X-Door"]);
        Assert.Equal("name=Alice", await reader.ReadToEndAsync());
        (await received).Response.Close();
    }

    [Fact]
    public async Task A_plan_missing_a_required_parameter_is_refused_with_its_validation_message()
    {
        var trigger = await Store("""
            { "Action": { "_Type": "HttpRequest", "Parameters": { "Method": "POST", "Body": "x" } } }
            """, WebRoute());
        // The plan's failures are kept in the database by a rule of its partition.
        using (var db = await _factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
        {
            db.Add(new NotificationRule
            {
                CustomerId = trigger.CustomerId, PartitionId = trigger.PartitionId, DestinationSinkId = "Database", Accept = true,
                RetentionPeriod = 2, Expression = "STATE=ERROR", NotificationTypesCSV = "ACTIONPLAN_MESSAGE"
            });
            await db.SaveChangesAsync();
        }
        await _factory.Services.GetRequiredService<RuleLoader>().LoadRules(Guid.Empty, _factory.Services.GetRequiredService<IRuleManager>());
        await _factory.CreateClient().PostAsync("/hooks/open", new StringContent("Alice"));

        StoredNotification failed = null;
        // The notification's message row may be written just after the notification itself.
        for (var i = 0; i < 200 && failed?.MessageNotification == null; i++)
        {
            await Task.Delay(100);
            using var db = await _factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            failed = await db.StoredNotifications.Include(n => n.MessageNotification).FirstOrDefaultAsync(n => n.StateVal == "ERROR" && n.MessageNotification != null);
        }
        Assert.NotNull(failed);
        Assert.Contains(ProtectorNet.Lang.Validation.AttributeRequired, failed.MessageNotification.Message);
    }

    [Fact]
    public async Task A_timer_trigger_is_scheduled_at_the_start_for_the_minute_it_names()
    {
        var at = DateTime.UtcNow.AddMinutes(3);
        var trigger = await Store("""{ "Action": { "_Type": "Log", "Parameters": { "Message": "tick" } } }""", new ActionPlanTrigger
        {
            TriggerType = ACETriggerType.Timer, StartTime = at.ToString("HH:mm"), TimeZone = "UTC",
            Days = DayOfWeekMultiSelection.Monday | DayOfWeekMultiSelection.Tuesday | DayOfWeekMultiSelection.Wednesday |
                DayOfWeekMultiSelection.Thursday | DayOfWeekMultiSelection.Friday | DayOfWeekMultiSelection.Saturday | DayOfWeekMultiSelection.Sunday,
        });

        using var restarted = new TestWebServer(_server.Database);
        using var factory = Start(restarted);
        var taskManager = factory.Services.GetRequiredService<ITaskManager>();

        var job = Assert.Single(taskManager.GetTasks($"{Guid.Empty}::{trigger.Id}")).Value;
        Assert.Equal(TaskType.Linking, job.TaskType);
        Assert.Equal(new DateTime(at.Year, at.Month, at.Day, at.Hour, at.Minute, 0), job.WillExecuteOn, TimeSpan.FromSeconds(2));
        // The task manager's timer outlives the disposed server: firing there would crash the test host.
        taskManager.Cancel($"{Guid.Empty}::{trigger.Id}");
    }

    public void Dispose()
    {
        _factory?.Dispose();
        _server.Dispose();
    }
}
