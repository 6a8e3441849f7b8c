/*
 * Registers the Schlage gateway services as singletons and starts the gateway server's pipe loop
 * when the app pipeline is built. AddSchlageWebSocketManager must run first, because
 * UseSchlageWebSocketServer resolves ISchlageGatewayServer from the container.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Lockset.Schlage.Common;

namespace ProtectorNet.Lockset.Schlage.Middleware
{
    public static class WebSocketServerMiddlewareExtension
    {
        public static IApplicationBuilder UseSchlageWebSocketServer(this IApplicationBuilder builder)
        {
            var engageLink = builder.ApplicationServices.GetRequiredService<ISchlageGatewayServer>();
            if (engageLink == null) throw new System.Exception("Engage Link is not registed in Dependency Injection");
            // Start loops without end, so it runs on a thread-pool task and the builder is
            // returned at once.
            Task.Run(() => engageLink.Start());
            return builder;
        }

        public static IServiceCollection AddSchlageWebSocketManager(this IServiceCollection services)
        {
            services.AddSingleton<IWebsocketManager, WebSocketServerConnectionManager>();
            services.AddSingleton<ISchlageGatewayServer, SchlageGatewayServer>();
            services.AddSingleton<IEngageGatewayLink, EngageGatewayLink>();
            return services;
        }
    }
}
