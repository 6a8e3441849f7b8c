using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.ContentWrappers;
using ProtectorNet.ACE.Logging;
using ProtectorNet.ACE.Parsers;
using ProtectorNet.ACE.Server;
using ProtectorNet.ACE.Triggers;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.MultiTenant.Deployed;
using ProtectorNet.NCE;

namespace Backend.Tests.Linking;

// A web trigger runs its action plan through LinkingManager: the plan is parsed (JsonActionPlanParser,
// ActionLocator finding the action in the library), scheduled (ActionScheduler), bound (ActionBinder)
// and run with the trigger's details as variables (ActionContext, DefaultVariableParser), and its log
// goes out as notifications (LinkingLoggingManager). The engine's services are registered as AddAce
// registers them. Until LinkingDataManager builds (it needs 011's NotificationPurger), the stored plan
// and trigger come from the small cache below, and the notification processor only records.
public class WebTriggerPlanTests
{
    const int CustomerId = 1, PartitionId = 2, PlanId = 5;

    sealed class Notifications : INotificationProcessor
    {
        public readonly List<StoredNotification> Sent = new();
        public Task Process<T>(Guid tenantId, T notification) where T : class, IProcessableNotification => Process(tenantId, new[] { notification });
        public Task Process<T>(Guid tenantId, IEnumerable<T> notifications) where T : class, IProcessableNotification
        {
            lock (Sent) Sent.AddRange(notifications.OfType<StoredNotification>());
            return Task.CompletedTask;
        }
    }

    // The vendor's features: the action engine (the locator reads FeatureFlags alone).
    public class Vendor : DispatchProxy
    {
        public static IVendorFeatures Create() => Create<IVendorFeatures, Vendor>();
        protected override object Invoke(MethodInfo method, object[] args) =>
            method.Name == "get_" + nameof(IVendorFeatures.FeatureFlags) ? VendorFeatureFlags.ActionControlEngine : null;
    }

    // The stored plan and its web trigger, as LinkingCachedDataManager hands them on: the plan parsed.
    sealed class StoredPlan(IServiceProvider services, ActionPlan plan, ActionPlanTrigger trigger) : ILinkingCachedDataManager, IActionPlanCachedDataManger
    {
        public IActionPlanCachedDataManger ActionPlans => this;
        public IActionTriggerCachedDataManager Triggers { get; } = WebTriggers.Create(trigger);
        public Task<IExecutableActionPlan> FindById(Guid tenantId, int id) =>
            Task.FromResult(ActivatorUtilities.CreateInstance<JsonActionPlanParser>(services).Parse(plan));
        public void ClearById(Guid tenantId, int customerId, int id) { }
    }

    public class WebTriggers : DispatchProxy
    {
        ActionPlanTrigger trigger;
        public static IActionTriggerCachedDataManager Create(ActionPlanTrigger trigger)
        {
            var proxy = Create<IActionTriggerCachedDataManager, WebTriggers>();
            ((WebTriggers)(object)proxy).trigger = trigger;
            return proxy;
        }
        protected override object Invoke(MethodInfo method, object[] args) =>
            method.Name == nameof(IActionTriggerCachedDataManager.WebAction) && (string)args[1] == trigger.WebRoute
                ? Task.FromResult(trigger) : Task.FromResult<ActionPlanTrigger>(null);
    }

    static (ILinkingManager, Notifications) Engine(string contents)
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["ConnectionStrings:MainDatabaseContext"] = "Host=127.0.0.1;Database=backend_linking_unused"
        }).Build();
        var notifications = new Notifications();
        var services = new ServiceCollection().AddLogging();
        services.AddSingleton<IConfiguration>(config);
        services.Configure<SSPMultiTenantSettings>(config);
        services.AddSingleton<IMultiTenantConfigurationManager, MultiTenantConfigurationManager>();
        services.AddSingleton(new WebServerOptions { DatabaseProvider = DatabaseProviderType.Postgre });
        services.AddMultiTenantDatabase();
        services.AddPostgresDatabaseOperations();
        services.AddLocalTimeProvider();
        services.AddInMemoryCacheClient();
        services.AddSingleton<INotificationProcessor>(notifications);
        services.AddSingleton(Vendor.Create());

        services.AddAce(config);

        var plan = new ActionPlan { Id = PlanId, Name = "Open", Contents = contents, CustomerId = CustomerId, PartitionId = PartitionId };
        var trigger = new ActionPlanTrigger
        {
            TriggerType = ACETriggerType.Web, WebRoute = "hooks/open", WebMethod = HttpRequestType.POST,
            ActionPlanId = PlanId, CustomerId = CustomerId, PartitionId = PartitionId, Logging = ACELogLevel.Info
        };
        services.AddSingleton<ILinkingCachedDataManager>(sp => new StoredPlan(sp, plan, trigger));

        var provider = services.BuildServiceProvider();
        provider.GetRequiredService<IActionScheduler>().Start();
        return (provider.GetRequiredService<ILinkingManager>(), notifications);
    }

    static WebTrigger Call(string body) =>
        new(PartitionId, "hooks/open", HttpRequestType.POST) { Body = new StringContentWrapper(body) };

    [Fact]
    public async Task A_web_trigger_runs_its_plan_and_the_HTTP_POST_arrives_with_the_callers_value()
    {
        int port;
        using (var probe = new TcpListener(IPAddress.Loopback, 0)) { probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; }
        using var endpoint = new HttpListener();
        endpoint.Prefixes.Add($"http://127.0.0.1:{port}/");
        endpoint.Start();
        var received = endpoint.GetContextAsync();

        var (linking, _) = Engine($$"""
            { "Action": { "_Type": "HttpRequest", "Parameters": {
                "Address": "http://127.0.0.1:{{port}}/door", "Method": "POST", "ContentType": "String",
                "Body": "name=@{Trigger.Body}", "Headers": { "X-Door": "1" } } } }
            """);
        await linking.TriggerWeb(Guid.Empty, "hooks/open", HttpRequestType.POST, Call("Alice"));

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
        var (linking, notifications) = Engine("""
            { "Action": { "_Type": "HttpRequest", "Parameters": { "Method": "POST", "Body": "x" } } }
            """);
        await linking.TriggerWeb(Guid.Empty, "hooks/open", HttpRequestType.POST, Call("Alice"));

        StoredNotification failed = null;
        for (var i = 0; i < 200 && failed == null; i++)
        {
            await Task.Delay(100);
            lock (notifications.Sent) failed = notifications.Sent.FirstOrDefault(n => n.StateVal == "ERROR");
        }
        Assert.NotNull(failed);
        Assert.Contains(ProtectorNet.Lang.Validation.AttributeRequired, failed.MessageNotification.Message);
    }
}
