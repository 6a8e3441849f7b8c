/*
 * Wires the lock-integration module into the dependency injection container through one call to
 * AddLocksetIntegration. That call binds options, then registers the workflow engine, the
 * canonical event pipeline, the job and door-command workers, the vendor services, and finally the
 * status and hosted services. Everything is registered regardless of licence, so dependents can
 * always be resolved; the feature flag gates only the hosted services that start background work.
 * Several singletons are registered once and then exposed under a second interface or as a hosted
 * service through a factory, so every consumer shares one instance.
 */
using ProtectorNet.Health.Abstract;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ProtectorNet.CommonActors;
using ProtectorNet.CommonActors.CardFormats;
using ProtectorNet.Controllers;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Commands;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Events;
using ProtectorNet.Lockset.Abstract.Repositories;
using ProtectorNet.Lockset.Abstract.Status;
using ProtectorNet.Lockset.Integrations;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Repositories;
using ProtectorNet.Lockset.IntegrationEngine.CoreSync;
using ProtectorNet.Lockset.IntegrationEngine.Events;
using ProtectorNet.Lockset.IntegrationEngine.Queueing;
using ProtectorNet.Lockset.IntegrationEngine.Registry;
using ProtectorNet.Lockset.IntegrationEngine.Services;
using ProtectorNet.Lockset.IntegrationEngine.Workflow;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Execution;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Recipes;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.CoreSync;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Provisioning;
using ProtectorNet.Lockset.IntegrationWorker.Commands;
using ProtectorNet.Lockset.IntegrationWorker.Handlers;
using ProtectorNet.Lockset.IntegrationWorker.Hosting;
using ProtectorNet.Lockset.IntegrationWorker.Processing;
using ProtectorNet.Lockset.IntegrationWorker.Queue;
using ProtectorNet.Lockset.IntegrationWorker.Status;
using ProtectorNet.Utilities.Queueing;

namespace ProtectorNet.Lockset.IntegrationWorker;

public static class LocksetIntegrationStartup
{
    public static IServiceCollection AddLocksetIntegration(
        this IServiceCollection services,
        IConfiguration configuration,
        IVendorFeatures vendorFeatures)
    {
        // HasFlag is true only when every bit of EPlex is set in FeatureFlags;
        // the result decides only whether the background hosts are added.
        var isLockSetFeatureEnabled = vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.EPlex);

        // Binding is deferred: the section is read when IOptions<LocksetIntegrationOptions> is
        // first resolved, so a missing section yields default option values rather than an error
        // here.
        services.AddOptions<LocksetIntegrationOptions>()
            .Bind(configuration.GetSection("LocksetIntegration"));

        services.AddScopedWorkQueue(configuration);

        RegisterEngine(services);
        RegisterEventPipeline(services);
        RegisterWorker(services);
        RegisterDorma(services);
        RegisterHostedServices(services, isLockSetFeatureEnabled);

