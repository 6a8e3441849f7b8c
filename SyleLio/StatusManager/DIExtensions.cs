/*
 * Registers LocalStatusTracker as the single shared IStatusTracker for the service collection and
 * returns the collection so registrations can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.StatusManager
{
    public static class DIExtensions
    {
        public static IServiceCollection AddStatusTracker(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IStatusTracker, LocalStatusTracker>();
            return serviceCollection;
        }
    }
}
