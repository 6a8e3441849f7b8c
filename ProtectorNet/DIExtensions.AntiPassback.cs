/*
 * Registers the anti-passback manager as one shared singleton, then at app startup resolves it and
 * starts it in the background.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

namespace ProtectorNet
{
    public static partial class DIExtensions
    {
        public static IServiceCollection AddAntiPassback(this IServiceCollection serviceCollection)
        {
            // Being a singleton, the instance started in UseAntiPassback is the same one every
            // consumer receives.
            serviceCollection.AddSingleton<APB.IAPBManager, APB.APBManager>();
            return serviceCollection;
        }

        public static IApplicationBuilder UseAntiPassback(this IApplicationBuilder appBuilder)
        {
            // GetRequiredService throws if AddAntiPassback was not called first.
            var commmServer = appBuilder.ApplicationServices.GetRequiredService<APB.IAPBManager>();
            if (commmServer == null)
                throw new Exception("Antipass back not registered.  Please call AddAntiPassback before calling UseAntiPassback");

            // Start runs on the thread pool without being awaited, so startup continues
            // immediately.
            _ = Task.Run(() => commmServer.Start());

            return appBuilder;
        }
    }
}
