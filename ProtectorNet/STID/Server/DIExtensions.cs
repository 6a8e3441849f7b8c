/*
 * Wires the integration into the host: AddStidServer registers the options and singletons that
 * UseStidServer then resolves to start both timer loops without waiting.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;

namespace ProtectorNet.STID.Server;

public static class DIExtensions
{
    public static IServiceCollection AddStidServer(this IServiceCollection serviceCollection, IConfiguration config)
    {
        var stidOptions = new STidOptions();
        // Bind sets only the keys present in configuration, so absent ones keep the STidOptions
        // defaults.
        config.Bind("STid", stidOptions);
        serviceCollection.AddSingleton(stidOptions);
        serviceCollection.AddSingleton<IStidTimerServer, StidTimerServer>();
        serviceCollection.AddSingleton<TenantSTidServer>();

        return serviceCollection;
    }

    public static IApplicationBuilder UseStidServer(this IApplicationBuilder appBuilder)
    {
        var stidTimerServer = appBuilder.ApplicationServices.GetRequiredService<IStidTimerServer>() ?? throw new Exception("STid Timer Server is not registed in Dependency Injection");
        // Discarded tasks let startup continue; their faults reach no caller.
        _ = Task.Run(() => stidTimerServer.StartVisitorPassTimer());
        _ = Task.Run(() => stidTimerServer.StartActivateOrangeCredentialsTimer());

        return appBuilder;
    }
}
