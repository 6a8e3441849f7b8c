/*
 * Registers the Schlage Engage link, cloud, web-server, connection-starter and audit services as
 * singletons, then at pipeline setup resolves the link and the connection starter and starts each
 * on a background task. AddSchlageServerLink must run during service registration before
 * UseSchlageServerLink is called.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.Locksets.Schlage.WebServer.Audits;

namespace ProtectorNet.Locksets.Schlage.WebServer
{
    public static class DIExtensions
    {
        /// <summary>
        /// Registers Implements of EngageLink
        /// and EngageWebServerStarter
        /// </summary>
        public static IServiceCollection AddSchlageServerLink(
            this IServiceCollection serviceCollection)
        {
            // Singleton lifetime means the instances resolved and started in UseSchlageServerLink
            // are the same ones every other consumer receives.
            serviceCollection.AddSingleton<IEngageLink, EngageLink>();
            serviceCollection.AddSingleton<IEngageCloudService, EngageCloudService>();
            serviceCollection.AddSingleton<IEngageWebServerLink, EngageWebserverLink>();
            serviceCollection.AddSingleton<IEngageServerConnectionStarter, EngageWebServerConnectionStarter>();
            serviceCollection.AddSingleton<IEngageAuditProcessor, EngageAuditProcessor>();

            return serviceCollection;
        }

        /// <summary>
        /// Starts EngageLink 
        /// and EngageSchlage WebSever
        /// </summary>
        public static IApplicationBuilder UseSchlageServerLink(
            this IApplicationBuilder appBuilder)
        {
            // GetRequiredService throws if the service was never registered, which is why
            // AddSchlageServerLink has to run first.
            var engageLink = appBuilder.ApplicationServices.GetRequiredService<IEngageLink>();
            var engageWebServerStarter = appBuilder.ApplicationServices.GetRequiredService<IEngageServerConnectionStarter>();

            if (engageLink == null)
                throw new Exception("Engage Link is not registed in Dependency Injection");
            if (engageWebServerStarter == null)
                throw new Exception("Engage WebServer Starter is not registed in Dependency Injection");
            // Both starts run on thread-pool threads and the returned tasks are discarded, so this
            // method returns at once and their outcome is not checked here.
            Task.Run(() => engageLink.Start());
            Task.Run(() => engageWebServerStarter.StartWebSever());
            return appBuilder;
        }
    }
}
