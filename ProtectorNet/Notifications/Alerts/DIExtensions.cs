/*
 * Registers PartitionedAlertRuleProcessor as the one shared IAlertRuleProcessor and returns the
 * same collection so registration calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Notifications.Alerts.Alerts;
using ProtectorNet.NCE.Alerts;
using ProtectorNet.NCE;

namespace ProtectorNet.Notifications.Alerts
{
    public static class DIExtensions
    {
        public static IServiceCollection AddAlertProcessor(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IAlertRuleProcessor, PartitionedAlertRuleProcessor>();
            return serviceCollection;
        }
    }
}
