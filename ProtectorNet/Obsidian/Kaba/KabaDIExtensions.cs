/*
 * Registers the dormakaba Evo part of the cloud link as AddObsidianClient does: the Kaba routes, the
 * credential handler, the local door store (/api/kaba's device-to-door), the event server (also one of the link's features), its permission tracker and
 * the scoped work queue it hands hub messages to.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Kaba.LocalServer;
using ProtectorNet.Obsidian.Features;
using ProtectorNet.Utilities.Queueing;

namespace ProtectorNet.Obsidian.Kaba
{
    public static class KabaDIExtensions
    {
        public static IServiceCollection AddKabaEventServer(this IServiceCollection serviceCollection, IConfiguration config)
        {
            serviceCollection.AddSingleton<IKabaServer, KabaServer>();
            serviceCollection.AddSingleton<IKabaHandler, KabaHandler>();
            serviceCollection.AddSingleton<IKabaEventServer, KabaEventServer>();
            serviceCollection.AddSingleton<EvoSaffirePermissionTracker>();
            serviceCollection.AddSingleton<IKabaLocalServer, KabaLocalServer>();
            serviceCollection.AddScopedWorkQueue(config);
            serviceCollection.AddSingleton<IObsidianFeature>(x => x.GetRequiredService<IKabaEventServer>() as KabaEventServer); // Dormakaba EV/ES Integration
            return serviceCollection;
        }
    }
}
