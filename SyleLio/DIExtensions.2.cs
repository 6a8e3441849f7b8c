/*
 * Wires the notification engine into the container and starts its sinks. The processor is
 * transient, while the rule, metadata, sink and alert managers are singletons, so every processor
 * instance shares one in-memory rule store. UseNotificationSinks needs AddNotificationProcessor to
 * have run first, because it resolves ISinkManager with GetRequiredService.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.NCE;

namespace ProtectorNet;
public static partial class DIExtensions
{
    public static IServiceCollection AddNotificationProcessor(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddTransient<NCE.INotificationProcessor, NCE.NCEProcessor>();
        serviceCollection.AddSingleton<NCE.IRuleManager, NCE.RuleManager>();
        serviceCollection.AddSingleton<NCE.IRuleMetadataManager, NCE.RuleMetadataManager >();
        serviceCollection.AddSingleton<NCE.ISinkManager, NCE.SinkManager>();
        serviceCollection.AddSingleton<NCE.Alerts.IAlertRuleManager, NCE.Alerts.AlertRuleManager>();
        serviceCollection.AddSingleton<NCE.Alerts.IAlertRuleProcessor, NCE.Alerts.AlertRuleProcessor>();
        return serviceCollection;
    }

    public static IApplicationBuilder UseNotificationSinks(this IApplicationBuilder appBuilder)
    {
        ISinkManager manager = appBuilder.ApplicationServices.GetRequiredService<ISinkManager>();

        IEnumerable<INotificationSink> sinks = appBuilder.ApplicationServices.GetServices<INotificationSink>();
        foreach (INotificationSink sink in sinks)
        {
            // Each sink is initialised before it is registered, under its own SinkType, which the
            // processor later lowercases to match keys in the rule results.
            sink.Init();
            manager.RegisterSink(sink.SinkType, sink);
        }

        return appBuilder;
    }
}