        return services;
    }

    public static IApplicationBuilder UseLocksetIntegration(this IApplicationBuilder app) => app;

    private static void RegisterEngine(IServiceCollection services)
    {
        // This factory runs on first resolution, not at startup, so a missing or empty
        // EncryptionKey surfaces as an InvalidOperationException in whichever consumer first asks
        // for LocksetConfigJsonCrypto; the single instance then keeps that key for the process
        // lifetime.
        services.AddSingleton(sp =>
        {
            var o = sp.GetRequiredService<IOptions<LocksetIntegrationOptions>>().Value;
            var key = o.EncryptionKey;
            if (string.IsNullOrEmpty(key)) throw new InvalidOperationException("LocksetIntegration:EncryptionKey is missing in appsettings.");
            return new LocksetConfigJsonCrypto(key);
        });
        // Workflow
        services.AddScoped<LocksetWorkflowOrchestrator>();
        services.AddScoped<DefaultProvisioningRecipe>();
        // Steps are transient, so each resolution yields a fresh instance and no field state
        // carries over between steps or runs.
        services.AddTransient<CreateExternalSiteStep>();
        services.AddTransient<UpsertExternalSiteLinkStep>();
        services.AddTransient<UpsertIntegrationConfigStep>();
        services.AddTransient<UpsertCoreDoorFromLocksetStep>();
        services.AddTransient<UpsertCorePanelFromGatewayStep>();

        // Registry
        services.AddSingleton<LocksetIntegrationResolver>();

        // Workflow infra
        services.AddSingleton<ILocksetIntegrationContextFactory, LocksetIntegrationContextFactory>();

        // Execution / transient workflow infra
        services.AddScoped<IRecipeResolver, DefaultRecipeResolver>();
        services.AddScoped<IQueueKeyStrategy, DefaultQueueKeyStrategy>();
        services.AddSingleton<IBackoffPolicy, ExponentialBackoffPolicy>();
        // The queue is a singleton, so items enqueued from any request scope are visible to the
        // background workers.
        services.AddSingleton<IWorkflowQueue, InMemoryWorkflowQueue>();
        services.AddScoped<IWorkflowInstanceRepository, InMemoryWorkflowInstanceRepository>();
        services.AddScoped<IStepExecutionRepository, InMemoryStepExecutionRepository>();

        // --- Core Syncing Servisleri ---
        services.AddScoped<CoreDoorSyncService>();
        services.AddScoped<CorePanelSyncService>();

        services.AddScoped<ILocksetConfigureStarter, LocksetConfigureStarter>();
        services.AddScoped<IIntegrationSessionFactory, DormaIntegrationSessionFactory>();

        services.AddScoped<ICoreDoorRepository, CoreDoorRepository>();
        services.AddScoped<ICorePanelRepository, CorePanelRepository>();
        services.AddSingleton<ProtectorNet.Lockset.IntegrationEngine.Abstractions.Mapping.ILocksetCoreMapper, ProtectorNet.Lockset.IntegrationEngine.Abstractions.Mapping.LocksetCoreMapper>();
        services.AddScoped<IIntegrationDeviceRepository, IntegrationDeviceRepository>();
        services.AddScoped<IIntegrationEntityLinkRepository, IntegrationEntityLinkRepository>();
        services.AddScoped<IIntegrationConfigRepository, IntegrationConfigRepository>();

        services.AddScoped<ILocksetConfigApplyPortResolver, LocksetConfigApplyPortResolver>();
        services.AddScoped<ILocksetHashProviderResolver, LocksetHashProviderResolver>();
    }

    private static void RegisterEventPipeline(IServiceCollection services)
    {
        services.AddScoped<ICanonicalEventDispatcher, CanonicalEventDispatcher>();
        services.AddSingleton<IDoorScheduleResolver, DoorScheduleResolver>();

        // All four handlers are kept: resolving IEnumerable<ICanonicalEventHandler> returns them
        // in this registration order, while resolving a single ICanonicalEventHandler gives only
        // the last one.
        services.AddScoped<ICanonicalEventHandler, NotificationEventHandler>();
        services.AddScoped<ICanonicalEventHandler, LocksetStatusEventHandler>();
        services.AddScoped<ICanonicalEventHandler, StatusTrackerEventHandler>();
        services.AddScoped<ICanonicalEventHandler, PendingConfigureEventHandler>();

        services.AddScoped<EventProcessingPipeline>();
        // Forwards to the scoped EventProcessingPipeline, so within one scope the router and the
        // pipeline are the same object.
        services.AddScoped<IIntegrationEventRouter>(sp => sp.GetRequiredService<EventProcessingPipeline>());
    }

    private static void RegisterWorker(IServiceCollection services)
    {
        services.AddSingleton<LocksetJobChannel>();                    // Job Channel
        services.AddScoped<ILocksetJobNotifier, LocksetJobNotifier>(); // route event -> notification

        services.AddSingleton<IGatewayLimiter, GatewayLimiter>();

        services.AddScoped<IIntegrationWorkDispatcher, IntegrationWorkDispatcher>();

        services.AddScoped<IIntegrationConfigApplyPortResolver, IntegrationConfigApplyPortResolver>();
        services.AddScoped<IConfigApplyProcessor, ConfigApplyProcessor>();

        services.AddSingleton<IDoorCommandProcessor, DoorCommandProcessor>();
        services.AddSingleton<IIntegrationDoorCommandDispatcher, IntegrationDoorCommandDispatcher>();
        services.AddSingleton<IIntegrationDoorCommandPortResolver, IntegrationDoorCommandPortResolver>();
    }

    private static void RegisterDorma(IServiceCollection services)
    {
        // The same instance is registered as a singleton and then asked to add its own services,
        // so the object the container hands out is the one that did the registering.
        var dorma = new DormaRegistration();

        // TryAdd leaves an existing CardConverter registration in place, so a registration made
        // earlier elsewhere wins.
        services.TryAddSingleton<CardConverter>();
        // Vendor-specific services
        services.AddScoped<DormaConfigApplyPort>();
        services.AddScoped<DormaScheduleResolver>();
        services.AddScoped<DormaPayloadProvider>();
        // The global:: qualifier is needed because DormaSetDateTimeService is declared outside any
        // namespace.
        services.AddScoped<global::DormaSetDateTimeService>();

        // Registration
        services.AddSingleton<ILocksetIntegrationRegistration>(dorma);
        dorma.AddServices(services);

        // HTTP
        services.AddHttpClient("DormaKaba")
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler());
    }

    // -------------------------
    // Hosted services
    // -------------------------
    private static void RegisterHostedServices(IServiceCollection services, bool eplexEnabled)
    {
        // === STATUS MVP ===
        services.AddSingleton<StatusRequestTracker>();
        services.AddSingleton<LocksetIntegrationStatusStore>();

        services.AddSingleton<IStatusRefreshConfigProvider, DefaultStatusRefreshConfigProvider>();

        // Registered as a plain singleton first so that the topology-reloader alias and the
        // hosted-service registration below resolve the same instance;
        // AddHostedService<StatusPollingService>() would build a second, separate one.
        services.AddSingleton<StatusPollingService>(); //  HostedService olarak
        services.AddSingleton<ILocksetTopologyReloader>(sp => sp.GetRequiredService<StatusPollingService>());

        services.AddSingleton<ILocksetGatewayOwnership, LocksetGatewayOwnership>();

        services.AddSingleton<LocksetIntegrationBootstrapper>();
        // Same aliasing pattern: the session manager and the hosted bootstrapper are one object.
        services.AddSingleton<ILocksetSessionManager>(sp => sp.GetRequiredService<LocksetIntegrationBootstrapper>());

        // Without the feature, the singletons above still resolve, but no background loop is
        // started. Hosted services start in the order they are added here.
        if (!eplexEnabled) return;
        services.AddHostedService(sp => sp.GetRequiredService<StatusPollingService>());
        services.AddHostedService<WorkflowWorkerHost>();
        services.AddHostedService<LocksetJobWorkerHost2>();
        services.AddHostedService(sp => sp.GetRequiredService<LocksetIntegrationBootstrapper>());
    }
}
