/*
 * Sets up the lock link in two steps: AddSchlageServerLink registers every service as a singleton,
 * and UseSchlageServerLink later resolves two of them from the built provider and starts them in
 * the background.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors.CardFormats;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.Locksets.Schlage.WebServer.Audits;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Locksets.Schlage.WebServer
{
    public static class DIExtensions
    {
        /// <summary>
        /// Singleton registration means the startup code and every consumer share one instance for
        /// the application's lifetime, and the same collection is returned so calls can chain.
        /// </summary>
        public static IServiceCollection AddSchlageServerLink(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<CardConverter>();
            serviceCollection.AddSingleton<IEngageLink, EngageLink>();
            serviceCollection.AddSingleton<IEngageCloudService, EngageCloudService>();
            serviceCollection.AddSingleton<IEngageWebServerLink, EngageWebserverLink>();
            serviceCollection.AddSingleton<IEngageServerConnectionStarter, EngageWebServerConnectionStarter>();
            serviceCollection.AddSingleton<IEngageAuditProcessor, EngageAuditProcessor>();
            return serviceCollection;
        }

        public static IApplicationBuilder UseSchlageServerLink(this IApplicationBuilder appBuilder)
        {
            // GetRequiredService throws when a registration is missing, so AddSchlageServerLink
            // must run before the service provider is built.
            var engageLink = appBuilder.ApplicationServices.GetRequiredService<IEngageLink>();
            var engageWebServerStarter = appBuilder.ApplicationServices.GetRequiredService<IEngageServerConnectionStarter>();

            if (engageLink == null)
                throw new Exception("Engage Link is not registed in Dependency Injection");

            if (engageWebServerStarter == null)
                throw new Exception("Engage WebServer Starter is not registed in Dependency Injection");

            // Neither task is awaited, so this method returns at once and both starts may run
            // concurrently in no fixed order.
            Task.Run(() => engageLink.Start());
            Task.Run(() => engageWebServerStarter.StartWebSever());
            return appBuilder;
        }
    }
}
