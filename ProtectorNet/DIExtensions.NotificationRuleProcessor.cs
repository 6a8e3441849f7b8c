/*
 * Registers partitioned rule and metadata processors as transient implementations of the
 * notification processor interfaces, so each resolve builds a new instance.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.NCE;

namespace ProtectorNet
{
    public static partial class DIExtensions
    {
        public static IServiceCollection AddNotificationRuleProcessor(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddTransient<INotificationRuleProcessor, Notifications.PartitionedRuleProcessor>();
            serviceCollection.AddTransient<INotificationMetadataProcessor, Notifications.PartitionedMetadataRuleProcessor>();
            // Returns the same collection so registrations can be chained.
            return serviceCollection;
        }
    }
}
