/*
 * Registers the camera notification sink with dependency injection as one shared singleton
 * instance behind the notification sink interface.
 */
using Microsoft.Extensions.DependencyInjection;
using SyleLio.NCE;
using SyleLio.Notifications.Sinks.Camera;

namespace SyleLio
{
    public static class DIExtensions
    {
        public static IServiceCollection AddCameraSink(this IServiceCollection services)
        {
            services.AddSingleton<INotificationSink, NCECameraSink>();

            return services;
        }
    }
}
