/*
 * Registers the camera notification sink with dependency injection as one shared singleton
 * instance behind the notification sink interface.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.NCE;
using ProtectorNet.Notifications.Sinks.Camera;

namespace ProtectorNet
{
    public static partial class DIExtensions
    {
        public static IServiceCollection AddCameraSink(this IServiceCollection services)
        {
            services.AddSingleton<INotificationSink, NCECameraSink>();

            return services;
        }
    }
}
