/*
 * Registers the gateway server, connection manager, gateway link and card converter as singletons
 * and the lock database helpers as transient, then starts the resolved gateway server on a
 * background task.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors.CardFormats;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Middleware;

namespace ProtectorNet.Lockset.Schlage;
public static class DIExtensions
{
    /// <summary>
    /// AddSchlageWebSocketManager must have run first, or GetRequiredService throws.
    /// </summary>
    public static IApplicationBuilder UseSchlageWebSocketServer(this IApplicationBuilder builder)
    {
        var server = builder.ApplicationServices.GetRequiredService<ISchlageGatewayServer>();
        if (server is null)
            throw new Exception("Engage Link is not registed in Dependency Injection");

        // The discarded task lets startup continue without waiting for Start.
        _ = Task.Run(() => server.Start());
        return builder;
    }

    public static IServiceCollection AddSchlageWebSocketManager(this IServiceCollection services)
    {
        // Singletons mean every consumer shares one instance of each.
        services.AddSingleton<IWebsocketManager, WebSocketServerConnectionManager>();
        services.AddSingleton<ISchlageGatewayServer, SchlageGatewayServer>();
        services.AddSingleton<IEngageGatewayLink, EngageGatewayLink>();
        services.AddSingleton<CardConverter>();
        services.AddTransient<SchlageDatabaseDirector>();
        services.AddTransient<SchlageDatabaseGenerator>();
        
        return services;
    }
}
