using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.TaskManager;
using Backend.Tests.DoorControllers;
using Backend.Tests.Status;
using Backend.Tests.WebServer;

namespace Backend.Tests.Linking;

/// <summary>
/// Action plans as the running web server runs them: made through /api/ActionPlans and /api/Triggers
/// or stored in the tenant's database, started by a call to the web trigger's route
/// (WebTriggerController, LinkingManager, the action scheduler and the HTTP request action), by a
/// sign-in (a login trigger), or scheduled by the start's ScheduleTimerTriggers. The action-plan
/// routes follow the vendor flag ActionControlEngine: the embedded vendor build has it, the main
/// build does not; the engine beneath them runs in both.
/// </summary>
[Collection("Status metadata")]
public sealed class WebTriggerPlanTests : IDisposable
{
    private readonly TestWebServer _server = new();
    private WebApplicationFactory<App.WebServer.Program> _factory;

    private WebApplicationFactory<App.WebServer.Program> Start(TestWebServer server) =>
        server.WithWebHostBuilder(web => web.ConfigureTestServices(SignedInWebServer.UseEmbeddedVendor));

    /// <summary>
    /// The plan and its trigger in the single tenant's database, in a partition of their own.
    /// </summary>
    private async Task<ActionPlanTrigger> Store(string contents, ActionPlanTrigger trigger, Partition partition = null)
    {
        _factory ??= Start(_server);
        using var db = await _factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
        partition ??= new Partition("Partition") { Customer = SignedInWebServer.InTrial(_factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 }) };
        var plan = new ActionPlan { Name = "Open", Contents = contents, CustomerId = partition.CustomerId, PartitionId = partition.Id };
        if (partition.Id == 0)
            (plan.Customer, plan.Partition) = (partition.Customer, partition);
        db.ActionPlans.Add(plan);
        await db.SaveChangesAsync();
        trigger.Name = "Open"; trigger.ActionPlanId = plan.Id; trigger.CustomerId = plan.CustomerId; trigger.PartitionId = plan.PartitionId;
        trigger.Logging = ACELogLevel.Info;
        db.ActionPlanTriggers.Add(trigger);
        await db.SaveChangesAsync();
        return trigger;
    }

    private static ActionPlanTrigger WebRoute() =>
        new() { TriggerType = ACETriggerType.Web, WebRoute = "hooks/open", WebMethod = HttpRequestType.POST, WebAuthType = WebAuthType.None };

    /// <summary>
    /// An endpoint on a free local port, and the first request it gets.
    /// </summary>
    private static HttpListener Endpoint(out int port, out Task<HttpListenerContext> received)
    {
        using (var probe = new TcpListener(IPAddress.Loopback, 0)) { probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; }
        var endpoint = new HttpListener();
        endpoint.Prefixes.Add($"http://127.0.0.1:{port}/");
        endpoint.Start();
        received = endpoint.GetContextAsync();
        return endpoint;
    }

    private static async Task<JToken> Ok(Task<HttpResponseMessage> request)
    {
        var response = await request;
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == HttpStatusCode.OK, body);
        return JToken.Parse(body);
    }

    /// <summary>
    /// The try: a plan and its web trigger made through /api/ActionPlans and /api/Triggers by the
    /// signed-in administrator of the first run; a call to the route sends the plan's HTTP POST.
    /// </summary>
    [Fact]
    public async Task A_plan_made_through_the_API_runs_on_its_web_trigger_and_the_HTTP_POST_arrives_with_the_callers_value()
    {
        using var endpoint = Endpoint(out var port, out var received);
        await using var web = new SignedInWebServer();
        var factory = web.Factory.WithWebHostBuilder(host => host.ConfigureTestServices(SignedInWebServer.UseEmbeddedVendor));
        var client = factory.CreateClient();
        await Auth.SignInWebTests.FirstRun(client);
        client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));
        int partitionId;
        using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            partitionId = (await db.Partitions.FirstAsync()).Id;

        var plan = (int)(await Ok(client.PostAsJsonAsync("/api/ActionPlans", new { Name = "Open", PlanType = "Trigger", PartitionId = partitionId, HighSecurity = false })))["id"]!;
        var contents = $$"""
            { "Action": { "_Type": "HttpRequest", "Parameters": {
                "Address": "http://127.0.0.1:{{port}}/door", "Method": "POST", "ContentType": "String",
                "Body": "name=@{Trigger.Body}", "Headers": { "X-Door": "1" } } } }
            """;
        await Ok(client.PutAsJsonAsync($"/api/ActionPlans/{plan}", new { Properties = new[] { new { Name = "Contents", Value = contents } } }));
        await Ok(client.PostAsJsonAsync("/api/Triggers", new
        {
            Name = "Open", TriggerType = "Web", PartitionId = partitionId, ActionPlanId = plan, Logging = "Info",
            WebRoute = "hooks/open", WebMethod = "POST", WebAuthType = "None",
        }));
        Assert.Equal("Open", (string)(await Ok(client.GetAsync("/api/ActionPlans")))["results"]![0]!["name"]!);
        var catalogue = (JArray)(await Ok(client.GetAsync("/api/ActionPlans/ActionDefinitions")))["results"]!;
        Assert.All(new[] { "PulseDoor", "OverrideDoor", "Each", "Count", "OverrideOutput", "OverrideInput", "StopSound", "StopEmergencyAlarm", "GetInputStatus", "WaitForDoor", "PlaySound", "StartEmergencyAlarm", "ExecuteReader", "StopReader",
                "DisableUser", "HttpRequest", "SetUsersAPB", "NotifyAdministrator", "PushNotifyAdministrator", "TriggerRecording", "Arm", "SMSTwilio" },
            name => Assert.Contains(catalogue, d => (string)d["name"]! == name));
        // Actions behind a vendor flag this build lacks (Elevators; VOF_CALRANEX_1_0_1_0, which no build sets) are left out.
        Assert.All(new[] { "OverrideFloor", "GetDoorStatus" }, name => Assert.DoesNotContain(catalogue, d => (string)d["name"]! == name));

        var call = await factory.CreateClient().PostAsync("/hooks/open", new StringContent("Alice"));

        Assert.Equal(HttpStatusCode.OK, call.StatusCode);
        Assert.Same(received, await Task.WhenAny(received, Task.Delay(TimeSpan.FromSeconds(60))));
        var request = (await received).Request;
        using var reader = new StreamReader(request.InputStream);
        Assert.Equal("POST", request.HttpMethod);
        Assert.Equal("/door", request.Url!.AbsolutePath);
        Assert.Equal("1", request.Headers["X-Door"]);
        Assert.Equal("name=Alice", await reader.ReadToEndAsync());
        (await received).Response.Close();
    }

    /// <summary>
    /// Beneath the feature gate: the main vendor build answers no action-plan route, but a sign-in still
    /// tells the linking engine, which runs the plans of the stored login triggers.
    /// </summary>
    [Fact]
    public async Task A_sign_in_runs_the_plan_of_its_login_trigger_in_the_main_build()
    {
        using var endpoint = Endpoint(out var port, out var received);
        await using var web = new SignedInWebServer();
        var browser = Auth.SignInWebTests.Browser(web);
        await Auth.SignInWebTests.FirstRun(browser);
        using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
        {
            var partition = await db.Partitions.FirstAsync();
            var plan = new ActionPlan
            {
                Name = "Signed in", CustomerId = partition.CustomerId, PartitionId = partition.Id, PlanType = ActionPlanType.Trigger, Contents = $$"""
                    { "Action": { "_Type": "HttpRequest", "Parameters": { "Address": "http://127.0.0.1:{{port}}/login", "Method": "POST",
                        "ContentType": "String", "Body": "@{Trigger.AdminFirstName} @{Trigger.AdminLastName}" } } }
                    """,
            };
            db.ActionPlans.Add(plan);
            await db.SaveChangesAsync();
            db.ActionPlanTriggers.Add(new ActionPlanTrigger
            {
                Name = "Signed in", TriggerType = ACETriggerType.Login, State = (int)ProtectorNet.Linking.Triggers.LoginTriggers.Success,
                ActionPlanId = plan.Id, CustomerId = partition.CustomerId, PartitionId = partition.Id, Logging = ACELogLevel.Info,
            });
            await db.SaveChangesAsync();
        }

        Assert.Equal(HttpStatusCode.OK, (await Auth.SignInWebTests.SignIn(browser, "annlee", "Secret#2024")).StatusCode);

        Assert.Same(received, await Task.WhenAny(received, Task.Delay(TimeSpan.FromSeconds(60))));
        using (var reader = new StreamReader((await received).Request.InputStream))
            Assert.Equal("Ann Lee", await reader.ReadToEndAsync());
        (await received).Response.Close();
        Assert.Equal(HttpStatusCode.NotFound, (await browser.GetAsync("/api/ActionPlans")).StatusCode);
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
        for (var i = 0; i < 600 && failed?.MessageNotification == null; i++)
        {
            await Task.Delay(100);
            using var db = await _factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            failed = await db.StoredNotifications.Include(n => n.MessageNotification).FirstOrDefaultAsync(n => n.StateVal == "ERROR" && n.MessageNotification != null);
        }
        Assert.NotNull(failed);
        Assert.Contains(ProtectorNet.Lang.Validation.AttributeRequired, failed.MessageNotification.Message);
    }

    /// <summary>
    /// An action through its own integration: the anti-passback action puts the user in the area
    /// through the APB manager, and the user's positions list it.
    /// </summary>
    [Fact]
    public async Task A_web_trigger_puts_a_user_in_an_area_through_the_anti_passback_manager()
    {
        _factory ??= Start(_server);
        Partition partition;
        int userId, areaId;
        using (var db = await _factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
        {
            var customer = SignedInWebServer.InTrial(_factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
            partition = new Partition("Partition") { Customer = customer };
            var site = new Site("HQ", "", "UTC") { Customer = customer, Partition = partition };
            var user = new User { FirstName = "Ann", LastName = "Lee", Customer = customer, SecurityLevel = new SecurityLevel { Name = "Normal", Customer = customer } };
            db.AddRange(site, new UserPartitions { User = user, Partition = partition });
            await db.SaveChangesAsync();
            var area = new Area("Lobby", 1) { SiteId = site.Id, PartitionId = partition.Id };
            db.Areas.Add(area);
            await db.SaveChangesAsync();
            (userId, areaId) = (user.Id, area.Id);
        }
        await Store($$"""{ "Action": { "_Type": "SetUsersAPB", "Parameters": { "UserId": {{userId}}, "AreaId": {{areaId}} } } }""", WebRoute(), partition);

        Assert.Equal(HttpStatusCode.OK, (await _factory.CreateClient().PostAsync("/hooks/open", new StringContent(""))).StatusCode);

        var client = _factory.CreateClient();
        client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(_factory, SignedInWebServer.SysAdmin()));
        JArray positions = null;
        for (var i = 0; i < 600 && positions is not { Count: > 0 }; i++, await Task.Delay(100))
            positions = (JArray)(await Ok(client.GetAsync($"/api/Users/{userId}/Areas")))["results"]!;
        Assert.Equal("Lobby", (string)Assert.Single(positions!)["areaName"]!);
    }

    /// <summary>
    /// The live dialog: the plan's administrator notification reaches the administrator's browser
    /// on the realtime hub.
    /// </summary>
    [Fact]
    public async Task A_web_trigger_opens_a_dialog_in_the_administrators_browser()
    {
        await Store("""
            { "Action": { "_Type": "NotifyAdministrator", "Parameters": { "Title": "Door 1", "Message": "Opened by @{Trigger.Body}", "AdministratorId": 1 } } }
            """, WebRoute());
        await using var hub = new HubConnectionBuilder()
            .WithUrl(new Uri(_factory.Server.BaseAddress, "rt/notificationHub"), options =>
            {
                options.Transports = HttpTransportType.LongPolling;
                options.HttpMessageHandlerFactory = _ => _factory.Server.CreateHandler();
                options.Headers["Cookie"] = SignedInWebServer.CookieOf(_factory, SignedInWebServer.SysAdmin());
            })
            .Build();
        var received = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        hub.On<string>("notifyAdministrator", content => received.TrySetResult(content));
        await hub.StartAsync();

        Assert.Equal(HttpStatusCode.OK, (await _factory.CreateClient().PostAsync("/hooks/open", new StringContent("Alice"))).StatusCode);

        var dialog = JObject.Parse(await received.Task.WaitAsync(TimeSpan.FromSeconds(60)));
        Assert.Equal("Door 1", (string)dialog["Title"]!);
        Assert.Equal("Opened by Alice", (string)dialog["Message"]!);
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

    /// <summary>
    /// The timer's job runs its plan: the server's clock reads five seconds before the minute the trigger names, the
    /// task manager's timer fires at that minute and the plan's HTTP request arrives.
    /// </summary>
    [Fact]
    public async Task A_timer_trigger_runs_its_plan_at_the_minute_it_names()
    {
        var clock = new Clock();
        _factory = _server.WithWebHostBuilder(web => web.ConfigureTestServices(services =>
        {
            SignedInWebServer.UseEmbeddedVendor(services);
            services.AddSingleton<ITimeProvider>(clock);
        }));
        using var endpoint = Endpoint(out var port, out var received);
        var minute = DateTime.UtcNow;
        minute = new DateTime(minute.Year, minute.Month, minute.Day, minute.Hour, minute.Minute, 0, DateTimeKind.Utc);
        var trigger = await Store($$"""
            { "Action": { "_Type": "HttpRequest", "Parameters": { "Address": "http://127.0.0.1:{{port}}/tick", "Method": "POST", "ContentType": "String", "Body": "tick" } } }
            """, new ActionPlanTrigger
        {
            TriggerType = ACETriggerType.Timer, StartTime = minute.ToString("HH:mm"), TimeZone = "UTC",
            Days = DayOfWeekMultiSelection.Monday | DayOfWeekMultiSelection.Tuesday | DayOfWeekMultiSelection.Wednesday |
                DayOfWeekMultiSelection.Thursday | DayOfWeekMultiSelection.Friday | DayOfWeekMultiSelection.Saturday | DayOfWeekMultiSelection.Sunday,
        });
        clock.Behind = DateTime.UtcNow - minute + TimeSpan.FromSeconds(5);

        _factory.Services.GetRequiredService<ITimerScheduler>().Schedule(Guid.Empty, trigger);

        Assert.Same(received, await Task.WhenAny(received, Task.Delay(TimeSpan.FromSeconds(60))));
        Assert.Equal("/tick", (await received).Request.Url!.AbsolutePath);
        (await received).Response.Close();
    }

    private sealed class Clock : ITimeProvider
    {
        public TimeSpan Behind;
        public DateTime UtcNow() => DateTime.UtcNow - Behind;
        public DateTime Now() => DateTime.Now - Behind;
    }

    /// <summary>
    /// A plan "disable the user" (046 DisableUserAction) on a web trigger: the user is disabled in the database and the
    /// user's card at the connected panel (UserControlCommand 1, site code 12, card number 3456).
    /// </summary>
    [Fact]
    public async Task A_web_trigger_disables_a_user_and_the_users_card_at_the_connected_panel()
    {
        await using var web = new SignedInWebServer();
        var (factory, _, panelId, port) = await CommServerTests.PanelOnItsOwnPort(web, SignedInWebServer.UseEmbeddedVendor);
        _factory = factory;
        var locator = factory.Services.GetRequiredService<ITenantDatabaseLocator>();
        Partition partition;
        int userId;
        using (var db = await locator.LocateDatabase(Guid.Empty))
        {
            partition = await db.Partitions.Include(a => a.Customer).SingleAsync(a => a.Name == "Partition");
            var user = new User(partition.CustomerId, "Bob", "Stone") { SecurityLevel = new SecurityLevel { Name = "Normal", Customer = partition.Customer } };
            db.AddRange(new Card(partition.CustomerId, 12, 3456, 0) { User = user }, new UserPartitions { User = user, Partition = partition });
            await db.SaveChangesAsync();
            userId = user.Id;
        }
        await Store($$"""{ "Action": { "_Type": "DisableUser", "Parameters": { "UserId": {{userId}}, "PanelId": 0, "Temporary": false } } }""", WebRoute(), partition);
        var log = new StringWriter();
        using var standIn = await LoggedInStandIn(port, panelId, log);

        Assert.Equal(HttpStatusCode.OK, (await factory.CreateClient().PostAsync("/hooks/open", new StringContent(""))).StatusCode);

        await CommServerTests.WaitFor(() => log.ToString().Contains("< UserControlCommand 010C00800D0000"), () => "the card is disabled at the panel\n" + log);
        using (var db = await locator.LocateDatabase(Guid.Empty))
            Assert.True((await db.Users.SingleAsync(a => a.Id == userId)).Disabled);
    }

    /// <summary>
    /// A plan "set the software input" (046 SetSoftwareInputStateAction) on a web trigger: the connected panel's software input
    /// is switched on, at the 0-based index an ODM-series panel (the stand-in's POE-TDM) takes for input 3.
    /// </summary>
    [Fact]
    public async Task A_web_trigger_switches_on_a_software_input_at_the_connected_panel()
    {
        await using var web = new SignedInWebServer();
        var (factory, _, panelId, port) = await CommServerTests.PanelOnItsOwnPort(web, SignedInWebServer.UseEmbeddedVendor);
        _factory = factory;
        Partition partition;
        int inputId;
        using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
        {
            partition = await db.Partitions.SingleAsync(a => a.Name == "Partition");
            var input = new PanelInputConfiguration { ParentPanelId = panelId, CustomerId = partition.CustomerId, IndexOnPanel = 3, Name = "Remote unlock", SoftwareInput = true };
            db.InputConfigurationItems.Add(input);
            await db.SaveChangesAsync();
            inputId = input.Id;
        }
        await Store($$"""{ "Action": { "_Type": "SetSoftwareInputState", "Parameters": { "InputId": {{inputId}}, "State": true } } }""", WebRoute(), partition);
        var log = new StringWriter();
        using var standIn = await LoggedInStandIn(port, panelId, log);

        Assert.Equal(HttpStatusCode.OK, (await factory.CreateClient().PostAsync("/hooks/open", new StringContent(""))).StatusCode);

        await CommServerTests.WaitFor(() => standIn.SoftwareInputs.TryGetValue(2, out var on) && on, () => "software input 2 is on at the panel\n" + log);
    }

    /// <summary>
    /// The stand-in door controller of CommServerTests.PanelOnItsOwnPort, logged in to the comm server.
    /// </summary>
    private static async Task<ProtectorNet.Stubs.PanelStandIn.StandInPanel> LoggedInStandIn(int port, int panelId, StringWriter log)
    {
        var standIn = CommServerTests.StandIn(port, panelId, CommServerTests.AesKey, log);
        await standIn.ConnectAsync();
        _ = standIn.RunAsync();
        await CommServerTests.WaitFor(() => standIn.LoggedIn, () => "the stand-in is logged in\n" + log);
        return standIn;
    }

    [Fact]
    public async Task A_global_variable_holding_an_empty_value_is_updated_by_the_next_set()
    {
        _factory ??= Start(_server);
        int partitionId;
        using (var db = await _factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
        {
            var partition = new Partition("Globals") { Customer = SignedInWebServer.InTrial(_factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 }) };
            db.Partitions.Add(partition);
            await db.SaveChangesAsync();
            partitionId = partition.Id;
        }
        var globals = _factory.Services.GetRequiredService<IGlobalVariableManager>();

        await globals.SetGlobalVariable(Guid.Empty, partitionId, "Door", "");
        await globals.SetGlobalVariable(Guid.Empty, partitionId, "Door", "Open");

        Assert.Equal("Open", await globals.GetGlobalVariable(Guid.Empty, partitionId, "Door"));
    }

    public void Dispose()
    {
        _factory?.Dispose();
        _server.Dispose();
    }
}
