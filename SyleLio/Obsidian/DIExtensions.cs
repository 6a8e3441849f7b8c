/*
 * Registers the services for the Obsidian client and for the client manager, and binds the
 * "Obsidian" configuration section into an ObsidianConfig that each of them registers. Every
 * feature is registered as IObsidianFeature, so code that resolves IEnumerable<IObsidianFeature>
 * gets all of them.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ProtectorNet.Obsidian.Features;
using ProtectorNet.Obsidian.Features.OpenAI;
using ProtectorNet.Obsidian.Kaba;
using ProtectorNet.Utilities.Queueing;

namespace ProtectorNet.Obsidian
{
    public static class DIExtensions
    {
        /// <summary>
        /// Full client setup: Kaba integration, the work queue, OpenAI, the feature set, HTTP and
        /// SignalR clients, credential and chat stores, and the hosted ObsidianService.
        /// </summary>
        public static IServiceCollection AddObsidianClient(this IServiceCollection serviceCollection, IConfiguration config)
        {
            serviceCollection.AddSingleton<IKabaServer, KabaServer>();
            serviceCollection.AddSingleton<IKabaHandler, KabaHandler>();
            serviceCollection.AddSingleton<IKabaEventServer, KabaEventServer>();
            serviceCollection.AddSingleton<EvoSaffirePermissionTracker>();
            serviceCollection.AddScopedWorkQueue(config);

            serviceCollection.AddSingleton<IOpenAIServer, OpenAIServer>();

            // The section is bound once, at registration time, and that instance is registered, so
            // configuration changes after startup do not reach ObsidianConfig.
            var obsidianConfig = new ObsidianConfig();
            config.Bind("Obsidian", obsidianConfig);
            serviceCollection.AddSingleton<ObsidianConfig>(obsidianConfig);
            serviceCollection.AddSingleton<IObsidianFeature, OnlineLicensing>();
            serviceCollection.AddSingleton<IObsidianFeature, OpenAIHandler>();
            serviceCollection.AddSingleton<IObsidianFeature, Calls>();
            serviceCollection.AddSingleton<IObsidianFeature, PushNotifications>();
            serviceCollection.AddSingleton<IObsidianFeature, Statistics>();
            // Resolves the IKabaEventServer singleton and casts it, so the event server and this
            // feature entry are one instance rather than two.
            serviceCollection.AddSingleton<IObsidianFeature>(x => x.GetRequiredService<IKabaEventServer>() as KabaEventServer); // Dormakaba EV/ES Integration

            serviceCollection.AddSingleton<ObsidianHTTPClient>();
            serviceCollection.AddSingleton<ObsidianSignalRClientV2>();
            serviceCollection.AddSingleton<LinkCredentialStore>();
            serviceCollection.AddHostedService<ObsidianService>();
            serviceCollection.AddSingleton<ChatHistoryStore>();
            return serviceCollection;
        }

        /// <summary>
        /// Smaller setup with only configuration, online licensing, the HTTP client and the
        /// credential store; it registers no hosted service.
        /// </summary>
        public static IServiceCollection AddObsidianClientManager(this IServiceCollection serviceCollection, IConfiguration config)
        {
            var obsidianConfig = new ObsidianConfig();
            config.Bind("Obsidian", obsidianConfig);
            serviceCollection.AddSingleton<ObsidianConfig>(obsidianConfig);
            serviceCollection.AddSingleton<IObsidianFeature, OnlineLicensing>();
            serviceCollection.AddSingleton<ObsidianHTTPClient>();
            serviceCollection.AddSingleton<LinkCredentialStore>();
            return serviceCollection;
        }

        public static IApplicationBuilder StartObisianClient(this IApplicationBuilder appBuilder)
        {
            return appBuilder;
        }
    }
}
