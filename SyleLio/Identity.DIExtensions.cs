/*
 * Registers MessageGenerator as a transient service, so each resolution builds a new instance.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Notifications;

namespace ProtectorNet
{
    public static partial class DIExtensions
    {
        public static IServiceCollection AddMessageGenerator(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddTransient<MessageGenerator>();
            // Returning the collection lets callers chain further registrations.
            return serviceCollection;
        }
    }
}
