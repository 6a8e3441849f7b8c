/*
 * Registers the device-server integration's services with dependency injection and starts its
 * configuration provider at application start. The session store, session refresher and WebSocket
 * client are singletons, so the cached sessions, the single message subscription and the
 * connection map are shared by the whole process. The remaining helpers are transient, apart from
 * the scoped device configurator.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.Suprema.Models;
using ProtectorNet.Biometrics.Suprema.Server;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Biometrics.Suprema.Modules
{
    public class SupremaIntegrationModule : IIntegrationModule
    {
        public void RegisterServices(IServiceCollection services)
        {
            services.AddSingleton<ISessionStore<SupremaSessionInfo>, SupremaSessionStore<SupremaSessionInfo>>();
            services.AddTransient<IAuthenticator<SupremaSessionInfo>, SupremaAuthenticator<SupremaSessionInfo>>();
            services.AddSingleton<ISessionRefresher<SupremaSessionInfo>, SupremaSessionRefresher<SupremaSessionInfo>>();
            services.AddSingleton<SupremaWebSocketClient>();
            services.AddTransient<SupremaEventProcessor>();
            services.AddTransient<SupremaApiClient>();
            services.AddTransient<SupremaUserAction>();
            services.AddTransient<SupremaConfigProvider>();
            services.AddScoped<SupremaDeviceConfigurator>();
        }

        public async Task StartServicesAsync(IApplicationBuilder app)
        {
            // A scope is created so that any scoped services the config provider needs can be
            // resolved outside a request, and they are disposed once Start completes.
            using var scope = app.ApplicationServices.CreateScope();

            var configProvider = scope.ServiceProvider.GetRequiredService<SupremaConfigProvider>();
            await configProvider.Start();
        }
    }
}
