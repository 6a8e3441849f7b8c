/*
 * Registers one shared IEntraID implementation and, once the app is built, resolves it and starts
 * it in the background. AddEntraIDServer must run during service registration before UseEntraID
 * can resolve the service.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.EntraID;

public static class DIExtensions
{
    public static IServiceCollection AddEntraIDServer(this IServiceCollection serviceCollection)
    {
        // A singleton means the instance started in UseEntraID is the same one every later
        // consumer receives.
        serviceCollection.AddSingleton<IEntraID, EntraIDServer>();
        return serviceCollection;
    }

    public static IApplicationBuilder UseEntraID(this IApplicationBuilder appBuilder)
    {
        var entraServer = appBuilder.ApplicationServices.GetRequiredService<IEntraID>();
        if (entraServer == null) throw new Exception("EntraID is not registed in Dependency Injection");
        // Start runs on a thread-pool thread without being awaited, so UseEntraID returns before
        // Start finishes.
        Task.Run(() => entraServer.Start());
        return appBuilder;
    }
}
