/*
 * Registers the notification pipeline's services, and after the app is built initialises every
 * INotificationSink and registers it with the sink manager. The processor is transient, while the
 * rule stores, sink manager and alert components are singletons, so all processors share one set
 * of rules and sinks. UseNotificationSinks needs ISinkManager, so AddNotificationProcessor must
 * run first.
 */
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Alerts;

namespace ProtectorNet
{
    public static partial class DIExtensions
    {
        public static IServiceCollection AddNotificationProcessor(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddTransient<INotificationProcessor, NCEProcessor>();
            serviceCollection.AddSingleton<IRuleManager, RuleManager>();
            serviceCollection.AddSingleton<IRuleMetadataManager, RuleMetadataManager>();
            serviceCollection.AddSingleton<ISinkManager, SinkManager>();
            serviceCollection.AddSingleton<IAlertRuleManager, AlertRuleManager>();
            serviceCollection.AddSingleton<IAlertRuleProcessor, AlertRuleProcessor>();

            return serviceCollection;
        }

        public static IApplicationBuilder UseNotificationSinks(this IApplicationBuilder appBuilder)
        {
            var sinkManager = appBuilder.ApplicationServices.GetRequiredService<ISinkManager>();
            var sinks = appBuilder.ApplicationServices.GetServices<INotificationSink>();
            foreach (var sink in sinks)
            {
                // Init runs before registration, so no sink appears in the manager before it is
                // initialised.
                sink.Init();
                sinkManager.RegisterSink(sink.SinkType, sink);
            }

            return appBuilder;
        }
    }
}
